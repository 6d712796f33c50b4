/*
 * Hint card that stays collapsed until its hint unlocks. Its sibling index selects its timer in
 * TimerManager. Start unlocks it at once if SetValues marked it completed or that timer already
 * ran out; otherwise a coroutine shows the remaining time each frame and unlocks when it ends.
 * Unlocking reveals the text, expands the card, refreshes the HintController scroll bar and saves
 * the index.
 */
using System.Collections;
using TMPro;
using UnityEngine;

public class Scroll : MonoBehaviour
{
    [SerializeField] private GameObject extendedObject;
    [SerializeField] private GameObject hiddenObject;
    [SerializeField] private GameObject hintTimer;
    [SerializeField] private TextMeshProUGUI hintText;
    [SerializeField] private TextMeshProUGUI timerOngoingText;
    [SerializeField] private TextMeshProUGUI timerText;
    private Coroutine timerCoroutine;
    [HideInInspector] public bool isEnabled;

    private void Start()
    {
        hiddenObject.SetActive(true);
        extendedObject.SetActive(false);
        // SetValues must run before Start for isEnabled to take effect here.
        if (isEnabled || Singleton<TimerManager>.Instance.IsTimerOver(transform.GetSiblingIndex()))
        {
            EnableHint();
            return;
        }

        if (timerCoroutine == null) timerCoroutine = StartCoroutine(Timer());
    }

    public void SetValues(string hint, bool isCompleted = false)
    {
        hintText.text = hint;
        isEnabled = isCompleted;
    }

    public void Toogle()
    {
        hiddenObject.SetActive(!hiddenObject.activeSelf);
        extendedObject.SetActive(!extendedObject.activeSelf);
    }

    public void EnableHint()
    {
        hintTimer.SetActive(false);
        timerOngoingText.gameObject.SetActive(false);
        hintText.gameObject.SetActive(true);
        if (hiddenObject.activeSelf)
        {
            Toogle();
        }

        FindObjectOfType<HintController>().ScrollBarUpdate();
        // Saved as index plus one, so the first card stores 1.
        SaveManager.SaveIntValue(SaveManager.LastHint, transform.GetSiblingIndex() + 1);
    }

    private IEnumerator Timer()
    {
        while (true)
        {
            if (Singleton<TimerManager>.Instance.IsTimerOver(transform.GetSiblingIndex()))
            {
                EnableHint();
                timerCoroutine = null;
                yield break;
            }

            timerText.text =
                Singleton<RouteManager>.Instance.GetTimeText(
                    Singleton<TimerManager>.Instance.GetTimeByIndex(transform.GetSiblingIndex()));
            // Repeats once per frame until this card's timer reports over.
            yield return new WaitForEndOfFrame();
        }
    }
}
