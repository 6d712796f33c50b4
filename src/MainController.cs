/*
 * Runs the main menu's start flow, making sure location is permitted, enabled and running before
 * the code dialog appears. Begin restarts location checking and waits up to
 * LocationManager.waitTime for initialization behind a loading screen. It then shows an error, the
 * permission dialog, the services dialog or the code dialog. Those two dialogs set amChecking and
 * errorType and open Android settings. When the app resumes, OnApplicationPause reads that state
 * and, once the missing piece is present, runs WaitForLocationServices, whose success path goes
 * back and hands BeginButton to WaitForScenesToLoad.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Android;

public class MainController : MonoBehaviour
{
    public ScreenSO topBar;
    
    /// <summary>
    /// Records which settings screen the user was sent to; read only while amChecking is true.
    /// </summary>
    private GPSErrorType errorType;
    /// <summary>
    /// Set when a dialog opens Android settings and cleared only after the resume check passes, so
    /// other pauses and resumes do nothing.
    /// </summary>
    private bool amChecking = false;
    private void Start()
    {
        Singleton<NavigationManager>.Instance.Unload(topBar);
        Singleton<RouteManager>.Instance.SetDefaults();
    }

    private void OnApplicationPause(bool pause)
    {
        // A false pause value is the resume; only then, and only with a check pending, is anything
        // done.
        if (!pause && amChecking)
        {
            switch (errorType)
            {
                case GPSErrorType.Permission:
                    Singleton<LocationManager>.Instance.CheckPermissions();
                    // Returning before amChecking is cleared keeps the check pending, so the next
                    // resume tries again; the Services case does the same.
                    if (!Permission.HasUserAuthorizedPermission(Permission.FineLocation))
                    {
                        return;
                    }

                    CheckForLocationServices();
                    break;
                case GPSErrorType.Services:
                    if (!Input.location.isEnabledByUser)
                    {
                        return;
                    }

                    CheckForLocationServices();
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            amChecking = false;
        }
    }

    private void CheckForLocationServices()
    {
        Singleton<LocationManager>.Instance.CheckPermissions();
        // On success it goes back one screen and hands BeginButton to WaitForScenesToLoad; on
        // failure it shows an error; with services off it reopens the services dialog.
        StartCoroutine(WaitForLocationServices(() =>
            {
                Singleton<NavigationManager>.Instance.Back();
                Singleton<NavigationManager>.Instance.WaitForScenesToLoad(BeginButton);
            },
            () =>
            {
                Singleton<UIManager>.Instance.ShowError("Nepavyko prisijungti prie lokacijos sistemos. Bandykite dar kartą");
            },
            ServiceCheck));
    }
    
    public enum GPSErrorType
    {
        Permission,
        Services
    }
    
    /// <summary>
    /// Polls each frame for up to waitTime seconds and, after unloading the loading screen, hands
    /// one callback to WaitForScenesToLoad. Failed is tested before services being off, and that
    /// before Running, so the first match wins within a frame. E.g. with waitTime 10 at 60 frames
    /// per second the loop runs about 600 frames before timing out.
    /// </summary>
    private IEnumerator WaitForLocationServices(Action onSuccess = null, Action onFailed = null, Action onNoAccess = null)
    {
        Singleton<NavigationManager>.Instance.Load(Singleton<NavigationManager>.Instance.Screens.LoadingScreen);
        float maxTime = Singleton<LocationManager>.Instance.waitTime;
        while (maxTime > 0f)
        {
            maxTime -= Time.deltaTime;
            if (Input.location.status == LocationServiceStatus.Failed)
            {
                Singleton<NavigationManager>.Instance.Unload(Singleton<NavigationManager>.Instance.Screens.LoadingScreen);
                Singleton<NavigationManager>.Instance.WaitForScenesToLoad(() => { onFailed?.Invoke(); });
                yield break;
            }
            if (!Input.location.isEnabledByUser)
            {
                Singleton<NavigationManager>.Instance.Unload(Singleton<NavigationManager>.Instance.Screens.LoadingScreen);
                Singleton<NavigationManager>.Instance.WaitForScenesToLoad(() => { onNoAccess?.Invoke(); });
                yield break;
            }
            if (Input.location.status == LocationServiceStatus.Running)
            {
                Singleton<NavigationManager>.Instance.Unload(Singleton<NavigationManager>.Instance.Screens.LoadingScreen);
                Singleton<NavigationManager>.Instance.WaitForScenesToLoad(() => { onSuccess?.Invoke(); });
                yield break;
            }
            
            yield return null;
        }

        // The loop only ends without yield break once maxTime reaches zero or less, so this branch
        // always reports a timeout through onFailed.
        if (maxTime <= 0f)
        {
            Singleton<NavigationManager>.Instance.Unload(Singleton<NavigationManager>.Instance.Screens.LoadingScreen);
            Singleton<NavigationManager>.Instance.WaitForScenesToLoad(() => { onFailed?.Invoke(); });
            yield break;
        }
        
        Singleton<NavigationManager>.Instance.Unload(Singleton<NavigationManager>.Instance.Screens.LoadingScreen);
        Singleton<NavigationManager>.Instance.WaitForScenesToLoad(() => { onSuccess?.Invoke(); });
    }
    
    public void BeginButton()
    {
        StartCoroutine(Begin());
    }

    private void PermissionCheck()
    {
         // The right action marks a pending Permission check and opens the app's settings page;
         // the left action goes back.
         Singleton<UIManager>.Instance.ShowDialog(UIManager.DialogType.GPSPermission,
            "Programos veikimui reikalingas sutikimas naudoti lokacijos duomenis.",
            null,
            null,
            "Suteikti leidimą",
            onRight: () =>
            {
                amChecking = true;
                errorType = GPSErrorType.Permission;
                Singleton<LocationManager>.Instance.RedirectToAndroidMenu("APPLICATION_DETAILS_SETTINGS", true);
            },
            onLeft: () =>
            {
                Singleton<NavigationManager>.Instance.Back();
            } 
            );
    }

    private void ServiceCheck()
    {
        // Same shape as PermissionCheck, but it marks a Services check and opens the location
        // source settings.
        Singleton<UIManager>.Instance.ShowDialog(UIManager.DialogType.GPSServices,
            "Programos veikimui reikalinga aktyvi globalios padėties nustatymo sistema.",
            null,
            null,
            "Įjungti",
            onRight: () =>
            {
                amChecking = true;
                errorType = GPSErrorType.Services;
                Singleton<LocationManager>.Instance.RedirectToAndroidMenu("LOCATION_SOURCE_SETTINGS", false);
            },
            onLeft: () =>
            {
                Singleton<NavigationManager>.Instance.Back();
            } 
            );
    }

    public IEnumerator Begin()
    {
        // StartCoroutine runs StartCheckingLocation up to its first yield before the status check
        // below, so that check sees the state it left.
        Input.location.Stop();
        StartCoroutine(Singleton<LocationManager>.Instance.StartCheckingLocation());
        bool loading = false;
        // The loading screen is shown only if still initializing, and loading records this so it
        // is unloaded later.
        if (Input.location.status == LocationServiceStatus.Initializing)
        {
            loading = true;
            Singleton<NavigationManager>.Instance.Load(Singleton<NavigationManager>.Instance.Screens.LoadingScreen);
        }
        float time = Singleton<LocationManager>.Instance.waitTime;
        // Waits while initializing for at most waitTime seconds. If services turn off meanwhile, a
        // nested WaitForScenesToLoad shows the services dialog and then unloads the loading
        // screen.
        while (Input.location.status == LocationServiceStatus.Initializing && time > 0)
        {
            time -= Time.deltaTime;
            if (!Input.location.isEnabledByUser)
            {
                Singleton<NavigationManager>.Instance.WaitForScenesToLoad(() =>
                {
                    ServiceCheck();
                    Singleton<NavigationManager>.Instance.WaitForScenesToLoad(() =>
                    {
                        Singleton<NavigationManager>.Instance.Unload(Singleton<NavigationManager>.Instance.Screens.LoadingScreen);
                    });
                });
                yield break;
            }
            yield return null;
        }

        if (loading)
        {
            Singleton<NavigationManager>.Instance.WaitForScenesToLoad(() =>
            {
                Singleton<NavigationManager>.Instance.Unload(Singleton<NavigationManager>.Instance.Screens.LoadingScreen);
            });
            while (!Singleton<NavigationManager>.Instance.CheckIfScenesLoaded())
            {
                yield return null;
            }
        }

        // Time runs out when initialization never finished within waitTime.
        if (time <= 0 && Input.location.status == LocationServiceStatus.Initializing)
        {
            Singleton<UIManager>.Instance.ShowError("Nepavyko prisijungti prie lokacijos sistemos. Bandykite dar kartą");
            yield break;
        }
        //Permission check
        if (!Permission.HasUserAuthorizedPermission(Permission.FineLocation))
        {
            // Permission is tested before services, so a user missing both sees the permission
            // dialog first; its resume path then checks services as well.
            PermissionCheck();
            yield break;
        }
        //Service check
        if (!Input.location.isEnabledByUser)
        {
            ServiceCheck();
            yield break;
        }

        // With location ready, the code dialog is handed to WaitForScenesToLoad; its left action
        // goes back.
        Singleton<NavigationManager>.Instance.WaitForScenesToLoad(() =>
        {
            Singleton<UIManager>.Instance.ShowDialog(UIManager.DialogType.Code,
                onLeft: () =>
                {
                    Singleton<NavigationManager>.Instance.Back();
                });
        });
        
        yield return null;
    }

    public void AboutButton()
    {
        Singleton<UIManager>.Instance.ShowDialog(UIManager.DialogType.About,
            onLeft: () =>
            {
                Singleton<NavigationManager>.Instance.Back();
            });
    }
    
    public void LeaderboardButton(ScreenSO screen)
    {
        Singleton<NavigationManager>.Instance.SoftNavigate(screen);
    }
}
