/*
 * Swaps a tab's image between selected and deselected sprites, starting deselected in Awake.
 */
using UnityEngine;
using UnityEngine.UI;

public class TabBubble : MonoBehaviour
{
    [SerializeField] private Sprite selectedSprite;
    [SerializeField] private Sprite deselectedSprite;
    [SerializeField] private Image image;

    void Awake() => image.sprite = deselectedSprite;
    public void SetSelected(bool state) => image.sprite = state ? selectedSprite : deselectedSprite;
}
