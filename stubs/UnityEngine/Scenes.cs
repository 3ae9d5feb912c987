// Stand-in for Unity's scene management. A scene load builds the scene's stand-in from
// Scenes/<name>.json beside the build (a scene with no stand-in loads empty). A single-mode load
// unloads the loaded level scenes but keeps the scenes made at run time with CreateScene.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    internal sealed class SceneData
    {
        static int nextHandle;
        public readonly int handle = ++nextHandle;
        public string name;
        public int buildIndex = -1;
        public bool runtime, loaded = true;
        public readonly List<GameObject> roots = new List<GameObject>();
    }

    internal static class SceneRegistry
    {
        internal static readonly List<SceneData> scenes = new List<SceneData>();
        internal static SceneData active;
        static SceneData dontDestroy;
        static readonly List<(string name, LoadSceneMode mode, AsyncOperation op)> pending = new List<(string, LoadSceneMode, AsyncOperation)>();

        public static string ScenesFolder => Path.Combine(AppContext.BaseDirectory, "Scenes");
        public static string[] BuildList =>
            Directory.Exists(ScenesFolder)
                ? Directory.GetFiles(ScenesFolder, "*.json").Select(Path.GetFileNameWithoutExtension).OrderBy(n => n, StringComparer.Ordinal).ToArray()
                : new string[0];

        internal static void Reset()
        {
            scenes.Clear(); pending.Clear();
            dontDestroy = new SceneData { name = "DontDestroyOnLoad", runtime = true };
            active = new SceneData { name = "boot", buildIndex = 0 };
            scenes.Add(active);
        }

        static SceneRegistry() { Reset(); }

        internal static SceneData Find(int handle) => scenes.FirstOrDefault(s => s.handle == handle) ?? (dontDestroy.handle == handle ? dontDestroy : null);

        internal static void AddNewRoot(GameObject go) { AddRoot(go, active); Engine.Register(go); }
        internal static void AddRoot(GameObject go, SceneData s)
        {
            if (go.isAsset) return;
            go.sceneData = s;
            if (s != null && !s.roots.Contains(go)) s.roots.Add(go);
        }
        internal static void RemoveRoot(GameObject go) { go.sceneData?.roots.Remove(go); }
        internal static void MoveToDontDestroy(GameObject go) { RemoveRoot(go); AddRoot(go, dontDestroy); }

        internal static AsyncOperation Load(string name, LoadSceneMode mode)
        {
            var op = new AsyncOperation();
            pending.Add((name, mode, op));
            return op;
        }

        /// <summary>Runs the loads asked for since the last frame.</summary>
        internal static void ProcessPendingLoads()
        {
            while (pending.Count > 0)
            {
                var (name, mode, op) = pending[0];
                pending.RemoveAt(0);
                if (mode == LoadSceneMode.Single)
                    foreach (SceneData s in scenes.Where(s => !s.runtime).ToArray()) Unload(s);
                var scene = new SceneData { name = name, buildIndex = Array.IndexOf(BuildList, name) };
                scenes.Add(scene);
                if (mode == LoadSceneMode.Single || active == null || !active.loaded) active = scene;
                List<GameObject> roots = PrefabLoader.LoadScene(Path.Combine(ScenesFolder, name + ".json"));
                foreach (GameObject root in roots) { root.isAsset = false; AddRoot(root, scene); MarkLive(root); }
                foreach (GameObject root in roots) Engine.RefreshActive(root);
                op.finished = true;
                Debug.Log("Scene loaded: " + name + (mode == LoadSceneMode.Additive ? " (additive)" : ""));
                if (mode == LoadSceneMode.Single)
                {
                    Time.levelLoadTime = Time.time;
                    Engine.Broadcast("OnLevelWasLoaded", scene.buildIndex);
                }
            }
        }

        static void MarkLive(GameObject go)
        {
            go.isAsset = false;
            Engine.Register(go);
            foreach (Transform c in go.transformRef.children) MarkLive(c.go);
        }

        internal static void Unload(SceneData s)
        {
            foreach (GameObject root in s.roots.ToArray()) Engine.DestroyNow(root);
            s.loaded = false;
            scenes.Remove(s);
            if (active == s) active = scenes.FirstOrDefault(x => !x.runtime) ?? scenes.FirstOrDefault();
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        readonly int handleValue;
        internal Scene(SceneData data) { handleValue = data?.handle ?? 0; }
        SceneData Data => handleValue == 0 ? null : SceneRegistry.Find(handleValue);
        public int handle => handleValue;
        public string name => Data?.name;
        public int buildIndex => Data?.buildIndex ?? -1;
        public bool isLoaded => Data != null && Data.loaded;
        public string path => Data == null ? null : "Assets/Scenes/" + Data.name + ".unity";
        public bool IsValid() => Data != null;
        public GameObject[] GetRootGameObjects() => Data?.roots.Where(g => g).ToArray() ?? new GameObject[0];
        public static bool operator ==(Scene a, Scene b) => a.handleValue == b.handleValue;
        public static bool operator !=(Scene a, Scene b) => a.handleValue != b.handleValue;
        public override bool Equals(object o) => o is Scene s && s == this;
        public override int GetHashCode() => handleValue;
    }

    public static class SceneManager
    {
        public static int sceneCount => SceneRegistry.scenes.Count;
        public static int sceneCountInBuildSettings => SceneRegistry.BuildList.Length;
        public static Scene GetSceneAt(int index) => new Scene(SceneRegistry.scenes[index]);
        public static Scene GetActiveScene() => new Scene(SceneRegistry.active);
        public static bool SetActiveScene(Scene scene)
        {
            SceneData d = SceneRegistry.Find(scene.handle);
            if (d == null || !d.loaded) return false;
            SceneRegistry.active = d;
            return true;
        }
        public static Scene GetSceneByName(string name) => new Scene(SceneRegistry.scenes.FirstOrDefault(s => s.name == name));
        public static Scene CreateScene(string name)
        {
            var s = new SceneData { name = name, runtime = true };
            SceneRegistry.scenes.Add(s);
            return new Scene(s);
        }
        public static void LoadScene(string name) => LoadScene(name, LoadSceneMode.Single);
        public static void LoadScene(string name, LoadSceneMode mode) => SceneRegistry.Load(name, mode);
        public static void LoadScene(int buildIndex) => LoadScene(SceneRegistry.BuildList[buildIndex]);
        public static AsyncOperation LoadSceneAsync(string name) => SceneRegistry.Load(name, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(string name, LoadSceneMode mode) => SceneRegistry.Load(name, mode);
        public static bool UnloadScene(Scene scene)
        {
            SceneData d = SceneRegistry.Find(scene.handle);
            if (d == null) return false;
            SceneRegistry.Unload(d);
            return true;
        }
        public static bool UnloadScene(string name) => UnloadScene(GetSceneByName(name));
        public static AsyncOperation UnloadSceneAsync(Scene scene) { UnloadScene(scene); return new AsyncOperation { finished = true }; }
        public static AsyncOperation UnloadSceneAsync(string name) => UnloadSceneAsync(GetSceneByName(name));
        public static void MoveGameObjectToScene(GameObject go, Scene scene)
        {
            SceneData d = SceneRegistry.Find(scene.handle);
            if (d == null || go.transform.parent != null) return;
            SceneRegistry.RemoveRoot(go);
            SceneRegistry.AddRoot(go, d);
        }
    }

    public static class SceneUtility
    {
        public static string GetScenePathByBuildIndex(int index)
        {
            string[] list = SceneRegistry.BuildList;
            return index >= 0 && index < list.Length ? "Assets/Scenes/" + list[index] + ".unity" : "";
        }
    }
}
