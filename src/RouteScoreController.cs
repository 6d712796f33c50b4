/*
 * Shows one server page of a route's leaderboard at a time. SpawnScores clears the rows, queries
 * the leaderboard endpoint for page currentPage + 1 with scoresPerPage rows, and fills the list
 * from the response. Rows are instantiated inactive and then activated together. SetPage
 * re-applies visibility and SetButtons sets up the arrows and the page label from the server
 * total. IncreasePage and DecreasePage change currentPage and fetch again. A failed call, or a
 * body that is not a leaderboard page, shows the no-internet window.
 */
using System;
using System.Collections.Generic;
using API;
using API.DTOs;
using Connection;
using EventSystem;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class RouteScoreController : MonoBehaviour
{
    [SerializeField]
    private GameObject routeScorePrefab;
    [SerializeField]
    private GameObject pageButtonPrefab;
    [SerializeField]
    private Transform routeScoreParent;
    [SerializeField]
    private Transform pageButtonParent;
    [SerializeField]
    private Transform emptyText;
    [SerializeField]
    private Transform noInternetWindow;
    [SerializeField]
    private TextMeshProUGUI pageText;
    [SerializeField]
    private Button leftButton;
    [SerializeField]
    private Button rightButton;
    /// <summary>
    /// Also used as the page size sent to the server and as the rank offset between pages.
    /// </summary>
    [SerializeField]
    private int scoresPerPage = 10;
    /// <summary>
    /// Zero-based here; the server receives it plus one.
    /// </summary>
    private int currentPage;
    private int totalScores;

    private void Start()
    {
        SpawnScores();
    }
    public void SpawnScores()
    {
        // The rows are cleared and both message windows are hidden before the request, so a
        // response shows only the new state.
        Singleton<NavigationManager>.Instance.Load(Singleton<NavigationManager>.Instance.Screens.LoadingScreen);
        EmptyChildren(this.routeScoreParent);
        this.emptyText.gameObject.SetActive(false);
        this.noInternetWindow.gameObject.SetActive(false);

        Dictionary<string, string> body = new Dictionary<string, string>()
        {
            { "route_id", SaveManager.GetIntValue(SaveManager.LastRouteID)?.ToString() },
            { "count", this.scoresPerPage.ToString() },
            { "page", (currentPage + 1).ToString()}
        };
        // Works on a copy of the endpoint asset instead of the shared ScriptableObject.
        EndpointSO endpoint = Instantiate(Singleton<ApiInterface>.Instance.LeaderboardSO);
        StartCoroutine(Singleton<ApiInterface>.Instance.Call(endpoint, ApiInterface.CallType.Query, body,
            (sData) =>
            {
                ConnectionCheck.OnSuccess(sData, () =>
                {
                    int id = 1;
                    List<string> errors = new List<string>();

                    // Fields that fail to deserialize are recorded by member name and marked
                    // handled, so parsing continues and those fields keep their defaults.
                    RouteScoresDTO data = JsonConvert.DeserializeObject<RouteScoresDTO>(sData,
                        new JsonSerializerSettings()
                        {
                            NullValueHandling = NullValueHandling.Include,
                            Error = delegate (object sender, Newtonsoft.Json.Serialization.ErrorEventArgs earg)
                            {
                                errors.Add(earg.ErrorContext.Member?.ToString());
                                earg.ErrorContext.Handled = true;
                            }
                        });
                    // A body that is not a leaderboard page shows the same window as a failed call.
                    if (data?.Data == null)
                    {
                        this.noInternetWindow.gameObject.SetActive(true);
                        return;
                    }
                    // An empty page shows the empty text but still runs the paging setup below.
                    if (data.Data.Count <= 0)
                    {
                        this.emptyText.gameObject.SetActive(true);
                    }
                    foreach (var item in data.Data)
                    {
                        GameObject clone = Instantiate(this.routeScorePrefab, this.routeScoreParent);
                        clone.SetActive(false);
                        // Rank is continuous across pages: with 10 per page, the third row on the
                        // second page (currentPage 1) gets 3 + 1 × 10 = 13.
                        clone.GetComponent<RouteScore>().SetValues(item.Name, item.TotalTime, item.TotalScore, id + currentPage * scoresPerPage);
                        id++;
                    }
                    ToggleChildren(routeScoreParent, true);

                    totalScores = (int)data.Total;
                    if (totalScores > scoresPerPage)
                    {
                        // Once shown, the button group is not hidden in this class; SetButtons
                        // hides the arrows and the label instead when there is one page.
                        this.pageButtonParent.gameObject.SetActive(true);
                    }
                    SetPage();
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
    public void SetPage()
    {
        // GetScoreObjects deactivates every row first, so only the rows re-enabled below stay
        // visible.
        List<GameObject> scoreObjects = this.GetScoreObjects();
        // The upper bound is clamped to the row count, so a 7-row response on the first page with
        // 10 per page enables all 7.
        for (int i = 0; i < Mathf.Clamp(scoresPerPage * (currentPage + 1), 0, scoreObjects.Count); i++)
        {
            scoreObjects[i].SetActive(true);
        }

        // Example: 23 scores at 10 per page gives Ceil(2.3) = 3 pages.
        SetButtons(Mathf.Ceil(this.totalScores / (float)scoresPerPage));
    }
    private List<GameObject> GetScoreObjects()
    {
        List<GameObject> scoreObjects = new List<GameObject>();
        foreach (Transform child in routeScoreParent)
        {
            child.gameObject.SetActive(false);
            scoreObjects.Add(child.gameObject);
        }

        return scoreObjects;
    }
    private static void EmptyChildren(Transform parent)
    {
        foreach (Transform child in parent)
        {
            // Children marked ignoreLayout are kept, so fixed elements inside the row container
            // survive a refresh.
            if(child.GetComponent<LayoutElement>() != null && child.GetComponent<LayoutElement>().ignoreLayout)
                continue;

            Destroy(child.gameObject);
        }
    }

    private void SetButtons(float pages)
    {
        this.leftButton.interactable = true;
        this.rightButton.interactable = true;
        if (pages <= 1)
        {
            this.leftButton.gameObject.SetActive(false);
            this.rightButton.gameObject.SetActive(false);
            this.pageText.gameObject.SetActive(false);
        }
        else
        {
            this.leftButton.gameObject.SetActive(true);
            this.rightButton.gameObject.SetActive(true);
            this.pageText.gameObject.SetActive(true);
        }
        // Each arrow is disabled at its end of the range; with 3 pages the right arrow goes
        // inactive when currentPage reaches 2.
        if (currentPage <= 0)
        {
            this.leftButton.interactable = false;
        }
        if (this.currentPage >= pages -1)
        {
            this.rightButton.interactable = false;
        }
        // Shows a 1-based page over the total, for example "2/3".
        this.pageText.text = (this.currentPage + 1) + "/" + pages;
    }

    /// <summary>
    /// No bounds check here; staying within range depends on the arrows' interactable state set by
    /// SetButtons.
    /// </summary>
    public void IncreasePage()
    {
        currentPage++;
        SpawnScores();
    }

    public void DecreasePage()
    {
        currentPage--;
        SpawnScores();
    }
}
