// Stand-in for UnityEngine.SceneManagement: one scene holds the live objects. Loading a scene
// by name empties it (objects marked DontDestroyOnLoad stay) and raises sceneLoaded; scene files
// are not rebuilt, so the new scene is empty, as the Player's start scene is.
using System;
using System.Linq;
using UnityEngine.StandIn;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        internal string m_Name; internal int m_Index;
        public string name => m_Name ?? "Main";
        public int buildIndex => m_Index;
        public bool isLoaded => true;
        public string path => "Assets/Scenes/" + name + ".unity";
        public int rootCount => Engine.Roots().Count();
        public bool IsValid() => true;
        public GameObject[] GetRootGameObjects() => Engine.Roots().ToArray();
        public static bool operator ==(Scene a, Scene b) => a.name == b.name;
        public static bool operator !=(Scene a, Scene b) => !(a == b);
        public override bool Equals(object o) => o is Scene s && s == this;
        public override int GetHashCode() => name.GetHashCode();
    }

    public static class SceneManager
    {
        static Scene s_Active = new Scene { m_Name = "Main", m_Index = 0 };
        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;
        public static event Action<Scene, Scene> activeSceneChanged;
        public static int sceneCount => 1;
        public static int sceneCountInBuildSettings => 1;
        public static Scene GetActiveScene() => s_Active;
        public static bool SetActiveScene(Scene scene) { s_Active = scene; return true; }
        /// <summary>
        /// Always returns a new scene carrying the given name, and IsValid is always true. Unity
        /// returns an invalid scene when no loaded scene has that name.
        /// </summary>
        public static Scene GetSceneByName(string name) => new Scene { m_Name = name };
        public static Scene GetSceneAt(int index) => s_Active;
        public static Scene GetSceneByBuildIndex(int index) => new Scene { m_Name = "Scene" + index, m_Index = index };

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(int sceneBuildIndex) => LoadScene("Scene" + sceneBuildIndex, LoadSceneMode.Single);
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) => LoadScene("Scene" + sceneBuildIndex, mode);
        /// <summary>
        /// The scene changes at once, within this call, where Unity loads it in the next frame. An
        /// Additive load also replaces the active scene and raises activeSceneChanged, while Unity
        /// adds the scene and keeps the active one.
        /// </summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            var old = s_Active;
            if (mode == LoadSceneMode.Single)
            {
                foreach (var root in Engine.Roots().ToArray())
                    if (!root.m_DontDestroy) Engine.DestroyNow(root);
                sceneUnloaded?.Invoke(old);
            }
            s_Active = new Scene { m_Name = sceneName };
            Debug.Log($"[scene] {sceneName} loaded");
            sceneLoaded?.Invoke(s_Active, mode);
            activeSceneChanged?.Invoke(old, s_Active);
        }
        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(int index) => LoadSceneAsync("Scene" + index, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            var op = new AsyncOperation();
            LoadScene(sceneName, mode);
            op.Complete();
            return op;
        }
        /// <summary>
        /// Nothing is unloaded here, and the returned operation is already complete.
        /// </summary>
        public static AsyncOperation UnloadSceneAsync(string sceneName) { var op = new AsyncOperation(); op.Complete(); return op; }
        public static AsyncOperation UnloadSceneAsync(Scene scene) => UnloadSceneAsync(scene.name);
        public static void MoveGameObjectToScene(GameObject go, Scene scene) { }
    }
}
