/*
 * Handles location permission, starting the device location service, and periodic distance checks
 * to a route object. StartCheckingLocation starts the service and sets PermissionGranted only when
 * it runs. StartCalculatingDistance keeps at most one DistanceCoroutine, which stores the distance
 * in meters to the target. ReturnDistance and IsInRange read that stored value.
 * RedirectToAndroidMenu opens an Android settings screen through JNI.
 */
using API.DTOs;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Android;

public class LocationManager : Singleton<LocationManager>
{
    public bool PermissionGranted;
    private double distance;
    private Coroutine locationCoroutine;
    /// <summary>
    /// Seconds to wait between two distance samples while the service is running.
    /// </summary>
    [Range(0, 10), SerializeField]
    private float timeInterval = 10f;
    /// <summary>
    /// Range in meters for IsInRange, because GetDistance returns meters.
    /// </summary>
    [SerializeField]
    private float distanceToFind = 150;
    public float waitTime = 5f;

    /// <summary>
    /// While true, permission checks gate the location start; after CheckPermissions sets it false,
    /// StartCheckingLocation skips that check.
    /// </summary>
    private bool AndroidCheck = true;
    public bool isInitializing = false;
    private bool hasCalculated = false;

    public float roundNumber = 100f;

    protected LocationManager() { }

    private void OnApplicationPause(bool pause)
    {
    }

    /// <summary>
    /// Asks for fine location permission up front if it has not been granted yet.
    /// </summary>
    private void Start()
    {
        if (AndroidCheck && Permission.HasUserAuthorizedPermission(Permission.FineLocation) == false)
        {
            Permission.RequestUserPermission(Permission.FineLocation);
        }

    }

    public IEnumerator StartCheckingLocation()
    {
        // isInitializing stays true until one of the exits below, and each exit resets it.
        this.isInitializing = true;

        if (AndroidCheck && Permission.HasUserAuthorizedPermission(Permission.FineLocation) == false)
        {
            this.isInitializing = false;
            yield break;
        }

        if (Input.location.isEnabledByUser == false)
        {
            this.isInitializing = false;
            yield break;
        }

        // Asks for 5-meter accuracy.
        Input.location.Start(5f);
        // Gives initialization up to 10 seconds, counted down by frame time.
        float maxWait = 10f;

        while (Input.location.status == LocationServiceStatus.Initializing && maxWait > 0)
        {
            yield return null;
            maxWait -= Time.deltaTime;
        }

        // Any wait longer than 9 seconds counts as a timeout; for example, finishing at 9.5 s
        // leaves 0.5 and still exits here.
        if (maxWait < 1)
        {
            print("Timed out");
            this.isInitializing = false;
            yield break;
        }

        if (Input.location.status == LocationServiceStatus.Failed)
        {
            print("Unable to determine device location");
            this.isInitializing = false;
            yield break;
        }
        this.PermissionGranted = true;
        this.isInitializing = false;
    }

    public void CheckPermissions()
    {
        // Turns off the permission gate for the rest of this component's life, then restarts the
        // service and the startup check.
        AndroidCheck = false;
        Input.location.Stop();
        StartCoroutine(StartCheckingLocation());
    }

    public bool isServiceEnabled()
    {
        // All three must hold; the permission check here runs even when AndroidCheck is false.
        return Input.location.isEnabledByUser
            && Input.location.status == LocationServiceStatus.Running && Permission.HasUserAuthorizedPermission(Permission.FineLocation);
    }

    public void StartCalculatingDistance(TeamsDTO.ObjectDTO routeObject)
    {
        if(isServiceEnabled() == false)
        {
            print("Permission is not given");
            return;
        }
        // Both branches end with a single running coroutine that targets the new object; an
        // existing one is stopped first, which also clears hasCalculated.
        if(this.locationCoroutine == null)
        {
            this.locationCoroutine = StartCoroutine(DistanceCoroutine(routeObject));
        }
        else
        {
            StopCalculating();
            this.locationCoroutine = StartCoroutine(DistanceCoroutine(routeObject));
        }
    }

    public bool HasStartedCalculatingDistance()
    {
        // True only after at least one distance has been computed since the last start.
        return this.locationCoroutine != null && this.hasCalculated;
    }

    public void StopCalculating()
    {
        if (this.locationCoroutine == null)
        {
            return;
        }
        // The distance itself is kept, so ReturnDistance still gives the last value after
        // stopping.
        this.hasCalculated = false;
        StopCoroutine(this.locationCoroutine);
        this.locationCoroutine = null;
    }

    private IEnumerator DistanceCoroutine(TeamsDTO.ObjectDTO routeObject)
    {
        while (true)
        {
            // While the service is not running, this polls every frame and leaves the old distance
            // in place.
            if (Input.location.status == LocationServiceStatus.Running)
            {
                this.distance = GetDistance(Input.location.lastData.longitude, Input.location.lastData.latitude, 
                    routeObject.Longitude, routeObject.Latitude);
                this.hasCalculated = true;

                yield return new WaitForSeconds(this.timeInterval);
            }
            yield return null;
        }
    }

    /// <summary>
    /// Haversine great-circle distance in meters with a sphere radius of 6376500 m, taking
    /// longitude before latitude. Example: points 0.001° of latitude apart on the same meridian
    /// give 6376500 × 0.00001745 ≈ 111 m.
    /// </summary>
    private double GetDistance(double longitude, double latitude, double otherLongitude, double otherLatitude)
    {
        double latitudeRad = latitude * (Math.PI / 180.0);
        double longitudeRad = longitude * (Math.PI / 180.0);
        double otherLatitudeRad = otherLatitude * (Math.PI / 180.0);
        double longitudeDelta = otherLongitude * (Math.PI / 180.0) - longitudeRad;
        double haversine = Math.Pow(Math.Sin((otherLatitudeRad - latitudeRad) / 2.0), 2.0) + Math.Cos(latitudeRad) * Math.Cos(otherLatitudeRad) * Math.Pow(Math.Sin(longitudeDelta / 2.0), 2.0);

        return 6376500.0 * (2.0 * Math.Atan2(Math.Sqrt(haversine), Math.Sqrt(1.0 - haversine)));
    }

    public double ReturnDistance()
    {
        return this.distance;
    }

    public bool IsInRange()
    {
        // The distance is 0 until the first sample, so this returns true before any calculation
        // has happened.
        return this.distance <= this.distanceToFind;
    }

    /// <summary>
    /// Builds the intent action "android.settings." + Settings. When postObjectURI is true, it adds
    /// a package URI for this app, which an action such as APPLICATION_DETAILS_SETTINGS uses to
    /// open this app's page.
    /// </summary>
    public void RedirectToAndroidMenu(string Settings, bool postObjectURI = true)
    {
        using (AndroidJavaClass cls = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
        using (AndroidJavaObject app = cls.GetStatic<AndroidJavaObject>("currentActivity"))
        {
            string appName = app.Call<string>("getPackageName");
            using (AndroidJavaClass uriClass = new AndroidJavaClass("android.net.Uri"))
            using (AndroidJavaObject uriObject = uriClass.CallStatic<AndroidJavaObject>("fromParts", "package", appName, null))
            using (AndroidJavaObject intentObject = postObjectURI ? new AndroidJavaObject("android.content.Intent", 
                "android.settings." + Settings, uriObject) : new AndroidJavaObject("android.content.Intent", "android.settings." + Settings))
            {
                intentObject.Call<AndroidJavaObject>("addCategory", "android.intent.category.DEFAULT");
                // 0x10000000 is Android's FLAG_ACTIVITY_NEW_TASK.
                intentObject.Call<AndroidJavaObject>("setFlags", 0x10000000);
                app.Call("startActivity", intentObject);
            }
        }
    }
}
