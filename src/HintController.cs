/*
 * Builds the hint list for the selected route object and scrolls to the last unlocked hint. Start
 * instantiates one prefab per hint from the time-sorted list and counts unlocked hints through
 * TimerManager. ScrollBarUpdate recounts without rebuilding, and both pass the count to
 * AutomaticScrolling.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class HintController : MonoBehaviour
{
    #region Variables
    
    [SerializeField] private GameObject hintPrefab;
    [SerializeField] private Transform hintParent;
    [SerializeField] private ScrollRect scrollRect;

    [Header("Testing")]
    [SerializeField] private Vector2 hintRange;
    [SerializeField] [Range(5, 120)] private float maxTime;
    #endregion

    #region Methods

    private void Start()
    {
        List<TeamsDTO.HintDTO> list = Singleton<RouteManager>.Instance.GetSortedHintsByTime();
        
        int unlockedNumber = 0;
        foreach (TeamsDTO.HintDTO t in list)
        {
            GameObject go = Instantiate(hintPrefab, hintParent);
            // Every hint gets the same completed flag, taken from the selected object rather than
            // from the hint.
            go.GetComponent<Scroll>().SetValues(t.Description, Singleton<RouteManager>.Instance.CheckIfWasCompleted(Singleton<RouteManager>.Instance.selectedObjectIndex));
            // The sibling index equals the list index only while hintParent holds no other
            // children.
            if (CheckIfUnlocked(go.transform.GetSiblingIndex()))
            {
                unlockedNumber++;
            }
        }
        // unlockedNumber - 1 is the zero-based index of the last unlocked hint when unlocked hints
        // come first, e.g. 3 unlocked passes 2 and none passes -1.
        Singleton<AutomaticScrolling>.Instance.SetScrollbarValue(scrollRect, hintPrefab, unlockedNumber - 1, list.Count, "Hint");
    }

    public void ScrollBarUpdate()
    {
        List<TeamsDTO.HintDTO> list = Singleton<RouteManager>.Instance.GetSortedHintsByTime();
        int unlockedNumber = 0;
        for (int i = 0; i < list.Count; i++)
        {
            if (CheckIfUnlocked(i))
            {
                unlockedNumber++;
            }
        }
        Singleton<AutomaticScrolling>.Instance.SetScrollbarValue(scrollRect, hintPrefab, unlockedNumber - 1, list.Count, "Hint");
    }

    private static bool CheckIfUnlocked(int index)
    {
        return Singleton<TimerManager>.Instance.IsTimerOver(index);
    }

    public void OnBeginDrag(BaseEventData eventData)
    {
        Singleton<AutomaticScrolling>.Instance.StopScrolling();
    }
    
    private void EmptyChildren()
    {
        foreach (Transform t in hintParent)
        {
            Destroy(t.gameObject);
        }
    }
    #endregion
}
