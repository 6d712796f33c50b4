/*
 * Base for dialog popups. SetValues fills whichever text labels are assigned and stores the
 * confirm and cancel callbacks. Each button handler runs its callback, plays the click sound and
 * destroys the dialog. Subclasses override the handlers to change this flow.
 */
using System;
using TMPro;
using UnityEngine;

public class DialogBase : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI titleText;
    [SerializeField]
    private TextMeshProUGUI descriptionText;
    [SerializeField]
    private TextMeshProUGUI buttonCancelText;
    [SerializeField]
    private TextMeshProUGUI buttonConfirmText;

    protected Action cancelMethod;
    protected Action confirmMethod;

    public virtual void SetValues(string title = null, string description = null, string cancelButton = null,
        string confirmButton = null, Action confirm = null, Action cancel = null)
    {
        // An unassigned label is skipped, while a null argument sets an assigned label's text to
        // null.
        if (titleText != null)
            titleText.text = title;

        if (descriptionText != null)
            descriptionText.text = description;

        if (buttonCancelText != null)
            buttonCancelText.text = cancelButton;

        if (buttonConfirmText != null)
            buttonConfirmText.text = confirmButton;

        // Either callback may be null, and the handlers then skip it through ?.Invoke.
        cancelMethod = cancel;
        confirmMethod = confirm;
    }

    public virtual void ButtonCancel()
    {
        cancelMethod?.Invoke();
        AudioSource.PlayClipAtPoint(Singleton<UIManager>.Instance.buttonClickSound, Vector3.zero);
        Destroy(gameObject);
    }

    public virtual void ButtonConfirm()
    {
        confirmMethod?.Invoke();
        AudioSource.PlayClipAtPoint(Singleton<UIManager>.Instance.buttonClickSound, Vector3.zero);
        Destroy(gameObject);
    }
}
