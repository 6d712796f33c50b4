/*
 * Scrolls a vertical ScrollRect so the item at a given index comes into view, animating over a set
 * time. SetScrollbarValue defers the work to the end of the frame. SetScrollbar then restores a
 * saved position, measures how far the item's bottom edge lies past the height it compares
 * against, and starts MoveScrollbar to lerp verticalNormalizedPosition toward the target. One
 * coroutine handle is shared by SetScrollbar, MoveScrollbar and StopScrolling, so only one
 * movement runs at a time.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class AutomaticScrolling : Singleton<AutomaticScrolling>
{
    private Coroutine scrollbarCoroutine;
    private const float defaultTime = 1f;

    [SerializeField]
    [Range(0f, 2f)]
    private float scrollTime = defaultTime;

    protected AutomaticScrolling() { }

    public void SetScrollbarValue(ScrollRect scrollRect, GameObject prefab, int index, 
        int totalCount, string additional, float scrollTime = -1)
    {
        // A value of -1 means the caller gave no time, so the serialized scrollTime is used
        // instead.
        if (scrollTime == -1) { scrollTime = this.scrollTime; }

        StartCoroutine(Wait(scrollRect, prefab, index, totalCount, additional, scrollTime));
    }
    
    private IEnumerator Wait(ScrollRect scrollRect, GameObject prefab, int index, 
        int totalCount, string additional, float scrollTime)
    {
        // Measuring after this frame's layout pass lets the sizes read below include any items
        // added this frame.
        yield return new WaitForEndOfFrame();
        SetScrollbar(scrollRect, prefab, index, totalCount, additional, scrollTime);
    }

    private void SetScrollbar(ScrollRect scrollRect, GameObject prefab, int index, int totalCount, 
        string additional, float scrollTime)
    { 
        // The saved position, keyed by LastScrollBarValue plus the suffix, is applied even when no
        // scroll follows.
        ScrollToLastPos(scrollRect, additional);

        VerticalLayoutGroup verticalLayoutGroup = scrollRect.content.GetComponent<VerticalLayoutGroup>();
        float verticalPadding = verticalLayoutGroup.padding.top + verticalLayoutGroup.padding.bottom;

        // Calc the height of content window
        float contentHeight = scrollRect.content.sizeDelta.y;

        // This is the part of the content's height that comes from its anchors rather than from
        // sizeDelta.
        float fullHeight = scrollRect.content.rect.height - contentHeight;

        // Calc last object
        float scrollbarHeightValue = prefab.GetComponent<RectTransform>().sizeDelta.y *
            (index + 1) + verticalPadding + verticalLayoutGroup.spacing * index;

        // The item's bottom already fits, so no movement starts. For example, height 100, index 2,
        // padding 20 and spacing 10 give 300 + 20 + 20 = 340.
        if (scrollbarHeightValue <= fullHeight) { return; }

        // Calc the remaining height that we need to scroll
        float remainingHeight = scrollbarHeightValue - fullHeight;

        // This equals remainingHeight / contentHeight. For example, a remaining height of 100 over
        // 1000 gives 0.1, so the target position is 0.9.
        float content = 1 / (contentHeight / remainingHeight);

        // Start coroutine for moving scrollbar, stopping one still running
        StopScrolling();
        scrollbarCoroutine = StartCoroutine(MoveScrollbar(scrollRect, 1 - content, scrollTime));
    }

    private IEnumerator MoveScrollbar(ScrollRect scrollRect, float value, float scrollTime)
    {
        float elapsedTime = 0f;

        while (elapsedTime < scrollTime)
        {
            if (scrollRect == null) 
            {
                scrollbarCoroutine = null;

                yield break;
            }

            // Lerping from the current position with a growing t makes an ease-out motion.
            scrollRect.verticalNormalizedPosition =
                Mathf.Lerp(scrollRect.verticalNormalizedPosition, value, elapsedTime / scrollTime);

            elapsedTime += Time.deltaTime;
            
            yield return new WaitForEndOfFrame();
        }

        // The loop can exit before t reaches 1, so the exact target is set here unless the scroll
        // rect was destroyed.
        if (scrollRect != null)
        {
            scrollRect.verticalNormalizedPosition = value;
        }
        scrollbarCoroutine = null;
    }

    public static void ScrollToLastPos(ScrollRect scrollRect, string additional)
    {
        // GetFloatValue returns a nullable, and nothing is applied when the key has no stored
        // value.
        if (SaveManager.GetFloatValue(SaveManager.LastScrollBarValue + additional) != null)
        {
            scrollRect.verticalNormalizedPosition = SaveManager.GetFloatValue(SaveManager.LastScrollBarValue + additional).Value;
        }
    }

    public void StopScrolling()
    {
        if (scrollbarCoroutine != null)
        {
            StopCoroutine(scrollbarCoroutine);
            scrollbarCoroutine = null;
        }
    }
}
