using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using EventSystem;
using UnityEngine;

/// <summary>
/// Runs one countdown per hint for the current object. activeHintTimer and timerCoroutines share
/// the same hint index.
/// </summary>
public class TimerManager : Singleton<TimerManager>
{
    //foreach is using that
    public List<float> activeHintTimer = new List<float>();

    //foreach is using that
    public List<Coroutine> timerCoroutines = new List<Coroutine>();

    // Coroutine pointer
    Coroutine waitCoroutine;

    public bool isEmpty()
    {
        return !activeHintTimer.Any();
    }

    //checks if timer is over. Returns true/false
    public bool IsTimerOver(int index)
    {
        // A hint counts as unlocked when its coroutine slot is null or has never been created.
        return timerCoroutines.Count - 1 < index || timerCoroutines[index] == null;
    }

    //Returns remaining time for timer by index
    public float GetTimeByIndex(int index)
    {
        return activeHintTimer[index];
    }

    // Starts timer by index
    public void StartHintTimer(int hintIndex, float duration)
    {
        // Indexes that are already started are ignored, so calling this again for the same object
        // does not restart timers.
        if (activeHintTimer.Count - 1 >= hintIndex)
            return;
        activeHintTimer.Add(duration);
        Coroutine coroutine = StartCoroutine(Timer(hintIndex, duration * 60));
        timerCoroutines.Add(coroutine);
    }

    //get last hint which is unlocked on ObjectScreen. Returns last hint index + 1, because it is not zero based.
    public int GetLastUnlockedHintIndex()
    {
        var index = 0;
        for (var i = 0; i < activeHintTimer.Count; i++)
        {
            if (IsTimerOver(i)) index++;
        }

        return index;
    }


    // Ends all timers. Used for diposing timers when route is changed.
    public void StopTimers()
    {
        foreach (var coroutine in timerCoroutines)
        {
            if (coroutine != null)
                StopCoroutine(coroutine);
        }

        activeHintTimer = new List<float>();
        timerCoroutines = new List<Coroutine>();
    }

    //handler for timer of hints
    IEnumerator Timer(int hintIndex, float duration)
    {
        //Local pointer
        var route = RouteManager.Instance;
        var timerEndTime = route.data.FetchedAt.DateTime.AddSeconds(duration);

        //Checking if on not first object. If player did not complete first object it will not do div theory of time.
        //example: if ping from server is 3:00 p.m. and 1st object was completed 1 minute 30 seconds after 3:00 p.m.
        //         then on 2nd object UTC time will be 3:01.30p.m. and route will fall down really quickly removing few objects.
        if (route.GetCompletedObjectCount() > 0)
        {
            // Same deadline as the object timer: FetchedAt + the hint's duration + the earlier
            // objects' stats Duration times of day.
            if (route.GetCompletedObjectCount() >= route.currentObjectIndex)
            {
                for (var i = 0; i < route.currentObjectIndex; i++)
                {
                    var objectDuration = route.data.GameRoute.Objects[i].Stats.Duration.DateTime.TimeOfDay;
                    timerEndTime = timerEndTime.AddSeconds(objectDuration.TotalSeconds);
                }
            }
        }

        while (DateTime.UtcNow < timerEndTime)
        {
            var remainingTime = GetRemainingTime(timerEndTime);
            activeHintTimer[hintIndex] = (float) remainingTime.TotalSeconds;
            yield return null;
        }

        // Checks the bounds because StopTimers may have replaced the lists while this coroutine
        // was still running.
        if (timerCoroutines.Count - 1 >= hintIndex)
            timerCoroutines[hintIndex] = null;

        ShowHint(hintIndex);
    }

    // Handler for showing the hint, will play sound and animation.
    // game will save the hint index and will only show it, if on route scene.
    private void ShowHint(int index)
    {
        void Action(int hintIndex)
        {
            //When on route screen
            if (NavigationManager.SceneExists(NavigationManager.Instance.Screens.RoutesScreen.SceneName))
            {
                FindObjectOfType<RoutesController>().ShowNotification();
            }

            //when on object screen
            if (NavigationManager.SceneExists(NavigationManager.Instance.Screens.ObjectScreen.SceneName))
            {
                FindObjectOfType<ObjectController>().clueButton.GetComponent<HintButton>().PopUp();
            }

            if (!NavigationManager.SceneExists(NavigationManager.Instance.Screens.HintsScreen.SceneName))
            {
                SaveManager.SaveIntValue(SaveManager.LastHint, hintIndex);
            }

            PlayOneSound(() => { AudioSource.PlayClipAtPoint(UIManager.Instance.newhintSound, Vector3.zero); });
        }


        var lastDisplayedHintNum = SaveManager.GetIntValue(SaveManager.LastHint);

        // Once a hint has been shown, only the newest unlocked hint shows again, so timers that
        // ran out earlier stay quiet.
        if (lastDisplayedHintNum != null && index + 1 == GetLastUnlockedHintIndex())
        {
            Action(index);
            return;
        }

        if (lastDisplayedHintNum == null)
        {
            Action(index);
        }
    }


    //wait coroutine which sets coroutine to null.
    //if not on waiting time, play's current sound clip.
    //Requires local wait coroutine pointer.
    private void PlayOneSound(Action action)
    {
        // Holds back overlapping hint sounds: at most one plays per second.
        if (waitCoroutine == null)
        {
            waitCoroutine = StartCoroutine(WaitForTime(action));
        }
    }

    private IEnumerator WaitForTime(Action action)
    {
        action?.Invoke();
        yield return new WaitForSeconds(1f);
        waitCoroutine = null;
    }

    // Gets remaining spawn time
    public TimeSpan GetRemainingTime(DateTime endTime)
    {
        return endTime - DateTime.UtcNow;
    }
}
