/*
 * Runs a team's route game: it holds the route with per-object statistics, builds the route list,
 * steps through the objects, times them and reports each result to the server. SetData sorts each
 * object's media and fetches statistics. CheckProgress rebuilds the list entries, refetching first
 * when flagged, and ObjectLoad marks completed entries while moving currentObjectIndex past them,
 * then calls CheckToFinish. CheckToFinish either starts the current object through NewObject or
 * calls Finish. ObjectFound and ObjectNotFound post the object, refetch statistics and call
 * CheckToFinish again. Both timers count from data.FetchedAt.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using API;
using Connection;
using EventSystem;
using Newtonsoft.Json;
using UnityEngine;
using Random = UnityEngine.Random;

public class RouteManager : Singleton<RouteManager>
{
    [SerializeField] private float delayTime = 60f;
    
    [Header("Object Sprites")]
    public Sprite foundSprite; //not in use
    public Sprite notFoundSprite; //not in use
    
    /// <summary>
    /// Route and statistics; GetTeamStatistics writes each fetched stat into the matching object
    /// here in place.
    /// </summary>
    public TeamsDTO data;

    //Index for selecting object on route
    public int selectedObjectIndex;
    /// <summary>
    /// The object in play; ObjectLoad advances it past completed objects and ObjectNotFound moves
    /// it on by one.
    /// </summary>
    public int currentObjectIndex;

    /// <summary>
    /// Seconds left on the current object, rewritten every frame by RouteObjectTimerAsync.
    /// </summary>
    public float RouteObjectTimer;
    /// <summary>
    /// Seconds since data.FetchedAt, rewritten every frame by TotalTimerAsync.
    /// </summary>
    public float TotalTimer;
    /// <summary>
    /// Only the first ObjectLoad after SetDefaults pauses 0.3 s between completed entries.
    /// </summary>
    private bool firstLoad = true;

    // Time managers
    private Coroutine routeObjectTimerCoroutine;
    private Coroutine totalTimeCoroutine;

    public double RequestDelayTime;

    private int points;
    /// <summary>
    /// When true, the next CheckProgress refetches statistics before building the list; SetDefaults
    /// and SendToServer set it.
    /// </summary>
    public bool dataLoaded;
    private Coroutine objectLoad;
    /// <summary>
    /// Number of statistic records returned by the last fetch, not recounted from the objects.
    /// </summary>
    private int completedCount;
    /// <summary>
    /// Entries ObjectLoad has shown as completed; CheckIfFinished compares it with the object
    /// count.
    /// </summary>
    private int foundUICount;


    private void OnDestroy()
    {
        if (objectLoad != null) StopCoroutine(objectLoad);
    }

    // Changes all manager vars to default
    public void SetDefaults()
    {
        firstLoad = true;
        // Set so the next CheckProgress refetches statistics instead of trusting held data.
        dataLoaded = true;
        StopRouteTimer();
        StopTotalTimer();
        ImageManager.Instance.ClearImages();
        TimerManager.Instance.StopTimers();
        selectedObjectIndex = 0;
        currentObjectIndex = 0;
        foundUICount = 0;
        completedCount = 0;
        // Clears the saved scroll value kept under LastScrollBarValue with the Route suffix.
        SaveManager.ResetValue(SaveManager.LastScrollBarValue + "Route");
    }

    // Sets received data to manager
    public void SetData(TeamsDTO receivedData, Action callback)
    {
        data = receivedData;

        // Media end up in ascending OrderColumn order for every object.
        foreach (var obj in data.GameRoute.Objects)
            obj.Media.Sort((x, y) => x.OrderColumn.CompareTo(y.OrderColumn));

        // The callback is handed on and only runs once statistics are merged and the call
        // succeeded.
        GetTeamStatistics(callback);
    }

    // Checks if scenario progress is at the end
    public void CheckProgress()
    {
        if (CheckIfFinished())
        {
            Finish();
            return;
        }

        NavigationManager.Instance.ShowLoadingScreen();
        var controller = FindObjectOfType<RoutesController>();

        // Both counters are rebuilt from the statistics by ObjectLoad, so they start from zero on
        // every pass.
        foundUICount = 0;
        currentObjectIndex = 0;


        // When flagged, statistics are refetched first; else objects spawn from the data held.
        if (dataLoaded)
        {
            GetTeamStatistics(() =>
            {
                if (CheckIfFinished())
                {
                    Finish();
                    return;
                }

                dataLoaded = false;

                //Loading  objects one by one.
                for (var i = 0; i < GetTotalObjectCount(); i++)
                {
                    var objDto = data.GameRoute.Objects[i];
                    var route = Instantiate(controller.routePrefab, controller.routeParent).GetComponent<Route>();
                    controller.AddRouteToList(route);
                    route.SetValues(objDto.Name, i);
                    controller.GetRouteByPos(i).Locked();
                }

                // Kept so OnDestroy can stop it.
                objectLoad = StartCoroutine(ObjectLoad());
            });

            return;
        }

        // This path builds straight from the statistics already held.
        dataLoaded = false;

        //Loading  objects one by one.
        for (var i = 0; i < GetTotalObjectCount(); i++)
        {
            var objDto = data.GameRoute.Objects[i];
            var route = Instantiate(controller.routePrefab, controller.routeParent).GetComponent<Route>();
            controller.AddRouteToList(route);
            route.SetValues(objDto.Name, i);
            controller.GetRouteByPos(i).Locked();
        }

        objectLoad = StartCoroutine(ObjectLoad());
    }

    private IEnumerator ObjectLoad()
    {
        AutomaticScrolling.Instance.SetScrollbarValue(FindObjectOfType<RoutesController>().scrollRect,
            FindObjectOfType<RoutesController>().routePrefab, GetCompletedObjectCount(), data.GameRoute.Objects.Count, "Route");
        for (var i = 0; i < GetTotalObjectCount(); i++)
        {
            // The check uses currentObjectIndex, not i, which only advances on completed objects.
            // With 3 objects and stats for 0 and 1: i=0 and i=1 pass and the index reaches 2; at
            // i=2 object 2 fails and completedCount 2 equals i, so it becomes Current.
            if (CheckIfWasCompleted())
            {
                foundUICount++;
                FindObjectOfType<RoutesController>().GetRouteByPos(i)
                    .Completed(GetObjectDTO().Stats.Found);
                currentObjectIndex++;
                if (firstLoad)
                    yield return new WaitForSeconds(0.3f);
            }
            else if (GetCompletedObjectCount() == i)
            {
                FindObjectOfType<RoutesController>().GetRouteByPos(i).Current();
            }
        }

        firstLoad = false;
        // Starting the total timer does nothing if it already runs; CheckToFinish then starts the
        // next object or finishes.
        StartTotalTimer();
        CheckToFinish();
    }

    // Sets the next object location
    private void NewObject()
    {
        FindObjectOfType<RoutesController>().GetRouteByPos(currentObjectIndex).Current();
        // Countdown, hint timers and distance tracking all follow the object at
        // currentObjectIndex.
        StartObjectTimer();
        StartRouteHintTimers();
        LocationManager.Instance.StartCalculatingDistance(GetObjectDTO(-1));
        NavigationManager.Instance.HideLoadingScreen(0.5f);
    }

    private void StartObjectTimer()
    {
        // Only one countdown may run, so only one can fire ObjectNotFound.
        if (routeObjectTimerCoroutine != null)
            StopCoroutine(routeObjectTimerCoroutine);

        // Duration is in minutes: 15 gives 900 seconds.
        routeObjectTimerCoroutine = StartCoroutine(RouteObjectTimerAsync(GetObjectDTO(-1).Duration * 60));
    }

    public bool CheckIfWasCompleted(int index = -1)
    {
        // An object counts as completed once a stat with a nonzero ObjectId is attached.
        return GetObjectDTO(index).Stats != null && GetObjectDTO(index).Stats.ObjectId != 0;
    }

    public bool CheckIfWasFound(int index = -1)
    {
        // Expects Stats to be set, which CheckIfWasCompleted confirms.
        return GetObjectDTO(index).Stats.Found;
    }

    public TeamsDTO.ObjectDTO GetSelectedObjectDTO()
    {
        return data.GameRoute.Objects[selectedObjectIndex];
    }

    // -1 = getting current route
    public TeamsDTO.ObjectDTO GetObjectDTO(int index = -1)
    {
        // A non-negative index reads that object directly; the default -1 gives the current
        // object, or null once past the last.
        if (index >= 0)
            return data.GameRoute.Objects[index];

        if (currentObjectIndex < data.GameRoute.Objects.Count)
            return data.GameRoute.Objects[currentObjectIndex];

        return null;
    }

    public string GetCurrentRouteName()
    {
        return data.GameRoute.Name;
    }

    // Object has been found therefore do stuff
    public void ObjectFound()
    {
        AudioSource.PlayClipAtPoint(UIManager.Instance.successSound, Vector3.zero);
        // The saved hint marker is cleared so hints of the next object start fresh.
        SaveManager.ResetValue(SaveManager.LastHint);
        // Statistics are refetched before CheckToFinish decides what comes next.
        SendToServer(CheckToFinish);
    }

    // Timer ran out therefore just check for finish!
    public void ObjectNotFound()
    {
        AudioSource.PlayClipAtPoint(UIManager.Instance.failSound, Vector3.zero);
        var controller = FindObjectOfType<RoutesController>();

        if (controller != null)
        {
            FindObjectOfType<RoutesController>().HideNotification();
            controller.GetRouteByPos(currentObjectIndex).Completed(false);
        }

        SaveManager.ResetValue(SaveManager.LastHint);
        // The form is built synchronously with the current index, so the post names the timed-out
        // object; the increment that follows is in place before the response triggers
        // CheckToFinish.
        SendToServer(CheckToFinish);
        ++currentObjectIndex;
    }


    /// <summary>
    /// Route=ObjectScreen
    /// Aplikacija siunčia serveriui duomenis apie rastą/ nerastą objektą.
    /// </summary>
    /// <param name="action"></param>
    private void SendToServer(Action action)
    {
        var form = new WWWForm();
        form.AddField("game_code", SaveManager.GetStringValue(SaveManager.LastCode));
        // The id of the object at currentObjectIndex is what the server records.
        form.AddField("object_id", (int) data.GameRoute.Objects[currentObjectIndex].ID);

        var endpoint = Instantiate(ApiInterface.Instance.TeamStatisticsPOSTEndpointSO);

        // Success and failure both refetch statistics and then run action, so play goes on even if
        // the post failed.
        StartCoroutine(ApiInterface.Instance.Call(endpoint,
            ApiInterface.CallType.Form, form, success => GetTeamStatistics(action),
            failure => GetTeamStatistics(action)));
        // Makes the next CheckProgress refetch statistics.
        dataLoaded = true;
    }

    /// <summary>
    /// Route=ObjectScreen/RoutesScreen
    /// Aplikacija gauna iš serverio duomenis apie turo statistika.
    /// </summary>
    /// <param name="action"></param>
    private void GetTeamStatistics(Action action = null)
    {
        var endpoint = Instantiate(ApiInterface.Instance.TeamStatisticsGETEndpointSO);

        // The saved game code is sent as the path value.
        List<string> endpointValues = new List<string>
        {
            SaveManager.GetStringValue(SaveManager.LastCode)
        };

        StartCoroutine(ApiInterface.Instance.Call(endpoint, ApiInterface.CallType.Path, endpointValues, sData =>
        {
            var newData = JsonConvert.DeserializeObject<List<TeamsDTO.StatsDTO>>(sData);
            // Each returned stat is attached to the object with the same ID; objects with no match
            // keep their earlier Stats.
            completedCount = newData.Count;
            foreach (var stat in newData)
            {
                foreach (var obj in data.GameRoute.Objects)
                {
                    if (obj.ID == stat.ObjectId)
                    {
                        obj.Stats = stat;
                    }
                }
            }

            // action runs only through this success path; the failure handler shows the
            // no-internet window when a routes screen exists and does not get action.
            ConnectionCheck.OnSuccess(sData, action, false);
        }, failureData => { ConnectionCheck.OnFailure(failureData, () =>
        {
            var routesController = FindObjectOfType<RoutesController>();
            if (routesController != null)
                routesController.noInternetWindow.gameObject.SetActive(true);
        }, true); }));
    }


    // Checks if scenario is at the end
    public void CheckToFinish()
    {
        if (!CheckIfFinished())
        {
            // is on a route screen
            if (FindObjectOfType<RoutesController>() != null)
            {
                NewObject();
            }
            else
            {
                NavigationManager.Instance.Back(NavigationManager.Instance.Screens.RoutesScreen);
            }
        }
        else
        {
            Finish();
        }
    }

    private void Finish()
    {
        // Stops both route timers, hint timers, distance tracking and images as it leaves for the
        // finish screen.
        NavigationManager.Instance.HardNavigate(NavigationManager.Instance.Screens.FinishScreen);
        StopTotalTimer();
        StopRouteTimer();
        TimerManager.Instance.StopTimers();
        LocationManager.Instance.StopCalculating();
        ImageManager.Instance.ClearImages();
    }

    public int GetTotalObjectCount()
    {
        return data.GameRoute.Objects.Count;
    }

    //Check if route is at the end. Returns true/false;
    public bool CheckIfFinished()
    {
        // Finished when all entries were marked completed or the index passed the last object;
        // with 3 objects, either value reaching 3.
        return foundUICount == data.GameRoute.Objects.Count || data.GameRoute.Objects.Count == currentObjectIndex;
    }


    // Sets currently selected object index from RoutesScreen
    public void SetSelectedRouteIndex(int index)
    {
        selectedObjectIndex = index;
    }

    // Starts all hint timers for the current object
    private void StartRouteHintTimers()
    {
        // A saved index that differs from the current one means a new object: old hint timers
        // stop, the saved hint is cleared and the new index is stored. The same index keeps
        // running timers, and StartHintTimer skips indices it already has.
        var index = SaveManager.GetIntValue(SaveManager.LastCurrentObjectID);

        if (index != null)
        {
            if (index != currentObjectIndex)
            {
                TimerManager.Instance.StopTimers();

                SaveManager.ResetValue(SaveManager.LastHint);
                SaveManager.SaveIntValue(SaveManager.LastCurrentObjectID, currentObjectIndex);
            }
        }
        else
        {
            SaveManager.SaveIntValue(SaveManager.LastCurrentObjectID, currentObjectIndex);
        }

        // Timer i belongs to the i-th shortest hint, which lines up with the order hints unlock
        // in.
        var hints = GetCurrentObjectSortedHintsByTime();

        // With no hints, i < null is false and no timer starts.
        for (int i = 0; i < hints?.Count; i++)
        {
            TimerManager.Instance.StartHintTimer(i, hints[i].Duration);
        }
    }

    // checks how many objects were found, therefore returning the count of found objects.
    public int GetFoundObjectCount()
    {
        var count = 0;

        foreach (var obj in data.GameRoute.Objects)
        {
            // Only objects whose stat says Found are counted.
            if (obj.Stats != null && obj.Stats.Found)
                count++;
        }

        return count;
    }

    //checks how many objects were completed, therefore returning the count of completed objects.
    public int GetCompletedObjectCount()
    {
        return completedCount;
    }


    private void StopRouteTimer()
    {
        if (routeObjectTimerCoroutine == null)
            return;

        StopCoroutine(routeObjectTimerCoroutine);
        routeObjectTimerCoroutine = null;
    }

    public void StartTotalTimer()
    {
        // Only one total timer runs at a time.
        if (totalTimeCoroutine == null)
            totalTimeCoroutine = StartCoroutine(TotalTimerAsync());
    }

    public void StopTotalTimer()
    {
        if (totalTimeCoroutine == null)
            return;

        StopCoroutine(totalTimeCoroutine);
        totalTimeCoroutine = null;
    }

    public IEnumerator RouteObjectTimerAsync(float time)
    {
        // Ends at FetchedAt plus this object's duration, plus the recorded durations of every
        // earlier object. Example: FetchedAt 12:00:00, 900 s, object 0 took 00:05:00, so end
        // 12:20:00.
        var timerEndTime = data.FetchedAt.DateTime.AddSeconds(time);
        // Earlier durations are read from Stats, so they are added only when statistics cover all
        // earlier objects.
        if (GetCompletedObjectCount() > 0)
        {
            if (GetCompletedObjectCount() >= currentObjectIndex)
            {
                for (var i = 0; i < currentObjectIndex; i++)
                {
                    // The time-of-day part of Stats.Duration is used as the length taken.
                    var objectDuration = data.GameRoute.Objects[i].Stats.Duration.DateTime.TimeOfDay;
                    timerEndTime = timerEndTime.AddSeconds(objectDuration.TotalSeconds);
                }
            }
        }

        // If the end time has already passed, no frame is awaited and ObjectNotFound follows at
        // once.
        while (DateTime.UtcNow < timerEndTime)
        {
            var remainingTime = GetRemainingTime(timerEndTime);
            RouteObjectTimer = (float) remainingTime.TotalSeconds;
            yield return null;
        }

        // The handle is cleared first, so later stop or start calls never act on this finished
        // coroutine.
        routeObjectTimerCoroutine = null;
        ObjectNotFound();
    }

    public TimeSpan GetRemainingTime(DateTime endTime)
    {
        return endTime - DateTime.UtcNow;
    }

    public IEnumerator TotalTimerAsync()
    {
        var startTime = data.FetchedAt.DateTime;

        while (true)
        {
            var elapsedTime = startTime - DateTime.UtcNow;
            // Abs turns the start-minus-now difference into elapsed seconds; the loop runs until
            // StopTotalTimer.
            TotalTimer = Mathf.Abs((float) elapsedTime.TotalSeconds);
            yield return null;
        }
    }


    public float GetRouteObjectTimer()
    {
        return RouteObjectTimer;
    }

    // Gets all object hints sorted from lowest duration to highest, returns an array of hints
    public List<TeamsDTO.HintDTO> GetSortedHintsByTime()
    {
        // Uses the selected object, while the method below uses the current one.
        var hints = GetSelectedObjectDTO().Hints;
        if (hints == null)
            return null;
        return hints.OrderBy(x => x.Duration).ToList();
    }

    // Gets current object hints sorted from lowest duration to highest, returns an array of hints
    public List<TeamsDTO.HintDTO> GetCurrentObjectSortedHintsByTime()
    {
        var currentObject = GetObjectDTO();
        if (currentObject == null)
            return null;

        var hints = currentObject.Hints;
        if (hints == null)
            return null;
        return hints.OrderBy(x => x.Duration).ToList();
    }

    // Returns readable time from UTC
    public string GetTimeText(float time)
    {
        // For example, 3725 gives "01:02:05".
        var seconds = ((int) (time % 60)).ToString("D2");
        var minutes = ((int) time / 60 % 60).ToString("D2");
        // Hours do not wrap: 90000 gives "25:00:00".
        var hours = ((int) time / 60 / 60).ToString("D2");

        return hours + ":" + minutes + ":" + seconds;
    }

    // Returns readable distance from meters
    public string GetDistanceText(double distance)
    {
        // Under 1 km the value rounds up to a multiple of roundNumber; with 10, 437 gives "440m".
        if (distance < 1000)
            return Math.Ceiling(distance / LocationManager.Instance.roundNumber) * LocationManager.Instance.roundNumber + "m";
        var km = Math.Floor(distance / 1000);
        // Hundreds of metres left over, rounded: 2460 gives 2.5km, 2960 gives 10 and so "3km",
        // 3040 gives 0 and so "3km".
        var res = Math.Round((distance % 1000) / 100);

        if (res >= 10)
        {
            return (km + 1) + "km";
        }

        if (res <= 0)
        {
            return km + "km";
        }

        return km + "." + res + "km";
    }
}
