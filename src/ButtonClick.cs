/*
 * Plays the UI manager's click sound when a pointer click lands on an interactable Button, so
 * disabled buttons stay silent.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ButtonClick : MonoBehaviour, IPointerClickHandler
{
    public void OnPointerClick(PointerEventData eventData)
    {
        if (eventData.pointerPress.GetComponent<UnityEngine.UI.Button>().IsInteractable())
        {
            AudioSource.PlayClipAtPoint(Singleton<UIManager>.Instance.buttonClickSound, Vector3.zero);
        }

    }
}
