/*
 * Fills the finish screen with the team's score and found-object count. Start clears both texts,
 * unloads the top bar and shows the loading screen. It then requests team data with the last saved
 * code as a path parameter. The success callback, run through ConnectionCheck.OnSuccess,
 * deserializes TeamsDTO and writes the counts from RouteManager and the score.
 */
using API;
using Connection;
using Newtonsoft.Json;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class FinishController : MonoBehaviour
{
    #region Variables

    [SerializeField] private TextMeshProUGUI foundObjectText;
    [SerializeField] private TextMeshProUGUI scoreText;

    public ScreenSO topBar;
    #endregion

    #region Methods

    private void Start()
    {
        scoreText.text = null;
        foundObjectText.text = null;
        Singleton<NavigationManager>.Instance.Unload(topBar);
        SetValues();
    }

    private void SetValues()
    {
        Singleton<NavigationManager>.Instance.Load(Singleton<NavigationManager>.Instance.Screens.LoadingScreen);

        RouteManager manager = Singleton<RouteManager>.Instance;
        List<string> str = new List<string>
        {
            SaveManager.GetStringValue(SaveManager.LastCode)
        };
        // Instantiate gives this call its own copy of the endpoint asset instead of the shared
        // one.
        EndpointSO call = Instantiate(Singleton<ApiInterface>.Instance.TeamEndpointSO);
        StartCoroutine(Singleton<ApiInterface>.Instance.Call(call, ApiInterface.CallType.Path, str, (sData) =>
        {
            ConnectionCheck.OnSuccess(sData, () =>
            {
                TeamsDTO tDTO = JsonConvert.DeserializeObject<TeamsDTO>(sData);
                foundObjectText.text = manager.GetFoundObjectCount() + "/" + manager.GetTotalObjectCount();
                // The cast truncates toward zero if TotalScore has a fraction, e.g. 12.9 shows as
                // 12.
                scoreText.text = ((int)tDTO.TotalScore).ToString();
            });
        }, (fData) =>
        {
            ConnectionCheck.OnFailure(fData);
        }));
    }

    public void RestartButton(ScreenSO screen)
    {
        // Saved values are cleared before the hard navigation, so the next screen starts without
        // them.
        SaveManager.ResetAllValues();
        Singleton<NavigationManager>.Instance.HardNavigate(screen);
    }

    public void LeaderboardButton(ScreenSO screen)
    {
        Singleton<NavigationManager>.Instance.SoftNavigate(screen);
    }
    #endregion
}
