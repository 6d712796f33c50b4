// Stand-in for UnityEngine.SceneManagement: scenes are built by builders that the host registers by
// name (Unity's scene files and build list), loaded and unloaded on a later frame.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    internal class SceneData
    {
        internal string name;
        internal bool loaded;
        internal bool live;
        internal bool unloading;
        internal readonly List<GameObject> roots = new List<GameObject>();
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive
    }

    public struct Scene
    {
        internal readonly SceneData data;

        internal Scene(SceneData data)
        {
            this.data = data;
        }

        public string name => data?.name;

        public bool isLoaded => data != null && data.loaded;

        public bool IsValid() => data != null && SceneManager.scenes.Contains(data);

        public GameObject[] GetRootGameObjects() => data.roots.ToArray();
    }

    public static class SceneManager
    {
        internal static readonly List<SceneData> scenes = new List<SceneData>();
        internal static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();

        internal static SceneData active => scenes.FirstOrDefault(s => s.loaded);

        public static int sceneCount => scenes.Count;

        /// <summary>
        /// The host's part: what a scene file holds, made by build when the scene loads.
        /// </summary>
        public static void Register(string name, Action build) => builders[name] = build;

        public static Scene GetSceneAt(int index) => new Scene(scenes[index]);

        public static Scene GetSceneByName(string name) => new Scene(scenes.FirstOrDefault(s => s.name == name));

        /// <summary>
        /// Loads the first scene at once, as a built game does before its first frame.
        /// </summary>
        public static void LoadScene(string name) => Build(Add(name));

        /// <summary>
        /// The mode is ignored: Single leaves the other scenes loaded here, whereas Unity unloads
        /// them.
        /// </summary>
        public static AsyncOperation LoadSceneAsync(string name, LoadSceneMode mode)
        {
            if (!builders.ContainsKey(name))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings");
                return null;
            }
            SceneData scene = Add(name);
            return new AsyncOperation(() => Build(scene));
        }

        public static AsyncOperation UnloadSceneAsync(string name) =>
            UnloadSceneAsync(new Scene(scenes.FirstOrDefault(s => s.name == name && s.loaded && !s.unloading)));

        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            SceneData data = scene.data;
            // Unlike Unity, which refuses to unload the last loaded scene, this stub unloads it.
            if (data == null || !data.loaded || data.unloading || !scenes.Contains(data))
                return null;
            data.unloading = true;
            return new AsyncOperation(() =>
            {
                foreach (GameObject root in data.roots.ToArray())
                    Engine.DestroyNow(root);
                scenes.Remove(data);
            });
        }

        private static SceneData Add(string name)
        {
            var scene = new SceneData { name = name };
            scenes.Add(scene);
            return scene;
        }

        private static void Build(SceneData scene)
        {
            Engine.building = scene;
            try
            {
                builders[scene.name]();
            }
            finally
            {
                Engine.building = null;
            }
            scene.loaded = true;
            scene.live = true;
            foreach (GameObject root in scene.roots.ToArray())
            {
                if (root.activeSelf)
                    Engine.Activate(root);
            }
        }
    }
}
