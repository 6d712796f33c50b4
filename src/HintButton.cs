/*
 * Hint button whose icon switches to an active sprite and plays a short DOTween scale pulse out to
 * endScale and back. On Start it pulses when the saved last hint index is below the timer
 * manager's last unlocked hint index. Otherwise, including when nothing is saved, it shows the
 * normal icon.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class HintButton : MonoBehaviour
{
    [SerializeField]
    private Sprite normalIcon;
    [SerializeField]
    private Sprite activeIcon;
    [SerializeField]
    private Image iconImage;
    [SerializeField]
    [Range(0f,1f)]
    private float duration = 0.1f;
    [SerializeField]
    private Vector3 endScale;
    private Vector3 originalScale;

    private void Awake()
    {
        // The scale is captured in Awake so every pulse returns to the starting scale.
        originalScale = GetComponent<RectTransform>().localScale;
    }

    private void Start()
    {
        int? intIndex = SaveManager.GetIntValue(SaveManager.LastHint);

        if (intIndex != null && intIndex < Singleton<TimerManager>.Instance.GetLastUnlockedHintIndex())
        {
            PopUp();
        }
        else
        {
            iconImage.sprite = normalIcon;
        }
    }

    public void PopUp()
    {
        iconImage.sprite = activeIcon;

        RectTransform rect = GetComponent<RectTransform>();

        // Killing running tweens stops overlapping pulses from stacking when PopUp is called again
        // quickly.
        rect.DOKill();
        rect.DOScale(endScale, duration).SetEase(Ease.OutBack).
            OnComplete(() => { rect.DOScale(originalScale, duration).SetEase(Ease.OutBack); });
    }
}
