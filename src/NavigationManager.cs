/*
 * Keeps a stack of ScreenSO entries that mirrors the additively loaded Unity scenes, and runs
 * every load and unload through coroutines as the user moves between screens. Start unloads the
 * scenes not listed as exclusions and soft-navigates to the main screen. NavigateAsync loads a
 * target and pushes it, ClearAsync unloads entries and can empty the stack, and BackAsync pops
 * entries and loads whatever is left on top. Each public entry point stores its coroutine in a
 * field and returns early while that field is set. Escape on Android or in the Windows editor
 * calls Back, and at the bottom of the history a second press within timeToToggleQuit sends the
 * Android task to the background.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;

public class NavigationManager : Singleton<NavigationManager>
{
    [Header("App Screens")]
    public Scenes Screens;
    
    [Header("Android Application Quit")]
    private bool readyToQuit;
    /// <summary>
    /// Number of seconds ToggleQuit keeps readyToQuit set after the first Back press at the bottom
    /// of the history.
    /// </summary>
    [SerializeField, Range(1, 5)] private float timeToToggleQuit;
    
    /// <summary>
    /// Names of scenes that UnloadAllAsync leaves loaded at startup.
    /// </summary>
    public List<string> exclusions;
    /// <summary>
    /// Navigation history, with the current screen on top; Start replaces it with a new empty
    /// stack.
    /// </summary>
    public Stack<ScreenSO> nav = new Stack<ScreenSO>();
    /// <summary>
    /// Copied from nav every frame in Update, so the history can be viewed from outside the stack.
    /// </summary>
    public List<ScreenSO> currentStack;
    /// <summary>
    /// While one of these scenes is loaded and no dialog scene is, Back shows an assurance dialog
    /// instead of navigating.
    /// </summary>
    public List<ScreenSO> screensToShowAssuranceDialogs;
    
    /// <summary>
    /// A non-null guard field means that operation is running, and repeat calls to its entry point
    /// return without queuing.
    /// </summary>
    private Coroutine backCoroutine;
    private Coroutine clearCoroutine;
    private Coroutine hardNavigateCoroutine;
    private Coroutine softNavigateCoroutine;
    private Coroutine popCoroutine;
    
    private Coroutine reloadCoroutine;
    private Coroutine backToCoroutine;
    private Coroutine unloadCoroutine;
    private Coroutine loadingScreenCoroutine;
    
    [SerializeField] private bool enableLogging;

    protected NavigationManager(){}
    
    private void Update()
    {
        // Back input is ignored while any LoadingManager object exists.
        if (FindObjectOfType<LoadingManager>() == null)
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                if (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.Android)
                {
                    // Uses the name of the top stack entry, none while the stack is empty.
                    ScreenSO screen = new ScreenSO {SceneName = GetCurrentSceneName(), Type = ScreenSO.ScreenType.Full};
                    Back(screen);
                }
            }
        }
        
        // ToList enumerates a Stack from top to bottom, so index 0 is the current screen.
        currentStack = nav.ToList();
    }

    private void Start()
    {
        UnloadAll();
        nav = new Stack<ScreenSO>();
        // SoftNavigate waits in NavigateAsync until CheckIfScenesLoaded is true before it starts
        // the main screen's load.
        SoftNavigate(Screens.MainScreen);
    }

    private void UnloadAll()
    {
        StartCoroutine(UnloadAllAsync());
    }

    private IEnumerator UnloadAllAsync()
    {
        List<AsyncOperation> operations = new List<AsyncOperation>();
        // All unloads are started first and only then awaited, so they run side by side.
        for (int i = 0; i < SceneManager.sceneCount; i++)
        {
            Scene scene = SceneManager.GetSceneAt(i);
            if (!exclusions.Contains(scene.name))
            {
                operations.Add(SceneManager.UnloadSceneAsync(scene));
            }
        }
            
        foreach (AsyncOperation operation in operations)
        {
            yield return operation;
        }
    }

    public void PrintStack()
    {
        StringBuilder sb = new StringBuilder("Current stack: ");
        foreach (ScreenSO scene in nav)
        {
            sb.Append(scene + " ");
        }
        if(enableLogging) Debug.Log(sb);
    }
    
    public string GetCurrentSceneName()
    {
        // Returns null when the stack is empty.
        return nav.Count > 0 ? nav.Peek().SceneName : null;
    }
    
    public void Unload(ScreenSO scene)
    {
        StartCoroutine(UnloadAsync(scene));
    }

    private IEnumerator UnloadAsync(ScreenSO scene)
    {
        // Waits one frame at a time while any scene is still loading, then unloads only a loaded
        // scene; the unload itself is not awaited.
        while (CheckIfScenesLoaded() == false)
        {
            yield return null;
        }
        
        if (SceneExists(scene.SceneName))
        {
            SceneManager.UnloadSceneAsync(scene.SceneName);
        }
    }

    public void Load(ScreenSO scene)
    {
        // Starts an additive load only when the scene is not already valid and loaded; the
        // operation is not kept.
        if (!SceneExists(scene.SceneName))
        {
            SceneManager.LoadSceneAsync(scene.SceneName, LoadSceneMode.Additive);
        }
    }

    public IEnumerator PopAsync()
    {
        if (nav == null)
        {
            yield break;
        }
        
        if (nav.Count > 0)
        {
            // Waits for a running hard navigation; when the field is null, the yield waits one
            // frame.
            yield return hardNavigateCoroutine;
            
            // Removes only the history entry; the scene stays loaded.
            nav.Pop();
        }
        popCoroutine = null;
    }
    //### Navigation methods ###

    //Clear Additives and Load recently requested scene
    public void HardNavigate(ScreenSO scene, List<ScreenSO> skipScreens = null)
    {
        if(enableLogging) Debug.Log("HardNavigate() coroutine called");
        // The soft and hard guards are separate, so one hard and one soft navigation can run at
        // the same time.
        if(hardNavigateCoroutine != null) return;
        if(enableLogging) Debug.Log("HardNavigate() coroutine started");
        hardNavigateCoroutine = StartCoroutine(NavigateAsync(scene, true, skipScreens));
    }
    
    //Just Load recently requested scene, overlaying current one
    public void SoftNavigate(ScreenSO scene, List<ScreenSO> skipScreens = null)
    {
        if(enableLogging) Debug.Log("SoftNavigate() coroutine called");
        if(softNavigateCoroutine != null) return;
        if(enableLogging) Debug.Log("SoftNavigate() coroutine started");
        softNavigateCoroutine = StartCoroutine(NavigateAsync(scene, false, skipScreens));
    }

    public IEnumerator NavigateAsync(ScreenSO scene, bool hard, List<ScreenSO> skipScreens = null)
    {
        // Skip screens are pushed before the target and are not loaded, so Back later passes
        // through them as history entries, loading each one only when it becomes the top. A hard
        // navigation pushes them after its clear, which empties the stack.
        if (skipScreens != null && !hard)
        {
            foreach (ScreenSO screen in skipScreens)
            {
                nav.Push(screen);
            }
        }

        while (CheckIfScenesLoaded() == false)
        {
            yield return null;
        }
        
        if (nav == null)
        {
            yield break;
        }
        
        // When the target is already loaded nothing is pushed, but skip screens pushed by a soft
        // call stay on the stack.
        if (SceneExists(scene.SceneName))
        {
            if (hard) hardNavigateCoroutine = null; else softNavigateCoroutine = null;
            yield break;
        }

        // The load is started before the switch, so a screen of type None still begins loading,
        // but the coroutine ends without pushing it.
        List<AsyncOperation> operations = new List<AsyncOperation>
        {
            SceneManager.LoadSceneAsync(scene.SceneName, LoadSceneMode.Additive)
        };
        switch (scene.Type)
        {
            case ScreenSO.ScreenType.None:
                if (hard) hardNavigateCoroutine = null; else softNavigateCoroutine = null;
                yield break;
            case ScreenSO.ScreenType.Part:
                break;
            case ScreenSO.ScreenType.Full:
                // A Full screen pops the Part entries from the top and unloads them, then unloads
                // the scenes of the remaining entries while keeping those entries in the history.
                yield return StartCoroutine(ClearAsync(false));
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }

        if (hard)
        {
            // Example: stack [A, B(Part)], with a hard navigation to a Full C and skip [S]. The
            // Full clear pops and unloads B and unloads A; this clear pops A; S is pushed, then C,
            // giving C over S.
            yield return StartCoroutine(ClearAsync(true));
            skipScreens?.ForEach(nav.Push);
        }
        
        // The target's load started before the clears but is awaited only after they finish.
        foreach (AsyncOperation operation in operations)
        {
            yield return operation;
        }
        
        // The guard for the matching mode is reset here, as on the early exits above.
        nav.Push(scene);
        if (hard)
        {
            hardNavigateCoroutine = null;
        }
        else
        {
            softNavigateCoroutine = null;
        }
    }
    
    public void Reload(ScreenSO screen = null)
    {
        if (reloadCoroutine != null) return;
        if(enableLogging) Debug.Log("Reload() coroutine");
        reloadCoroutine = StartCoroutine(ReloadAsync(screen));
    }

    public IEnumerator ReloadAsync(ScreenSO scene)
    {
        if (nav == null)
        {
            yield break;
        }
        
        if (scene == null)
        {
            // By default the top entry's scene is reloaded; with an empty stack the name is null.
            scene = new ScreenSO() {SceneName = GetCurrentSceneName(), Type = ScreenSO.ScreenType.None};
        }
        
        // Both operations start together, the additive load first, and then both are awaited.
        List<AsyncOperation> operations = new List<AsyncOperation>
        {
            SceneManager.LoadSceneAsync(scene.SceneName, LoadSceneMode.Additive),
            SceneManager.UnloadSceneAsync(scene.SceneName)
        };
        
        foreach (AsyncOperation operation in operations)
        {
            yield return operation;
        }
        
        reloadCoroutine = null;
    }
    
    // Soft clear: unload additives and all screens, keeping the stack
    public void SoftClear()
    {
        if (clearCoroutine != null) return;
        if(enableLogging) Debug.Log("SoftClear() coroutine");
        clearCoroutine = StartCoroutine(ClearAsync(false));
    }
    
    // Hard clear: also empties the stack
    public void HardClear()
    {
        if (clearCoroutine != null) return;
        if(enableLogging) Debug.Log("HardClear() coroutine");
        clearCoroutine = StartCoroutine(ClearAsync(true));
    }

    public IEnumerator ClearAsync(bool hard)
    {
        if (nav == null)
        {
            yield break;
        }
        
        List<AsyncOperation> operations = new List<AsyncOperation>();

        // Pops only the run of Part entries at the top, and stops at the first entry of another
        // type.
        while (nav.Count > 0 && nav.Peek().Type == ScreenSO.ScreenType.Part)
        {
            ScreenSO scene = nav.Pop();
            if (SceneExists(scene.SceneName))
            {
                operations.Add(SceneManager.UnloadSceneAsync(scene.SceneName));
            }
        }

        // A hard clear pops nav itself and so empties it. A soft clear pops a copy, which is built
        // in reverse order, so only the unload order differs.
        Stack<ScreenSO> navCopy = hard ? nav : new Stack<ScreenSO>(nav);
        while (navCopy.Count > 0)
        {
            ScreenSO scene = navCopy.Pop();
            if(SceneExists(scene.SceneName))
            {
                operations.Add(SceneManager.UnloadSceneAsync(scene.SceneName));
            }
        }
        
        foreach (AsyncOperation operation in operations)
        {
            yield return operation;
        }
        
        clearCoroutine = null;
    }
    
    public void Back(ScreenSO screen = null)
    {
        // This check runs only when no dialog scene is loaded, so a Back while the dialog is open
        // goes straight to BackAsync.
        if (!SceneExists(Screens.DialogScreen.SceneName))
        {
            foreach (ScreenSO dialog in screensToShowAssuranceDialogs)
            {
                if (SceneExists(dialog.SceneName))
                {
                    // The first callback goes back to the main screen entry, and the second goes
                    // back one entry.
                    UIManager.Instance.ShowDialog(UIManager.DialogType.Assurance, "Ar tikrai norite išeiti?", null, null, null,
                        delegate
                        {
                            Back(Screens.MainScreen);
                        },
                        delegate
                        {
                            Back(null);
                        });
                    return;
                }
            }
        }
        
        // The dialog path returns before this guard, so it can show a dialog even while a
        // BackAsync is running.
        if (backCoroutine != null) return;
        backCoroutine = StartCoroutine(BackAsync(screen));
    }
    
    private bool CheckIfContains(string name)
    {
        foreach (ScreenSO screen in screensToShowAssuranceDialogs)
        {
            if (screen.SceneName.Equals(name))
            {
                return true;
            }
        }
        return false;
    }

    public bool CheckIfScenesLoaded()
    {
        // Returns false if any scene the SceneManager lists is not yet loaded, and true when all
        // are loaded.
        for(int i = 0; i < SceneManager.sceneCount; i++)
        {
            if (SceneManager.GetSceneAt(i).isLoaded == false)
            {
                return false;
            }
        }

        return true;
    }

    public void WaitForScenesToLoad(Action action)
    {
        StartCoroutine(WaitForScenesToLoadAsync(action));
    }
    
    public void Push(ScreenSO scene)
    {
        if(nav == null) return;
        // A scene that is already loaded is not recorded in the history.
        if(!SceneExists(scene.SceneName)) nav.Push(scene);
    }
    
    public void Pop()
    {
        // Only one pop can be pending at a time; further calls are dropped until PopAsync clears
        // popCoroutine.
        if (popCoroutine == null)
        {
            popCoroutine = StartCoroutine(PopAsync());
        }
    }
    
    // Safe go to previous screen, unload current level will not end the game
    private IEnumerator BackAsync(ScreenSO screen)
    {
        while (unloadCoroutine != null)
        {
            yield return null;
        }
        
        // At the bottom of the history the first press arms the quit window and a second press
        // within it moves the Android activity to the background; the stack is left as it is.
        if (nav == null || nav.Count <= 1)
        {
            if (readyToQuit)
            {
                if (Application.platform == RuntimePlatform.Android)
                {
                    AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                    AndroidJavaObject activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
                    // moveTaskToBack(true) sends the activity to the background instead of
                    // finishing it.
                    activity.Call<bool>("moveTaskToBack", true);
                }
            }
            else
            {
                StartCoroutine(ToggleQuit());
            }
            backCoroutine = null;
        }
        else
        {
            List<AsyncOperation> operations = new List<AsyncOperation>();
            
            Stack<ScreenSO> stack = new Stack<ScreenSO>();
            // With no screen given, exactly one entry is popped.
            if (screen == null)
            {
                if (nav.Count > 0)
                {
                    stack.Push(nav.Pop());
                }
            }
            else if (screen.SceneName == GetCurrentSceneName())
            {
                // When the given screen is the current one, its type decides whether the stack
                // changes.
                switch (screen.Type)
                {
                    case ScreenSO.ScreenType.None:
                        // A None screen is unloaded with the stack unchanged.
                        Unload(screen);
                        backCoroutine = null;
                        yield break;
                    case ScreenSO.ScreenType.Part:
                    case ScreenSO.ScreenType.Full:
                        stack.Push(nav.Pop());
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            else
            {
                // Pops entries until the given screen is on top; the match is by reference, so a
                // newly created ScreenSO with the same name never matches. A screen not found in
                // the stack becomes its only entry.
                while (nav.Count > 0)
                {
                    if (nav.Peek() == screen)
                    {
                        break;
                    }
                    stack.Push(nav.Pop());
                }
                if (nav.Count == 0)
                {
                    nav.Push(screen);
                }
            }

            // Example: [Main, List, Detail] with no screen given pops Detail, loads List if it is
            // not loaded, and then unloads Detail.
            if (!SceneExists(nav.Peek().SceneName))
            {
                operations.Add(SceneManager.LoadSceneAsync(nav.Peek().SceneName, LoadSceneMode.Additive));
            }

            // Popped entries are unloaded from the first popped to the last, skipping scenes that
            // are not loaded.
            while (stack.Count > 0)
            {
                ScreenSO scene = stack.Pop();
                if (SceneExists(scene.SceneName))
                {
                    operations.Add(SceneManager.UnloadSceneAsync(scene.SceneName));
                }
            }
            
            foreach (AsyncOperation operation in operations)
            {
                yield return operation;
            }
            
            backCoroutine = null;
        }
    }

    //### Utils ###
    
    public static bool SceneExists(string name)
    {
        // A scene that is unknown, or still loading, counts as absent because it must be both
        // valid and loaded.
        Scene scene = SceneManager.GetSceneByName(name);
        return scene.IsValid() && scene.isLoaded;
    }
    
    //### Coroutine ###
    
    private IEnumerator ToggleQuit()
    {
        // Arms the quit window for timeToToggleQuit seconds; overlapping calls each clear the flag
        // when their own wait ends.
        readyToQuit = true;
        yield return new WaitForSeconds(timeToToggleQuit);
        readyToQuit = false;
    }
    
    private IEnumerator WaitForScenesToLoadAsync(Action action)
    {
        while (CheckIfScenesLoaded() == false)
        {
            // Polls at the end of each frame, so the action runs on the first frame in which every
            // scene is loaded.
            yield return new WaitForEndOfFrame();
        }
        
        action.Invoke();
    }

    /// <summary>
    /// The default of -1 makes HideLoadingScreen do nothing, so the loading screen stays until
    /// HideLoadingScreen is called with a non-negative time.
    /// </summary>
    public void ShowLoadingScreen(float time = -1)
    {
        WaitForScenesToLoad(delegate
        {
            Load(Screens.LoadingScreen);
            HideLoadingScreen(time);
        });
    }

    public void HideLoadingScreen(float time = 0)
    {
        // A negative time schedules no hide.
        if (time >= 0)
        {
            if (loadingScreenCoroutine != null)
            {
                // A new call cancels an earlier pending hide, so only the latest delay applies.
                StopCoroutine(loadingScreenCoroutine);
            }
            loadingScreenCoroutine = StartCoroutine(HideLoadingScreenCoroutine(time));
        }
    }

    private IEnumerator HideLoadingScreenCoroutine(float time)
    {
        yield return new WaitForSeconds(time);
        // After the delay, the unload still waits until every scene reports loaded.
        WaitForScenesToLoad(delegate
        {
            Unload(Screens.LoadingScreen);
        });
    }
}
