/*
 * Dialog that takes a typed code and requests team data from the team endpoint, passing the code
 * as a path segment. On success the data goes to the route manager, then the routes screen and the
 * top bar are shown. Start prefills the field with the saved last code. The confirm button stays
 * disabled from the click until the request succeeds or fails.
 */
using System.Collections.Generic;
using Connection;
using API;
using TMPro;
using Newtonsoft.Json;
using UnityEngine.UI;
using UnityEngine;

public class DialogCode : DialogBase
{
    public Button confirmButton;
    public TMP_InputField codeText;

    private void Start()
    {
        codeText.text = SaveManager.GetStringValue(SaveManager.LastCode);
    }

    /// <summary>
    /// Unlike the base, this neither runs confirmMethod nor destroys the dialog.
    /// </summary>
    public override void ButtonConfirm()
    {
        AudioSource.PlayClipAtPoint(Singleton<UIManager>.Instance.buttonClickSound, Vector3.zero);
        confirmButton.interactable = false;

        // The endpoint asset is cloned with Instantiate, so the call uses its own copy of the
        // shared asset.
        EndpointSO endpointSO = Instantiate(Singleton<ApiInterface>.Instance.TeamEndpointSO);
        List<string> uris = new List<string>() { codeText.text };
        Singleton<NavigationManager>.Instance.Load(Singleton<NavigationManager>.Instance.Screens.LoadingScreen);

        // The code is saved before the request, so it is prefilled next time even if the request
        // fails.
        SaveManager.SaveStringValue(SaveManager.LastCode, codeText.text);

        StartCoroutine(Singleton<ApiInterface>.Instance.Call(endpointSO, ApiInterface.CallType.Path, uris,
        (sData) =>
        {
            ConnectionCheck.OnSuccess(sData, delegate
            {
                confirmButton.interactable = true;
                Singleton<RouteManager>.Instance.SetData(JsonConvert.DeserializeObject<TeamsDTO>(sData), () =>
                {
                    Singleton<NavigationManager>.Instance.SoftNavigate(Singleton<NavigationManager>.Instance.Screens.RoutesScreen);
                    Singleton<NavigationManager>.Instance.Load(Singleton<NavigationManager>.Instance.Screens.TopBarScreen);
                });
            });
        },
        (fData) =>
        {
            ConnectionCheck.OnFailure(fData, delegate
            {
                confirmButton.interactable = true;
            });
        })
        );
    }

    public void UpperText()
    {
        // For example, "ab12c" becomes "AB12C".
        codeText.text = codeText.text.ToUpper();
    }
}
