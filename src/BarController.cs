/*
 * Drives a top bar that shows one panel at a time: the route title, live info for the object being
 * sought, or a found/not-found banner. Each Show method activates one panel and hides the other
 * two. ShowObjectInfo also starts per-frame coroutines that refresh time and distance from
 * RouteManager and LocationManager. Their handles let ShowTitle stop them and keep ShowObjectInfo
 * from starting copies.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class BarController : MonoBehaviour
{
    #region Variables

    [SerializeField] private string foundObjectText;
    [SerializeField] private string notFoundObjectText;
    [SerializeField] private GameObject objectInfo;
    [SerializeField] private GameObject completedInfo;
    [SerializeField] private TextMeshProUGUI title;
    [SerializeField] private TextMeshProUGUI navigationText;
    [SerializeField] private TextMeshProUGUI timeText;
    [SerializeField] private TextMeshProUGUI completionText;
    [SerializeField] private Image completionImage;
    private Coroutine timerCoroutine;
    private Coroutine distanceCoroutine;
    #endregion

    #region Methods

    private void Start()
    {
        ShowTitle();
        EventSystem.GlobalEvents.GetEvent<TopBarLoaded>().Publish();
    }
    
    private void OnEnable()
    {
        // TopBarToggle is published on both enable and disable with no argument, so the event
        // alone does not tell listeners which of the two happened.
        EventSystem.GlobalEvents.GetEvent<TopBarToggle>().Publish();
    }
    
    private void OnDisable()
    {
        EventSystem.GlobalEvents.GetEvent<TopBarToggle>().Publish();
        // Disabling stops the info coroutines, so their handles are cleared for ShowObjectInfo to
        // start them again.
        timerCoroutine = null;
        distanceCoroutine = null;
    }

    public void ShowTitle(string titleName = null)
    {
        // Null falls back to the current route name; any other value, empty included, is shown as
        // given.
        title.text = titleName ?? Singleton<RouteManager>.Instance.GetCurrentRouteName();
        title.gameObject.SetActive(true);
        completedInfo.SetActive(false);
        objectInfo.SetActive(false);
        // Stopping both loops here keeps them from rewriting the hidden time and distance text
        // every frame.
        if (timerCoroutine != null)
        {
            StopCoroutine(timerCoroutine);
            timerCoroutine = null;
        }

        if (distanceCoroutine != null)
        {
            StopCoroutine(distanceCoroutine);
            distanceCoroutine = null;
        }
    }
    
    public void ShowObjectInfo()
    {
        objectInfo.SetActive(true);
        completedInfo.SetActive(false);
        title.gameObject.SetActive(false);
        // Null handles mean not running, so repeated calls leave exactly one timer loop and one
        // distance loop.
        if (timerCoroutine == null)
        {
            timerCoroutine = StartCoroutine(GetTime());
        }
        if (distanceCoroutine == null)
        {
            distanceCoroutine = StartCoroutine(GetDistance());
        }
        
    }
    
    public void ShowCompleted(bool wasFound)
    {
        // The info coroutines are not stopped here; they keep running behind the hidden objectInfo
        // panel until ShowTitle or disabling ends them.
        objectInfo.SetActive(false);
        title.gameObject.SetActive(false);
        if (wasFound)
        {
            completionImage.sprite = Singleton<RouteManager>.Instance.foundSprite;
            // The serialized text is upper-cased on each call, so the shown banner is always
            // capitals whatever case the field holds.
            completionText.text = foundObjectText.ToUpper();
        }
        else
        {
            completionImage.sprite = Singleton<RouteManager>.Instance.notFoundSprite;
            completionText.text = notFoundObjectText.ToUpper();
        }

        completedInfo.SetActive(true);
    }

    private IEnumerator GetTime()
    {
        RouteManager manager = Singleton<RouteManager>.Instance;
        while (true)
        {
            timeText.text = manager.GetTimeText(manager.GetRouteObjectTimer());
            yield return new WaitForEndOfFrame();
        }
    }
    
    private IEnumerator GetDistance()
    {
        RouteManager manager = Singleton<RouteManager>.Instance;
        while (true)
        {
            navigationText.text = manager.GetDistanceText(Singleton<LocationManager>.Instance.ReturnDistance());
            
            // Turning the parent off and on runs OnDisable and OnEnable on it and its children
            // every frame, after the new text is set.
            navigationText.transform.parent.gameObject.SetActive(false);
            navigationText.transform.parent.gameObject.SetActive(true);

            yield return null;
        }
    }

    public void BackButton()
    {
        Singleton<NavigationManager>.Instance.Back();
    }

    public void UnloadMe()
    {
        // Describes this bar's own scene as a Part screen so NavigationManager can unload it.
        ScreenSO s = new ScreenSO()
        {
            SceneName = gameObject.scene.name,
            Type = ScreenSO.ScreenType.Part
        };
        Singleton<NavigationManager>.Instance.Unload(s);
    }
    
    #endregion
}
