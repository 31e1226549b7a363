// Stands in for Unity's player loop: the host's members (frames, keys, scenes), Time, Input, coroutines and SceneManager.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    // The host's: drives the engine (the player loop, input, scenes) in place of Unity.
    public static partial class Host
    {
        internal static event Action LateTick;
        internal static event Action ResetAll;
        static string persistentDataPath = Path.Combine(Path.GetTempPath(), "UnityStandIn");

        // The host's: the folder behind Application.persistentDataPath.
        public static string PersistentDataPath { get => persistentDataPath; set { persistentDataPath = value; PlayerPrefs.cache = null; } }

        // The host's: set by Application.Quit.
        public static bool QuitRequested { get; internal set; }

        // The host's: root objects alive now (scene and DontDestroyOnLoad), in creation order.
        public static IEnumerable<GameObject> Roots() => Engine.objects.Where(g => !g.destroyed && g.transform.parent is null).ToList();

        // The host's: build order is registration order.
        public static void RegisterScene(string name, Action build) => Engine.scenes.Add((name, build));

        // The host's: destroys everything and starts afresh.
        public static void Reset()
        {
            Engine.quiet = true;
            foreach (var go in Roots()) Engine.DestroyNow(go);
            Engine.quiet = false;
            Engine.objects.Clear();
            Engine.behaviours.Clear();
            Engine.coroutines.Clear();
            Engine.pendingDestroy.Clear();
            Engine.scenes.Clear();
            Engine.pendingScene = -1;
            Engine.inFrame = false;
            SceneManager.active = new Scene(null, -1);
            SceneManager.ClearListeners();
            Input.Clear();
            PlayerPrefs.cache = null;
            Engine.time = Engine.unscaledTime = 0;
            Engine.deltaTime = Engine.unscaledDeltaTime = 0;
            Engine.frameCount = 0;
            Time.timeScale = 1;
            QuitRequested = false;
            Screen.ResetMonitor();
            Physics.autoSimulation = true;
            ResetAll?.Invoke();
        }

        // The host's: one frame of 1/60 s.
        public static void Frame()
        {
            Engine.inFrame = true;
            Engine.frameIndex++;
            Engine.unscaledDeltaTime = 1f / 60f;
            Engine.deltaTime = Engine.unscaledDeltaTime * Time.timeScale;
            Engine.time += Engine.deltaTime;
            Engine.unscaledTime += Engine.unscaledDeltaTime;
            Input.BeginFrame();
            foreach (var mb in Engine.behaviours.ToArray())
                if (!mb.started && mb.live && !mb.destroyed) { mb.started = true; mb.EngineStart(); }
            foreach (var mb in Engine.behaviours.ToArray())
                if (mb.started && mb.live && !mb.destroyed) mb.EngineUpdate();
            foreach (var c in Engine.coroutines.ToArray())
                if (!c.done && c.frame != Engine.frameIndex && Engine.Ready(c)) Engine.Step(c);
            Engine.coroutines.RemoveAll(c => c.done);
            if (LateTick != null)
                foreach (Action a in LateTick.GetInvocationList()) Engine.Safe(a);
            Engine.FlushDestroys();
            Engine.inFrame = false;
            if (Engine.pendingScene >= 0) { int s = Engine.pendingScene; Engine.pendingScene = -1; Engine.LoadNow(s); }
            Engine.frameCount++;
            Input.EndFrame();
        }

        // The host's: round(seconds * 60) frames.
        public static void Wait(float seconds)
        {
            for (int i = Mathf.RoundToInt(seconds * 60); i > 0; i--) Frame();
        }

        // The host's: press / release a key or a mouse button; seen by Input from the next frame.
        public static void KeyDown(KeyCode key) { if (Input.held.Add(key)) Input.pendingDown.Add(key); }
        public static void KeyUp(KeyCode key) { if (Input.held.Remove(key)) Input.pendingUp.Add(key); }
        public static void MouseDown(int button) => Input.mouseHeld.Add(button);
        public static void MouseUp(int button) => Input.mouseHeld.Remove(button);
    }

    static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Object> pendingDestroy = new List<Object>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<(string name, Action build)> scenes = new List<(string, Action)>();
        internal static double time, unscaledTime;
        internal static float deltaTime, unscaledDeltaTime;
        internal static int frameCount, frameIndex, pendingScene = -1;
        internal static bool inFrame, quiet;

        internal static void LogException(Exception e)
        {
            if (!quiet) Debug.LogError(e.ToString());
        }

        internal static void Safe(Action a)
        {
            try { a(); } catch (Exception e) { LogException(e); }
        }

        internal static void Activate(GameObject go)
        {
            foreach (var c in go.components.ToArray())
            {
                if (!go.activeInHierarchy) return;
                Wake(c);
            }
            foreach (var child in go.transform.children.ToArray())
                if (child.gameObject.activeSelf && go.activeInHierarchy) Activate(child.gameObject);
        }

        internal static void Wake(Component c)
        {
            if (c.destroyed) return;
            if (!c.awoken) { c.awoken = true; Safe(c.EngineAwake); }
            if (!c.live && !c.destroyed && c.EngineEnabledFlag && c.gameObject.activeInHierarchy) { c.live = true; Safe(c.EngineEnable); }
        }

        internal static void Deactivate(GameObject go)
        {
            foreach (var c in go.components.ToArray()) Sleep(c, true);
            foreach (var child in go.transform.children.ToArray())
                if (child.gameObject.activeSelf) Deactivate(child.gameObject);
        }

        internal static void Sleep(Component c, bool stopRoutines)
        {
            if (stopRoutines) StopAll(c);
            if (c.live) { c.live = false; Safe(c.EngineDisable); }
        }

        static void StopAll(Component owner)
        {
            foreach (var co in coroutines)
                if (co.owner == (object)owner) co.done = true;
        }

        internal static void FlushDestroys()
        {
            while (pendingDestroy.Count > 0)
            {
                var batch = pendingDestroy.ToArray();
                pendingDestroy.Clear();
                foreach (var o in batch) DestroyNow(o);
            }
        }

        internal static void DestroyNow(Object o)
        {
            if (o.destroyed) return;
            if (o is GameObject go)
            {
                if (go.activeInHierarchy) Deactivate(go);
                Kill(go);
                go.transform.Attach(null);
            }
            else if (o is Transform) Debug.LogError("Destroying the transform component is not allowed.");
            else if (o is Component c)
            {
                Sleep(c, true);
                if (c.awoken) Safe(c.EngineDestroy);
                c.destroyed = true;
                c.gameObject.components.Remove(c);
                if (c is MonoBehaviour mb) behaviours.Remove(mb);
            }
            else o.destroyed = true;
        }

        static void Kill(GameObject go)
        {
            foreach (var c in go.components.ToArray())
            {
                StopAll(c);
                if (c.awoken && !c.destroyed) Safe(c.EngineDestroy);
                c.destroyed = true;
                if (c is MonoBehaviour mb) behaviours.Remove(mb);
            }
            go.destroyed = true;
            objects.Remove(go);
            foreach (var child in go.transform.children.ToArray()) Kill(child.gameObject);
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (!owner || !owner.gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{owner.name}' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = owner };
            c.stack.Push(routine);
            coroutines.Add(c);
            Step(c);
            return c;
        }

        internal static bool Ready(Coroutine c)
        {
            switch (c.wait)
            {
                case WaitForSeconds _: return time + 1e-5 >= c.resumeAt;
                case Coroutine other: return other.done;
                case CustomYieldInstruction y:
                    try { return !y.keepWaiting; } catch (Exception e) { LogException(e); c.done = true; return false; }
                // Any other yielded object, null included, resumes on the next frame here. Unity
                // instead waits for an AsyncOperation to finish, and resumes WaitForEndOfFrame at
                // the end of the same frame.
                default: return true;
            }
        }

        internal static void Step(Coroutine c)
        {
            c.frame = frameIndex;
            while (c.stack.Count > 0)
            {
                var top = c.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { LogException(e); c.done = true; return; }
                if (c.done) return;
                if (!more) { c.stack.Pop(); continue; }
                var y = top.Current;
                if (y is IEnumerator sub) { c.stack.Push(sub); continue; }
                c.wait = y;
                if (y is WaitForSeconds w) c.resumeAt = time + w.seconds;
                return;
            }
            c.done = true;
            foreach (var w in coroutines.ToArray())
                if (!w.done && w.wait == (object)c) Step(w);
        }

        /// <summary>
        /// Outside a host frame, the scene is replaced at once; inside one, it is replaced at the
        /// frame's end. Unity's SceneManager.LoadScene never loads immediately but completes in the
        /// next frame.
        /// </summary>
        internal static void Load(int index)
        {
            if (inFrame) pendingScene = index;
            else LoadNow(index);
        }

        internal static void LoadNow(int index)
        {
            foreach (var go in Host.Roots())
                if (!go.keepOnLoad) DestroyNow(go);
            SceneManager.active = new Scene(scenes[index].name, index);
            scenes[index].build();
            SceneManager.RaiseLoaded();
        }
    }

    public static class Time
    {
        public static float time => (float)Engine.time;
        public static float deltaTime => Engine.deltaTime;
        public static float unscaledTime => (float)Engine.unscaledTime;
        public static float unscaledDeltaTime => Engine.unscaledDeltaTime;
        public static float timeScale { get; set; } = 1;
        public static int frameCount => Engine.frameCount;
        /// <summary>
        /// This advances only by 1/60 s per host frame and is zeroed by Host.Reset, unlike Unity,
        /// where it is the real time elapsed since startup.
        /// </summary>
        public static float realtimeSinceStartup => (float)Engine.unscaledTime;
    }

    public enum KeyCode { Space, Escape, UpArrow, DownArrow, LeftArrow, RightArrow, A, D, E, Q, S, W, LeftShift, RightShift }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>(),
            pendingDown = new HashSet<KeyCode>(), pendingUp = new HashSet<KeyCode>();
        internal static readonly HashSet<int> mouseHeld = new HashSet<int>();

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => up.Contains(key);
        public static bool GetMouseButton(int button) => mouseHeld.Contains(button);

        internal static void BeginFrame()
        {
            down.UnionWith(pendingDown); up.UnionWith(pendingUp);
            pendingDown.Clear(); pendingUp.Clear();
        }

        internal static void EndFrame() { down.Clear(); up.Clear(); }

        internal static void Clear()
        {
            held.Clear(); down.Clear(); up.Clear(); pendingDown.Clear(); pendingUp.Clear(); mouseHeld.Clear();
        }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object wait;
        internal double resumeAt;
        internal bool done;
        internal int frame;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    /// <summary>
    /// Here this is a plain abstract class that the coroutine loop polls through keepWaiting.
    /// Unity's CustomYieldInstruction also implements IEnumerator, with MoveNext returning
    /// keepWaiting.
    /// </summary>
    public abstract class CustomYieldInstruction
    {
        public abstract bool keepWaiting { get; }
    }
}

namespace UnityEngine.SceneManagement
{
    /// <summary>
    /// Only name and buildIndex exist here, while Unity's Scene also offers members such as path,
    /// isLoaded and rootCount.
    /// </summary>
    public struct Scene
    {
        internal Scene(string name, int buildIndex) { this.name = name; this.buildIndex = buildIndex; }
        public string name { get; }
        public int buildIndex { get; }
    }

    public enum LoadSceneMode { Single, Additive }

    public static class SceneManager
    {
        internal static Scene active = new Scene(null, -1);
        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        internal static void ClearListeners() => sceneLoaded = null;
        internal static void RaiseLoaded()
        {
            if (sceneLoaded != null)
                foreach (Action<Scene, LoadSceneMode> h in sceneLoaded.GetInvocationList()) Engine.Safe(() => h(active, LoadSceneMode.Single));
        }

        public static Scene GetActiveScene() => active;

        public static void LoadScene(int sceneBuildIndex)
        {
            if (sceneBuildIndex < 0 || sceneBuildIndex >= Engine.scenes.Count)
                Debug.LogError($"Cannot load scene: Invalid scene index {sceneBuildIndex}.");
            else Engine.Load(sceneBuildIndex);
        }

        public static void LoadScene(string sceneName)
        {
            int i = Engine.scenes.FindIndex(s => s.name == sceneName);
            if (i < 0) Debug.LogError($"Scene '{sceneName}' couldn't be loaded because it has not been added to the build settings.");
            else Engine.Load(i);
        }
    }
}
