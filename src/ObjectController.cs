/*
 * Runs the route object screen: description, completion state, image gallery, and the found and
 * hint actions. Awake reads the selected object from RouteManager, switches the top bar to its
 * completed banner or live info, and starts ImageManager's loading. ImagesReady then shows image 0
 * and, with two or more images, builds one tab bubble per image and shows the arrows. currentIndex
 * is shared by arrows and bubbles and read by ObjectZoomController on its start. FoundButton
 * checks location services and range before calling ObjectFound. A GPS settings round trip like
 * MainController's ends with a single Back.
 */
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.Android;
using UnityEngine.UI;

public class ObjectController : MonoBehaviour
{
    #region Variables

    [SerializeField] private Image currentImage;

    [SerializeField] private GameObject bubblePrefab;
    [SerializeField] private GameObject tabs;

    [SerializeField] private GameObject zoomButton;
    [SerializeField] private Button leftArrow;
    [SerializeField] private Button rightArrow;
    [SerializeField] private Button foundButton;
    public Button clueButton;

    [SerializeField] private TextMeshProUGUI objectDescription;

    [SerializeField] private GameObject timer;
    
    [SerializeField] [TextArea] private string notFoundDescription;

    /// <summary>
    /// -1 means no image has been shown yet; ImagesReady sets it to 0.
    /// </summary>
    [SerializeField] private int currentIndex = -1;
    
    /// <summary>
    /// Pending settings check, used as in MainController: set by ServiceCheck's right action and
    /// read on resume.
    /// </summary>
    private MainController.GPSErrorType errorType;
    private bool amChecking = false;
    
    private void OnApplicationPause(bool pause)
    {
        // Only ServiceCheck sets amChecking in this class, always with Services, so resume
        // handling reaches the Services branch.
        if (!pause && amChecking)
        {
            switch (errorType)
            {
                case MainController.GPSErrorType.Permission:
                    Singleton<LocationManager>.Instance.CheckPermissions();
                    if (!Permission.HasUserAuthorizedPermission(Permission.FineLocation))
                    {
                        return;
                    }

                    CheckForLocationServices();
                    break;
                case MainController.GPSErrorType.Services:
                    if (!Input.location.isEnabledByUser)
                    {
                        // A disabled service returns before amChecking is cleared, so the next
                        // resume tries again.
                        return;
                    }

                    CheckForLocationServices();
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            amChecking = false;
        }
    }
    
    private void CheckForLocationServices()
    {
        Singleton<LocationManager>.Instance.CheckPermissions();
        // Unlike MainController, success only goes back one screen without restarting any flow;
        // failure shows an error and a disabled service reopens the services dialog.
        StartCoroutine(WaitForLocationServices(() =>
            {
                Singleton<NavigationManager>.Instance.Back();
            },
            () =>
            {
                Singleton<UIManager>.Instance.ShowError("Nepavyko prisijungti prie lokacijos sistemos. Bandykite dar kartą");
            },
            ServiceCheck));
    }
    
    /// <summary>
    /// Same polling as MainController.WaitForLocationServices. Each frame, for up to waitTime
    /// seconds, it tests Failed, then services off, then Running. After unloading the loading
    /// screen it hands the matching callback to WaitForScenesToLoad.
    /// </summary>
    private IEnumerator WaitForLocationServices(Action onSuccess = null, Action onFailed = null, Action onNoAccess = null)
    {
        Singleton<NavigationManager>.Instance.Load(Singleton<NavigationManager>.Instance.Screens.LoadingScreen);
        float maxTime = Singleton<LocationManager>.Instance.waitTime;
        while (maxTime > 0f)
        {
            maxTime -= Time.deltaTime;
            if (Input.location.status == LocationServiceStatus.Failed)
            {
                Singleton<NavigationManager>.Instance.Unload(Singleton<NavigationManager>.Instance.Screens.LoadingScreen);
                Singleton<NavigationManager>.Instance.WaitForScenesToLoad(() => { onFailed?.Invoke(); });
                yield break;
            }
            if (!Input.location.isEnabledByUser)
            {
                Singleton<NavigationManager>.Instance.Unload(Singleton<NavigationManager>.Instance.Screens.LoadingScreen);
                Singleton<NavigationManager>.Instance.WaitForScenesToLoad(() => { onNoAccess?.Invoke(); });
                yield break;
            }
            if (Input.location.status == LocationServiceStatus.Running)
            {
                Singleton<NavigationManager>.Instance.Unload(Singleton<NavigationManager>.Instance.Screens.LoadingScreen);
                Singleton<NavigationManager>.Instance.WaitForScenesToLoad(() => { onSuccess?.Invoke(); });
                yield break;
            }
            
            yield return null;
        }

        // Reached only when maxTime ran out, so a timeout is reported through onFailed.
        if (maxTime <= 0f)
        {
            Singleton<NavigationManager>.Instance.Unload(Singleton<NavigationManager>.Instance.Screens.LoadingScreen);
            Singleton<NavigationManager>.Instance.WaitForScenesToLoad(() => { onFailed?.Invoke(); });
            yield break;
        }
        
        Singleton<NavigationManager>.Instance.Unload(Singleton<NavigationManager>.Instance.Screens.LoadingScreen);
        Singleton<NavigationManager>.Instance.WaitForScenesToLoad(() => { onSuccess?.Invoke(); });
    }

    private void Awake()
    {
        // SetData uses FindObjectOfType's result without a null check, so a BarController must be
        // loaded before this Awake runs.
        SetData();
    }

    public int GetCurrentIndex()
    {
        return currentIndex;
    }
    
    private void SetData()
    {
        TeamsDTO.ObjectDTO oDTO = Singleton<RouteManager>.Instance.GetSelectedObjectDTO();
        
        objectDescription.text = oDTO.Description;

        // Completed objects hide the found and clue buttons and show the found or not-found
        // banner; otherwise the bar switches to live time and distance.
        if (Singleton<RouteManager>.Instance.CheckIfWasCompleted(Singleton<RouteManager>.Instance.selectedObjectIndex))
        {
            foundButton.gameObject.SetActive(false);
            clueButton.gameObject.SetActive(false);
            FindObjectOfType<BarController>().ShowCompleted(Singleton<RouteManager>.Instance.CheckIfWasFound(Singleton<RouteManager>.Instance.selectedObjectIndex));
        }
        else
        {
            FindObjectOfType<BarController>().ShowObjectInfo();
        }
        
        // ImagesReady is passed as the callback for ImageManager's loading, which runs as a
        // coroutine on this component.
        StartCoroutine(Singleton<ImageManager>.Instance.GetImages(Singleton<RouteManager>.Instance.selectedObjectIndex, ImagesReady));
    }

    private void ImagesReady()
    {
        currentIndex = 0;
        // Image 0 is shown here and again by SetBubbles, since currentIndex is no longer -1 when
        // it runs.
        UpdateSprite(Singleton<ImageManager>.Instance.GetImage(0));
        SetBubbles();
    }

    /// <summary>
    /// Zoom shows with at least one image, arrows and bubbles only with two or more. E.g. one
    /// image: zoom only; three images: arrows, three bubbles, the first selected and left disabled.
    /// </summary>
    private void SetBubbles()
    {
        if (currentIndex != -1)
        {
            UpdateSprite(Singleton<ImageManager>.Instance.GetImage(currentIndex));
        }
        if (Singleton<ImageManager>.Instance.GetImageCount() > 0)
        {
            zoomButton.SetActive(true);
        }
        else
        {
            return;
        }
        if (Singleton<ImageManager>.Instance.GetImageCount() <= 1)
        {
            return;
        }
        
        leftArrow.gameObject.SetActive(true);
        rightArrow.gameObject.SetActive(true);
        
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
        // UpdateSprite also resets both buttons, but setting rightArrow here keeps it usable when
        // the new sprite is null and UpdateSprite returns early.
        rightArrow.interactable = true;
        currentIndex--;
        UpdateSprite(Singleton<ImageManager>.Instance.GetImage(currentIndex));
        UpdateSelectedTab();
    }
    
    private void UpdateButtons()
    {
        // With 3 images: index 0 disables left, 2 disables right, 1 enables both.
        leftArrow.interactable = currentIndex > 0;
        rightArrow.interactable = currentIndex < Singleton<ImageManager>.Instance.GetImageCount() - 1;
    }

    public void RightArrow()
    {
        // The last valid index is count - 1; with no images that is -1, so every press returns
        // here.
        if (currentIndex >= Singleton<ImageManager>.Instance.GetImageCount() - 1)
        {
            return;
        }
        leftArrow.interactable = true;
        currentIndex++;
        UpdateSprite(Singleton<ImageManager>.Instance.GetImage(currentIndex));
        UpdateSelectedTab();
    }

    private void UpdateSprite(Sprite sprite)
    {
        // A null sprite leaves image, aspect ratio and buttons as they were.
        if (sprite == null)
        {
            return;
        }
        currentImage.sprite = sprite;
        // The float cast keeps the fraction, e.g. 1920 by 1080 gives about 1.78 rather than
        // integer 1.
        float aspectRatio = (float) sprite.texture.width / sprite.texture.height;
        currentImage.GetComponent<AspectRatioFitter>().aspectRatio = aspectRatio;
        UpdateButtons();
    }

    private void UpdateSelectedTab()
    {
        // Bubbles are matched to images by their order among tabs' children; bubble i is selected
        // only when i equals currentIndex.
        TabBubble[] tabs = this.tabs.GetComponentsInChildren<TabBubble>();
        for (int i = 0; i < tabs.Length; i++)
        {
            tabs[i].SetSelected(i == currentIndex);
        }
    }

    public void ZoomButton(ScreenSO screen)
    {
        Singleton<NavigationManager>.Instance.SoftNavigate(screen);
    }
    
    public void BackButton()
    {
        Singleton<NavigationManager>.Instance.Back();
    }

    public void LoadSceneButton(ScreenSO screenSo)
    {
        Singleton<NavigationManager>.Instance.SoftNavigate(screenSo);
    }

    private void ServiceCheck()
    {
        Singleton<UIManager>.Instance.ShowDialog(UIManager.DialogType.GPSServices,
            "Programos veikimui reikalinga aktyvi globalios padėties nustatymo sistema.",
            onRight: () =>
            {
                amChecking = true;
                errorType = MainController.GPSErrorType.Services;
                Singleton<LocationManager>.Instance.RedirectToAndroidMenu("LOCATION_SOURCE_SETTINGS", false);
            },
            onLeft: () =>
            {
                Singleton<NavigationManager>.Instance.Back();
            } 
        );
    }
    
    public void FoundButton()
    {
        // With services off the services dialog opens and no range check is made.
        if (!Input.location.isEnabledByUser)
        {
            ServiceCheck();
            return;
        }
        // Being in range and a started distance calculation are both needed; otherwise the
        // not-found warning opens.
        if (Singleton<LocationManager>.Instance.IsInRange() && Singleton<LocationManager>.Instance.HasStartedCalculatingDistance())
        {
            Singleton<RouteManager>.Instance.ObjectFound();
        }
        else
        {
            Singleton<UIManager>.Instance.ShowDialog(UIManager.DialogType.Warning, notFoundDescription, 
                onLeft: () =>
                {
                    Singleton<NavigationManager>.Instance.Back();
                });
        }
    }

    public void HintButton(ScreenSO screen)
    {
        TeamsDTO.ObjectDTO selectedObject = Singleton<RouteManager>.Instance.GetSelectedObjectDTO();
        // An object with no hints gets a warning instead of the hints screen.
        if (selectedObject.Hints.Count <= 0)
        {
            Singleton<UIManager>.Instance.ShowDialog(UIManager.DialogType.Warning, "Šis objektas neturi užuominų", 
                onLeft: () =>
                {
                    Singleton<NavigationManager>.Instance.Back();
                });
            return;
        }
        Singleton<NavigationManager>.Instance.SoftNavigate(screen);
    }
    #endregion
}
