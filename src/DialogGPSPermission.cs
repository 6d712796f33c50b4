/*
 * Confirm runs the callback and plays the click sound but, unlike the base dialog, leaves the
 * dialog open.
 */
using UnityEngine;

public class DialogGPSPermission : DialogBase
{
    public override void ButtonConfirm()
    {
        confirmMethod?.Invoke();
        AudioSource.PlayClipAtPoint(Singleton<UIManager>.Instance.buttonClickSound, Vector3.zero);
    }
}
