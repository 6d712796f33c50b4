/*
 * Lists the available game routes as score buttons, each set with a route name and id. Start
 * subscribes the title handler, loads the top bar and fetches the routes. The response is parsed
 * into GameRoutesDTO entries, each getting an inactive button clone that is activated after the
 * loop. An empty list shows the empty text, and a failed call shows the no-internet window.
 */
using API;
using API.DTOs;
using Connection;
using EventSystem;
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;

public class ScoreController : MonoBehaviour
{
    [SerializeField]
    private Transform scoreButtonParent;
    [SerializeField]
    private Transform emptyText;
    [SerializeField]
    private Transform noInternetWindow;
    [SerializeField]
    private GameObject scoreButtonPrefab;
    /// <summary>
    /// Shown in upper case as the top bar title once the bar reports it has loaded.
    /// </summary>
    [SerializeField]
    private string titleName = "turnyrinė lentelė";
    public ScreenSO topBar;
    private void Start()
    {
        // Subscribing before the top bar loads means its TopBarLoaded notice reaches SetTitle.
        GlobalEvents.GetEvent<TopBarLoaded>().Subscribe(this.SetTitle);
        Singleton<NavigationManager>.Instance.Load(topBar);
        EmptyChildren();
        LoadInformation();
    }
    private void OnDestroy()
    {
        GlobalEvents.GetEvent<TopBarLoaded>().UnSubscribe(this.SetTitle);
    }
    public void LoadInformation()
    {
        this.emptyText.gameObject.SetActive(false);
        this.noInternetWindow.gameObject.SetActive(false);
        // Works on a copy of the endpoint asset rather than the shared ScriptableObject.
        EndpointSO endpoint = Instantiate(Singleton<ApiInterface>.Instance.GameRoutesSO);
        Singleton<NavigationManager>.Instance.Load(Singleton<NavigationManager>.Instance.Screens.LoadingScreen);
        StartCoroutine(Singleton<ApiInterface>.Instance.Call(endpoint, ApiInterface.CallType.Form, null,
            (sData) =>
            {
                ConnectionCheck.OnSuccess(sData, () =>
                {
                    List<GameRoutesDTO> data = JsonConvert.DeserializeObject<List<GameRoutesDTO>>(sData);
                    foreach (var item in data)
                    {
                        GameObject clone = Instantiate(this.scoreButtonPrefab, this.scoreButtonParent);
                        clone.SetActive(false);
                        // The route id from the response is cast to int for the button.
                        clone.GetComponent<Score>().SetValues(item.Name, (int)item.Id);
                    }

                    if (data.Count <= 0)
                    {
                        this.emptyText.gameObject.SetActive(true);
                    }
                    // Buttons are enabled only after every clone exists, so they appear together.
                    ToggleChildren(scoreButtonParent, true);
                });
            },
            (fData) =>
            {
                ConnectionCheck.OnFailure(fData, () =>
                {
                    this.noInternetWindow.gameObject.SetActive(true);
                });
            }));
    }
    public void ToggleChildren(Transform parent, bool enable)
    {
        foreach (Transform child in parent)
        {
            child.gameObject.SetActive(enable);
        }
    }
    private void SetTitle()
    {
        // Expects a BarController in the scene when the event fires.
        FindObjectOfType<BarController>().ShowTitle(this.titleName.ToUpper());
    }
    private void EmptyChildren()
    {
        foreach (Transform child in scoreButtonParent)
        {
            Destroy(child.gameObject);
        }
    }
}
