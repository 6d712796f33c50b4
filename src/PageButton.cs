/*
 * Page-number button that shows its number and swaps between active and inactive sprites.
 * SetValues sets both, while Activate and Deactivate change only the sprite.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PageButton : MonoBehaviour
{
    [SerializeField]
    private Image buttonImage;
    [SerializeField]
    private Sprite activeSprite;
    [SerializeField]
    private Sprite deactiveSprite;
    [SerializeField]
    private TextMeshProUGUI buttonText;

    public void SetValues(int index, bool isActive = false)
    {
        buttonText.text = index.ToString();        
        buttonImage.sprite = isActive ? activeSprite : deactiveSprite;
    }

    public void Activate()
    {
        buttonImage.sprite = activeSprite;
    }

    public void Deactivate()
    {
        buttonImage.sprite = deactiveSprite;
    }
}
