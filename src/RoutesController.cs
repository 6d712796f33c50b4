/*
 * Lists routes and manages the hint notification and the top bar title for the routes screen. Init
 * re-subscribes the title handler to TopBarLoaded and calls Reload. Reload clears the route
 * objects, resets routeList and asks RouteManager to check progress; Route entries are then added
 * back through AddRouteToList. A notification pop-up appears when the saved last hint index is
 * behind TimerManager's last unlocked hint.
 */
using System.Collections.Generic;
using EventSystem;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class RoutesController : MonoBehaviour
{
    public ScrollRect scrollRect;
    public GameObject routePrefab;
    [SerializeField]
    private GameObject notificationPrefab;
    public Transform noInternetWindow;
    public Transform routeParent;
    [SerializeField]
    private Transform notificationParent;

    [Range(0, 50), SerializeField]
    private int offsetY;
    [SerializeField]
    private List<Route> routeList;
    [SerializeField]
    private RectTransform block;

    private void Start()
    {
        Init();
    }

    private void ShowTitle()
    {
        FindObjectOfType<BarController>().ShowTitle(null);
    }

    public void Init() //Called from external scripts
    {
        // Unsubscribing before subscribing keeps repeated Init calls from registering the handler
        // twice.
        GlobalEvents.GetEvent<TopBarLoaded>().UnSubscribe(this.ShowTitle);
        Reload();
        // A bar that already exists gets the title now; the subscription covers a bar that loads
        // later.
        if (FindObjectOfType<BarController>() != null)
        {
            this.ShowTitle();
        }
        GlobalEvents.GetEvent<TopBarLoaded>().Subscribe(this.ShowTitle);
    }

    public void Reload()
    {
        EmptyChildren();
        LoadInformation();

        int? lastShownHintIndex = SaveManager.GetIntValue(SaveManager.LastHint);
        // With no saved hint the lifted comparison of null is false, so no notification is shown.
        if (lastShownHintIndex < Singleton<TimerManager>.Instance.GetLastUnlockedHintIndex())
        {
            this.ShowNotification();
        }
    }
    private void OnDestroy()
    {
        // The scroll position is stored on destroy so a later visit can read "LastScrollBarValueRoute".
        SaveManager.SaveFloatValue(SaveManager.LastScrollBarValue + "Route", this.scrollRect.verticalNormalizedPosition);
        GlobalEvents.GetEvent<TopBarLoaded>().UnSubscribe(this.ShowTitle);
    }

    private void EmptyChildren()
    {
        foreach(Transform child in routeParent)
        {
            Destroy(child.gameObject);
        }
    }

    public void ShowNotification()
    {
        // At most one notification is instantiated.
        if (notificationParent.transform.childCount <= 0)
        {
            GameObject.Instantiate(this.notificationPrefab, this.notificationParent);
        }
    }

    public void HideNotification()
    {
        if (notificationParent.transform.childCount <= 0)
        {
            return;
        }
        // Hides only the first child, through its PopUp component.
        notificationParent.transform.GetChild(0).GetComponent<PopUp>().Hide();
    }

    public void LoadInformation()
    {
        this.noInternetWindow.gameObject.SetActive(false);
        // Starts an empty list, which AddRouteToList fills; GetRouteByPos throws for an index past
        // its end.
        this.routeList = new List<Route>();
        Singleton<RouteManager>.Instance.CheckProgress();
    }

    public Route GetRouteByPos(int index)
    {
        return this.routeList[index];
    }

    public void AddRouteToList(Route route) // Called from external scripts
    {
        this.routeList.Add(route);
    }

    public void LoadSceneButtonSoft(ScreenSO screenSo) // Called from external scripts
    {
        Singleton<NavigationManager>.Instance.SoftNavigate(screenSo, null);
    }

    public void LoadSceneButton(ScreenSO screenSo) // Called from external scripts
    {
        // Behaves the same as LoadSceneButtonSoft.
        Singleton<NavigationManager>.Instance.SoftNavigate(screenSo, null);
    }

    public void OnBeginDrag(BaseEventData eventData) // Called from external scripts
    {
        // Any user drag stops automatic scrolling.
        Singleton<AutomaticScrolling>.Instance.StopScrolling();
    }
}
