/*
 * Shows a larger view of the route object's images, opening at the index ObjectController had.
 * Images come from ImageManager. With two or more, one bubble per image is built and the arrows
 * step the index, refreshing sprite, buttons and selected bubble. The index is copied as an int,
 * so moving it here does not move ObjectController's view.
 */
using UnityEngine;
using UnityEngine.UI;

public class ObjectZoomController : MonoBehaviour
{
    #region Variables

    [SerializeField] private Image currentImage;

    [SerializeField] private GameObject bubblePrefab;
    [SerializeField] private GameObject tabs;
    [SerializeField] private Button leftArrow;
    [SerializeField] private Button rightArrow;

    [SerializeField] private int currentIndex = -1;
    #endregion

    #region Methods

    private void Start()
    {
        // A -1 from ObjectController means no image was shown there yet, and then no sprite is set
        // here.
        currentIndex = FindObjectOfType<ObjectController>().GetCurrentIndex();
        if (currentIndex != -1)
        {
            UpdateSprite(Singleton<ImageManager>.Instance.GetImage(currentIndex));
        }

        // Zero or one image hides both arrows and builds no bubbles.
        if (Singleton<ImageManager>.Instance.GetImageCount() <= 1)
        {
            leftArrow.gameObject.SetActive(false);
            rightArrow.gameObject.SetActive(false);
            return;
        }
        
        for (int i = 0; i < Singleton<ImageManager>.Instance.GetImageCount(); i++)
        {
            Instantiate(bubblePrefab, tabs.transform);
        }
        
        UpdateSelectedTab();
    }
    
    public void LeftArrow()
    {
        if (currentIndex <= 0)
        {
            return;
        }
        // Sets rightArrow directly so it stays usable even if UpdateSprite returns early on a null
        // sprite.
        rightArrow.interactable = true;
        currentIndex--;
        UpdateSprite(Singleton<ImageManager>.Instance.GetImage(currentIndex));
        UpdateSelectedTab();
    }

    public void RightArrow()
    {
        // Upper bound is count - 1, e.g. 4 images stop at index 3.
        if (currentIndex >= Singleton<ImageManager>.Instance.GetImageCount() - 1)
        {
            return;
        }
        leftArrow.interactable = true;
        currentIndex++;
        UpdateSprite(Singleton<ImageManager>.Instance.GetImage(currentIndex));
        UpdateSelectedTab();
    }
    
    private void UpdateButtons()
    {
        leftArrow.interactable = currentIndex > 0;
        rightArrow.interactable = currentIndex < Singleton<ImageManager>.Instance.GetImageCount() - 1;
    }

    private void UpdateSprite(Sprite sprite)
    {
        if (sprite == null)
        {
            return;
        }
        currentImage.sprite = sprite;
        // Float division keeps the fraction, e.g. 800 by 1200 gives about 0.67.
        float aspectRatio = (float) sprite.texture.width / sprite.texture.height;
        currentImage.GetComponent<AspectRatioFitter>().aspectRatio = aspectRatio;
        UpdateButtons();
    }

    private void UpdateSelectedTab()
    {
        TabBubble[] tabs = this.tabs.GetComponentsInChildren<TabBubble>();
        for (int i = 0; i < tabs.Length; i++)
        {
            tabs[i].SetSelected(i == currentIndex);
        }
    }

    public void BackButton()
    {
        Singleton<NavigationManager>.Instance.Back();
    }
    #endregion
}
