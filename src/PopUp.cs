/*
 * Panel that starts at panelOffScreen and, after a short delay, slides along X to moveToPos with
 * an overshooting ease. Hide slides it back with the reverse ease. Only X animates, so the Y set
 * in Start stays. PressButton copies the route manager's current object index into the selected
 * index and opens the hints screen, passing the object screen.
 */
using UnityEngine;
using DG.Tweening;

public class PopUp : MonoBehaviour
{
    [SerializeField]
    private Vector2 panelOffScreen;
    /// <summary>
    /// Slide duration in seconds for both showing and hiding.
    /// </summary>
    [SerializeField]
    private float fadeTime = 5f;
    [SerializeField]
    private Vector2 moveToPos;


    private void Start()
    {
        RectTransform rect = GetComponent<RectTransform>();
        rect.anchoredPosition = panelOffScreen;

        MoveObject(rect, true);
    }

    public void Hide()
    {
        RectTransform rect = GetComponent<RectTransform>();

        MoveObject(rect, false);
    }

    private void MoveObject(RectTransform rect, bool show)
    {
        // Any tween still running is killed so a show and a hide never animate at once.
        rect.DOKill();
        rect.DOAnchorPosX(show ? moveToPos.x : panelOffScreen.x, fadeTime).
            SetEase(show ? Ease.OutBack : Ease.InBack).SetDelay(0.033333335f).
            OnComplete(() => { });
    }

    public void PressButton()
    {
        Singleton<RouteManager>.Instance.selectedObjectIndex = Singleton<RouteManager>.Instance.currentObjectIndex;

        Singleton<NavigationManager>.Instance.SoftNavigate(Singleton<NavigationManager>.Instance.Screens.HintsScreen, new() { Singleton<NavigationManager>.Instance.Screens.ObjectScreen });
    }

}
