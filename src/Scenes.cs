/*
 * Serializable set of ScreenSO references, one per screen, so a single inspector field can hold
 * every screen asset for lookup by name in code.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

    [Serializable]
    public class Scenes
    {
        public ScreenSO BaseScreen;
        public ScreenSO MainScreen;
    public ScreenSO RoutesScreen;
    public ScreenSO ObjectScreen;
    public ScreenSO DialogScreen;
    public ScreenSO FinishScreen;
    public ScreenSO HintsScreen;
    public ScreenSO LoadingScreen;
    public ScreenSO ObjectZoomScreen;
    public ScreenSO RoutesScoresScreen;
    public ScreenSO ScoresScreen;
    public ScreenSO TopBarScreen;
    }
