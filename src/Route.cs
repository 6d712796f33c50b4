/*
 * List item for one route object with three display states: completed (found or not found icon),
 * current and locked. Current starts a per-frame coroutine that overwrites the name label with the
 * route manager's timer text. Completed stops that coroutine and restores the name. Locked hides
 * the name and progress icon and disables the button. ShowInfo ignores clicks while locked, and
 * otherwise records this item's index as selected and asks the routes controller to load the given
 * screen.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class Route : MonoBehaviour
{
    [SerializeField]
    private Sprite completedicon;
    [SerializeField]
    private Sprite currentIcon;
    [SerializeField]
    private Sprite notFoundIcon;
    [SerializeField]
    private Sprite lockedIcon;
    [SerializeField]
    private Sprite unlockedIcon;
    [SerializeField]
    private Image progressIcon;
    [SerializeField]
    private Image buttonIcon;
    [SerializeField]
    private TextMeshProUGUI routeNameText;
    [SerializeField]
    private GameObject lockedObject;

    private int routeIndex;
    private string routeName;
    private bool isLocked;
    private Coroutine timerCoroutine;

    /// <summary>
    /// This should run before any state method, since Completed and Current show routeName.
    /// </summary>
    public void SetValues(string routeN, int index)
    {
        routeIndex = index;
        routeName = routeN;
    }

    public void Completed(bool found = true)
    {
        // The handle is cleared, so a later Current call on this item restarts the timer.
        if (timerCoroutine != null) { StopCoroutine(timerCoroutine); timerCoroutine = null; }

        isLocked = false;
        progressIcon.gameObject.SetActive(true);
        progressIcon.sprite = found ? completedicon : notFoundIcon;
        routeNameText.text = routeName;
        buttonIcon.sprite = unlockedIcon;
        routeNameText.gameObject.SetActive(true);
        lockedObject.SetActive(false);
        GetComponent<Button>().interactable = true;
    }

    public void Current()
    {
        isLocked = false;
        progressIcon.gameObject.SetActive(true);
        // The name set here stays only until the timer coroutine's first pass replaces it.
        routeNameText.text = routeName;
        routeNameText.gameObject.SetActive(true);

        progressIcon.sprite = currentIcon;
        buttonIcon.sprite = unlockedIcon;
        lockedObject.SetActive(false);

        GetComponent<Button>().interactable = true;

        // The null check keeps one timer coroutine even if Current is called repeatedly.
        if (timerCoroutine == null) { timerCoroutine = StartCoroutine(GetTime()); }
    }

    public void Locked()
    {
        isLocked = true;
        lockedObject.SetActive(true);
        progressIcon.gameObject.SetActive(false);
        routeNameText.gameObject.SetActive(false);
        buttonIcon.sprite = lockedIcon;
        GetComponent<Button>().interactable = false;
    }

    private IEnumerator GetTime()
    {
        while (true)
        {
            // The label is rewritten every frame, so it tracks the route manager's current object
            // timer.
            routeNameText.text = Singleton<RouteManager>.Instance.GetTimeText(Singleton<RouteManager>.Instance.GetRouteObjectTimer());

            yield return new WaitForEndOfFrame();
        }
    }

    public void ShowInfo(ScreenSO scene)
    {
        if (!isLocked)
        {
            Singleton<RouteManager>.Instance.SetSelectedRouteIndex(routeIndex);
            // FindObjectOfType returns the first active RoutesController found in the scene.
            FindObjectOfType<RoutesController>().LoadSceneButton(scene);
        }
    }
}
