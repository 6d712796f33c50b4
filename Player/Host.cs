// The host: sets the device up, loads the base scene first, runs frames in real time and turns the
// player's typed commands into what the phone would do, then prints the screen.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.Android;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

namespace Player
{
    public class Host
    {
        private readonly Stopwatch clock = Stopwatch.StartNew();
        private double lastFrame;

        public Host(string hostUrl, string prefsPath)
        {
            Engine.Reset(prefsPath);
            Application.platform = RuntimePlatform.Android;
            Screen.width = 1080;
            Screen.height = 1920;
            Screen.currentResolution = new Resolution { width = 1080, height = 1920 };
            Screen.safeArea = new Rect(0, 0, 1080, 1920);
            Stage.Register(hostUrl);
            SceneManager.LoadScene("BaseScreen");
            Settle();
        }

        /// <summary>
        /// Runs frames in real time for the given seconds.
        /// </summary>
        public void Run(double seconds)
        {
            double end = clock.Elapsed.TotalSeconds + seconds;
            while (clock.Elapsed.TotalSeconds < end)
            {
                Thread.Sleep(10);
                double now = clock.Elapsed.TotalSeconds;
                Engine.Frame((float)(now - lastFrame));
                lastFrame = now;
            }
        }

        /// <summary>
        /// Runs frames until no scene or request has been on its way for a moment.
        /// </summary>
        public void Settle()
        {
            Run(0.3);
            for (int quiet = 0, i = 0; quiet < 35 && i < 1000; i++)
            {
                Run(0.02);
                quiet = Engine.Busy ? 0 : quiet + 1;
            }
        }

        /// <summary>
        /// Does what one typed line says, lets the game answer and gives the screen.
        /// </summary>
        public string Do(string line)
        {
            string[] words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            string note;
            try
            {
                note = Command(words);
                Engine.DestroyDue();
            }
            catch (Exception e)
            {
                Debug.LogException(e is TargetInvocationException ? e.InnerException : e);
                note = "cannot do: " + line;
            }
            Settle();
            return (note != null ? note + "\n" : "") + Print();
        }

        private string Command(string[] words)
        {
            switch (words.Length > 0 ? words[0] : "")
            {
                case "tap":
                    return Tap(words[1], words.Length > 2 ? words[2] : null);
                case "type":
                    string[] target = words[1].Split('.');
                    var input = (TMP_InputField)Field(Find(target[0]), target[1]);
                    input.text = words.Length > 2 ? words[2] : "";
                    break;
                case "back":
                    Input.Press(KeyCode.Escape);
                    break;
                case "gps":
                    if (words[1] == "on" || words[1] == "off")
                        Input.location.isEnabledByUser = words[1] == "on";
                    else
                        Input.location.SetPosition(float.Parse(words[1], CultureInfo.InvariantCulture), float.Parse(words[2], CultureInfo.InvariantCulture));
                    break;
                case "permission":
                    if (words[1] == "grant")
                        Permission.authorized.Add(Permission.FineLocation);
                    else
                        Permission.authorized.Remove(Permission.FineLocation);
                    break;
                case "pause":
                case "resume":
                    Engine.Pause(words[0] == "pause");
                    break;
                case "screen":
                    string[] size = words[2].Split(' ');
                    Screen.width = int.Parse(words[1]);
                    Screen.height = int.Parse(size[0]);
                    Screen.currentResolution = new Resolution { width = Screen.width, height = Screen.height };
                    Screen.safeArea = new Rect(0, 0, Screen.width, Screen.height);
                    Input.deviceOrientation = (DeviceOrientation)Enum.Parse(typeof(DeviceOrientation), size[1], true);
                    ((RectTransform)UnityEngine.Object.FindObjectOfType<CanvasScaler>().transform).sizeDelta = new Vector2(Screen.width, Screen.height);
                    break;
                case "wait":
                    Run(double.Parse(words[1], CultureInfo.InvariantCulture));
                    break;
                case "show":
                    break;
                default:
                    return "unknown command";
            }
            return null;
        }

        private string Tap(string target, string arg)
        {
            string[] parts = target.Split('.');
            string[] pick = parts[0].Split('#');
            Component component = Find(pick[0], pick.Length > 1 ? int.Parse(pick[1]) : 1);
            GameObject go = component.gameObject;
            Button button = go.GetComponent<Button>();
            if (button != null && !button.IsInteractable())
                return "refused: " + go.name + " is not interactable";
            foreach (IPointerClickHandler handler in go.GetComponents<IPointerClickHandler>())
                handler.OnPointerClick(new PointerEventData { pointerPress = go });
            MethodInfo method = component.GetType().GetMethod(parts[1], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            object[] args = method.GetParameters().Select(p => p.ParameterType == typeof(ScreenSO)
                ? typeof(Scenes).GetField(arg).GetValue(Stage.Screens)
                : Convert.ChangeType(arg, p.ParameterType, CultureInfo.InvariantCulture)).ToArray();
            method.Invoke(component, args);
            return null;
        }

        /// <summary>
        /// The n-th live component of the named type (or a type derived from it) in the loaded scenes.
        /// </summary>
        public static Component Find(string typeName, int n = 1)
        {
            var found = new List<Component>();
            foreach (GameObject go in LiveObjects())
                found.AddRange(go.GetComponents<Component>().Where(c => Named(c.GetType(), typeName)));
            if (found.Count < n)
                throw new ArgumentException("no live " + typeName + " #" + n);
            return found[n - 1];
        }

        private static bool Named(Type type, string name) => type != null && (type.Name == name || Named(type.BaseType, name));

        private static object Field(object target, string name) =>
            target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(target);

        private static IEnumerable<GameObject> LiveObjects(Scene? only = null)
        {
            for (int i = 0; i < SceneManager.sceneCount; i++)
            {
                Scene scene = SceneManager.GetSceneAt(i);
                if (!scene.isLoaded || only != null && scene.name != only.Value.name)
                    continue;
                var stack = new Stack<GameObject>(scene.GetRootGameObjects().Reverse());
                while (stack.Count > 0)
                {
                    GameObject go = stack.Pop();
                    if (go == null || !go.activeSelf)
                        continue;
                    yield return go;
                    for (int c = go.transform.childCount - 1; c >= 0; c--)
                        stack.Push(go.transform.GetChild(c).gameObject);
                }
            }
        }

        /// <summary>
        /// The loaded scenes and, under each, its active texts, images, buttons that are not
        /// interactable and error toasts; then the sounds played and the Android screens opened.
        /// </summary>
        public string Print()
        {
            var screen = new StringBuilder();
            for (int i = 0; i < SceneManager.sceneCount; i++)
            {
                Scene scene = SceneManager.GetSceneAt(i);
                screen.Append("[").Append(scene.name).Append(scene.isLoaded ? "]\n" : " loading]\n");
                foreach (GameObject go in scene.isLoaded ? LiveObjects(scene) : Enumerable.Empty<GameObject>())
                {
                    var error = go.GetComponent<Error>();
                    var text = go.GetComponent<TextMeshProUGUI>();
                    var image = go.GetComponent<Image>();
                    var button = go.GetComponent<Button>();
                    var safeZone = go.GetComponent<SafeZone2>();
                    if (error != null)
                        screen.Append("  error: ").Append(go.GetComponentsInChildren<TextMeshProUGUI>()[0].text).Append('\n');
                    else if (text != null && !string.IsNullOrEmpty(text.text) && go.transform.parent?.GetComponent<Error>() == null)
                        screen.Append("  ").Append(text.text).Append('\n');
                    if (go.GetComponent<TMP_InputField>() is TMP_InputField input)
                        screen.Append("  input: ").Append(input.text).Append('\n');
                    if (image != null && image.sprite != null)
                        screen.Append("  image: ").Append(image.sprite.name != "" ? image.sprite.name : image.sprite.texture.name)
                            .Append(image.color.Equals(Color.white) ? "" : " " + image.color).Append('\n');
                    if (button != null && !button.IsInteractable())
                        screen.Append("  not interactable: ").Append(go.name).Append('\n');
                    if (safeZone != null)
                        screen.Append("  safe zone: ").Append(((RectTransform)safeZone.transformToResize).sizeDelta).Append('\n');
                }
            }
            foreach (string permission in Permission.requested)
                screen.Append("permission asked: ").Append(permission).Append('\n');
            foreach (string sound in AudioSource.played)
                screen.Append("sound: ").Append(sound).Append('\n');
            foreach (string android in AndroidJavaObject.events)
                screen.Append("android: ").Append(android).Append('\n');
            Permission.requested.Clear();
            AudioSource.played.Clear();
            AndroidJavaObject.events.Clear();
            return screen.ToString();
        }
    }
}
