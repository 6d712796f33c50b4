/*
 * Handles shared screen UI: a capped stack of error messages under errorHolder, typed dialogs
 * opened on the dialog screen, and sound clips that other managers play. Start clears leftover
 * errors and subscribes ToggleOffset to TopBarToggle; OnDestroy unsubscribes. ShowError lets one
 * spawn run at a time: a request arriving during a spawn waits, then goes through ShowError again,
 * so the cap is checked for every message.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using EventSystem;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class UIManager : Singleton<UIManager>
{
    
    /// <summary>
    /// Each value maps to one prefab in ShowDialog; a value without a case throws there.
    /// </summary>
    public enum DialogType
    {
        Warning,
        Assurance,
        About,
        Code,
        GPSPermission,
        GPSServices
    }


    [SerializeField] private Transform errorHolder;

    [Header("Errors")]
    [SerializeField] private int maxErrorCount = 2;
    [SerializeField] private GameObject errorPrefab;
    /// <summary>
    /// How far the top of the error holder moves down while the top bar is shown.
    /// </summary>
    [SerializeField] private float yOffset = 230f;

    [Header("Dialogs")]
    [SerializeField] private GameObject dialogWarningPrefab;
    [SerializeField] private GameObject dialogAssurancePrefab;
    [SerializeField] private GameObject dialogAboutPrefab;
    [SerializeField] private GameObject dialogCodePrefab;
    [SerializeField] private GameObject dialogGPSPermission;
    [SerializeField] private GameObject dialogGPSServices;
    
    [Header("Sounds")] 
    public AudioClip buttonClickSound;
    public AudioClip successSound;
    public AudioClip failSound;
    public AudioClip newhintSound;

    Coroutine errorSpawnCoroutine;
    Coroutine errorDestroyCoroutine;


    //check if top bar has been enabled
    bool isOffset = false;


    private void Start()
    {
        EmptyAll();
        GlobalEvents.GetEvent<TopBarToggle>().Subscribe(ToggleOffset);
    }

    private void OnDestroy()
    {
        GlobalEvents.GetEvent<TopBarToggle>().UnSubscribe(ToggleOffset);
    }

    // If used on start, errors will raise to new height which was set by topbar when loading.
    private void ToggleOffset()
    {
        if (errorHolder == null)
            return;
        

        var rectTransform = errorHolder.GetComponent<RectTransform>();
        // Toggles between no offset and yOffset, so a TopBarToggle event that fires twice puts the
        // holder back where it was.
        if (isOffset)
        {
            rectTransform.offsetMax = new Vector2(rectTransform.offsetMax.x, 0);
            isOffset = false;
        }
        else
        {
            rectTransform.offsetMax = new Vector2(rectTransform.offsetMax.x, -yOffset);
            isOffset = true;
        }
    }

    /// <summary>
    /// Empty's all error objects instantly
    /// </summary>
    public void EmptyAll()
    {
        foreach (Transform child in errorHolder)
        {
            Destroy(child.gameObject);
        }
    }


    private static bool CheckIfEmpty(Transform parent)
    {
        return parent.childCount == 0;
    }


    /// <summary>
    /// Show's warning with options
    /// </summary>
    /// <param name="title">Title of dialog</param>
    /// <param name="description">Description of dialog</param>
    /// <param name="cancelButton">cancel button text</param>
    /// <param name="confirmButton">confirm button text</param>
    /// <param name="onRight">Confirm action</param>
    /// <param name="onLeft">Cancel action    </param>
    public void ShowDialog(DialogType type, string description = null, string title = null, string cancelButton = null,
        string confirmButton = null, Action onRight = null, Action onLeft = null)
    {
        NavigationManager navigationManager = NavigationManager.Instance;

        // If scenes are still loading the request is dropped, not queued.
        if (!navigationManager.CheckIfScenesLoaded())
            return;

        navigationManager.SoftNavigate(NavigationManager.Instance.Screens.DialogScreen);
        // The dialog is built only after the dialog screen has loaded; without a DialogController
        // nothing is shown.
        navigationManager.WaitForScenesToLoad(() =>
        {
            var parent = FindObjectOfType<DialogController>();
            if (parent == null) return;

            GameObject dialog;

            //Instantiate dialog based on type
            switch (type)
            {
                //assurance
                case DialogType.Assurance:
                    dialog = Instantiate(dialogAssurancePrefab, parent.dialogHolder);
                    break;
                //warning
                case DialogType.Warning:
                    dialog = Instantiate(dialogWarningPrefab, parent.dialogHolder);
                    break;

                case DialogType.About:
                    dialog = Instantiate(dialogAboutPrefab, parent.dialogHolder);
                    break;

                case DialogType.Code:
                    dialog = Instantiate(dialogCodePrefab, parent.dialogHolder);
                    break;

                case DialogType.GPSPermission:
                    dialog = Instantiate(dialogGPSPermission, parent.dialogHolder);
                    break;

                case DialogType.GPSServices:
                    dialog = Instantiate(dialogGPSServices, parent.dialogHolder);
                    break;

                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }


            //Set values
            //works only for newly created childs
            var comp = dialog.GetComponent<DialogBase>();
            if (comp != null)
            {
                comp.SetValues(title, description, cancelButton, confirmButton, onRight, onLeft);
            }
        });
    }

    public void ShowError(string errorDescription)
    {
        // Layout is rebuilt before the child count is read.
        LayoutRebuilder.ForceRebuildLayoutImmediate(errorHolder.GetComponent<RectTransform>());
        if (errorHolder.childCount >= maxErrorCount)
        {
            Destroy(errorHolder.GetChild(0).gameObject);
        }

        // Only one SpawnError runs at a time; later requests queue behind it.
        if (errorSpawnCoroutine == null)
        {
            errorSpawnCoroutine = StartCoroutine(SpawnError(errorDescription));
        }
        else
        {
            StartCoroutine(WaitForFinish(errorDescription));
        }
    }

    IEnumerator SpawnError(string errorDescription)
    {
        Instantiate(errorPrefab, errorHolder).GetComponent<Error>()
            .SetValues(string.IsNullOrEmpty(errorDescription) ? "Serverio klaida" : errorDescription);
        LayoutRebuilder.ForceRebuildLayoutImmediate(errorHolder.GetComponent<RectTransform>());
        // Layout is rebuilt again after the frame ends, then the handle is cleared so waiting
        // requests may run.
        yield return new WaitForEndOfFrame();
        LayoutRebuilder.ForceRebuildLayoutImmediate(errorHolder.GetComponent<RectTransform>());
        errorSpawnCoroutine = null;
    }

    IEnumerator WaitForFinish(string errorDescription)
    {
        // Polls once per frame end until the running spawn has cleared its handle.
        while (errorSpawnCoroutine != null)
        {
            yield return new WaitForEndOfFrame();
        }

        ShowError(errorDescription);
    }
}
