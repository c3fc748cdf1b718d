// Stand-in for part of the Unity engine: UnityEngine.SceneManagement. Scenes are registered build actions.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    public struct Scene : IEquatable<Scene>
    {
        private readonly string sceneName;

        internal Scene(string name)
        {
            sceneName = name;
        }

        public string name
        {
            get { return sceneName; }
        }

        public string path
        {
            // The path is built from the name, where Unity gives the real path of the scene asset
            // in the project.
            get { return sceneName == null ? null : "Assets/Scenes/" + sceneName + ".unity"; }
        }

        public int buildIndex
        {
            // The index is the scene's place in the order of first registration, where Unity uses
            // its place in the Build Settings; a name never registered gives -1, as Unity does for
            // a scene not in the build.
            get { return SceneManager.BuildIndexOf(sceneName); }
        }

        public bool isLoaded
        {
            get { return sceneName != null && SceneManager.IsLoaded(sceneName); }
        }

        public bool IsValid()
        {
            return sceneName != null;
        }

        public GameObject[] GetRootGameObjects()
        {
            List<GameObject> roots = new List<GameObject>();
            foreach (GameObject go in EngineLoop.RootObjects())
            {
                if (go.scene.name == sceneName)
                {
                    roots.Add(go);
                }
            }
            return roots.ToArray();
        }

        public static bool operator ==(Scene a, Scene b) { return a.sceneName == b.sceneName; }
        public static bool operator !=(Scene a, Scene b) { return a.sceneName != b.sceneName; }
        public bool Equals(Scene other) { return sceneName == other.sceneName; }
        public override bool Equals(object obj) { return obj is Scene s && Equals(s); }
        public override int GetHashCode() { return sceneName == null ? 0 : sceneName.GetHashCode(); }
    }

    public static class SceneManager
    {
        private static readonly List<string> registeredOrder = new List<string>();
        private static readonly Dictionary<string, Action> registered = new Dictionary<string, Action>();
        private static readonly List<string> loaded = new List<string>();
        private static string activeScene = "";
        private static string buildingScene;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;
        public static event UnityAction<Scene, Scene> activeSceneChanged;

        // The scene new objects belong to: the one being built, else the active one.
        internal static string ActiveSceneName
        {
            get { return buildingScene ?? activeScene; }
        }

        /// <summary>Stand-in only: registers the action that builds the named scene's objects.</summary>
        public static void RegisterScene(string name, Action build)
        {
            if (!registered.ContainsKey(name))
            {
                registeredOrder.Add(name);
            }
            registered[name] = build;
        }

        internal static int BuildIndexOf(string name)
        {
            return name == null ? -1 : registeredOrder.IndexOf(name);
        }

        internal static bool IsLoaded(string name)
        {
            return loaded.Contains(name);
        }

        // Clears what is loaded; registered scenes stay.
        internal static void ResetState()
        {
            loaded.Clear();
            activeScene = "";
            buildingScene = null;
            // A fresh engine: the listeners of the objects it destroyed go too.
            sceneLoaded = null;
        }

        public static int sceneCount
        {
            get { return loaded.Count; }
        }

        public static int sceneCountInBuildSettings
        {
            get { return registeredOrder.Count; }
        }

        public static Scene GetActiveScene()
        {
            return new Scene(activeScene);
        }

        public static bool SetActiveScene(Scene scene)
        {
            if (!loaded.Contains(scene.name))
            {
                return false;
            }
            Scene old = GetActiveScene();
            activeScene = scene.name;
            UnityAction<Scene, Scene> changed = activeSceneChanged;
            if (changed != null)
            {
                changed(old, scene);
            }
            return true;
        }

        public static Scene GetSceneByName(string name)
        {
            return loaded.Contains(name) ? new Scene(name) : new Scene(null);
        }

        public static Scene GetSceneAt(int index)
        {
            return new Scene(loaded[index]);
        }

        public static void LoadScene(int sceneBuildIndex)
        {
            LoadScene(registeredOrder[sceneBuildIndex], LoadSceneMode.Single);
        }

        public static void LoadScene(string sceneName)
        {
            LoadScene(sceneName, LoadSceneMode.Single);
        }

        // Loads at once: Single destroys every root object not kept by DontDestroyOnLoad, then builds.
        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            Action build;
            if (!registered.TryGetValue(sceneName, out build))
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been registered.");
                return;
            }
            if (mode == LoadSceneMode.Single)
            {
                foreach (GameObject go in EngineLoop.RootObjects())
                {
                    if (!go.dontDestroyOnLoad)
                    {
                        EngineLoop.DestroyNow(go);
                    }
                }
                List<string> unloaded = new List<string>(loaded);
                loaded.Clear();
                foreach (string old in unloaded)
                {
                    UnityAction<Scene> onUnloaded = sceneUnloaded;
                    if (onUnloaded != null)
                    {
                        onUnloaded(new Scene(old));
                    }
                }
                Scene previous = GetActiveScene();
                activeScene = sceneName;
                EngineLoop.levelLoadTime = Time.timeValue;
                UnityAction<Scene, Scene> changed = activeSceneChanged;
                if (changed != null)
                {
                    changed(previous, new Scene(sceneName));
                }
            }
            if (!loaded.Contains(sceneName))
            {
                loaded.Add(sceneName);
            }
            string outer = buildingScene;
            buildingScene = sceneName;
            try
            {
                build();
            }
            catch (Exception e)
            {
                EngineLoop.ReportException(e, null);
            }
            finally
            {
                buildingScene = outer;
            }
            UnityAction<Scene, LoadSceneMode> onLoaded = sceneLoaded;
            if (onLoaded != null)
            {
                onLoaded(new Scene(sceneName), mode);
            }
        }

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            return LoadSceneAsync(sceneName, LoadSceneMode.Single);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            // The scene is fully loaded before this returns and the operation is already done,
            // where Unity loads over later frames.
            LoadScene(sceneName, mode);
            return AsyncOperation.Done();
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            foreach (GameObject go in EngineLoop.RootObjects())
            {
                if (!go.dontDestroyOnLoad && go.sceneName == sceneName)
                {
                    EngineLoop.DestroyNow(go);
                }
            }
            loaded.Remove(sceneName);
            UnityAction<Scene> onUnloaded = sceneUnloaded;
            if (onUnloaded != null)
            {
                onUnloaded(new Scene(sceneName));
            }
            return AsyncOperation.Done();
        }
    }
}
