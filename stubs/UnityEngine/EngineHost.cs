// Runner of the UnityEngine stand-in (no counterpart in Unity): through it a host or a test resets the scene and runs the player loop frame by frame with a fixed frame duration, so that a run is the same every time.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class EngineHost
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<MonoBehaviour> pendingStarts = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<(MonoBehaviour target, string method, double due)> invokes = new List<(MonoBehaviour, string, double)>();
        internal static readonly List<(Object target, double due)> pendingDestroys = new List<(Object, double)>();
        private static readonly List<(string level, bool additive, AsyncOperation op)> pendingLoads = new List<(string, bool, AsyncOperation)>();
        private static readonly Dictionary<string, Action> levels = new Dictionary<string, Action>();

        // The real time one frame takes (Time.unscaledDeltaTime); Time.deltaTime is this times Time.timeScale.
        public static float FrameDuration { get; set; } = 1f / 60f;

        // While true, new GameObjects are assets (prefabs): outside the scene, no engine messages; Instantiate makes scene copies.
        public static bool CreatingAssets { get; set; }

        // The builder runs when Application.LoadLevelAsync or LoadLevelAdditiveAsync loads the level of that name.
        public static void RegisterLevel(string name, Action builder)
        {
            levels[name] = builder;
        }

        // A fresh engine: no objects (the old ones read as destroyed, without messages), no registered resources or
        // levels, clock at zero, default gravity and no contacts remembered, PlayerPrefs re-read from the file.
        // FrameDuration and persistentDataPath are kept.
        public static void Reset()
        {
            foreach (GameObject go in objects)
                go.MarkDestroyed();
            foreach (Coroutine c in coroutines)
                c.done = true;
            objects.Clear();
            behaviours.Clear();
            pendingStarts.Clear();
            coroutines.Clear();
            invokes.Clear();
            pendingDestroys.Clear();
            pendingLoads.Clear();
            levels.Clear();
            Resources.Clear();
            Time.Reset();
            Physics.Reset();
            PlayerPrefs.ClearCache();
            Application.Reset();
            Input.Reset();
            CreatingAssets = false;
        }

        public static void Run(int frames)
        {
            for (int i = 0; i < frames; i++)
                Frame();
        }

        // One frame of Unity's player loop.
        public static void Frame()
        {
            Time.BeginFrame(FrameDuration);
            RunStarts();
            while (Time.fixedNow + Time.fixedDeltaTime <= Time.now + 1e-9)
            {
                Time.fixedNow += Time.fixedDeltaTime;
                Time.inFixedStep = true;
                try
                {
                    Each("FixedUpdate");
                    Physics.Simulate(Time.fixedDeltaTime);
                }
                finally
                {
                    Time.inFixedStep = false;
                }
            }
            RunStarts();
            Each("Update");
            foreach (var invoke in invokes.FindAll(i => i.due <= Time.now))
            {
                invokes.Remove(invoke);
                if (invoke.target && !invoke.target.Call(invoke.method))
                    Debug.LogError("Trying to Invoke method: " + invoke.target.GetType().Name + "." + invoke.method + " couldn't be called.");
            }
            Resume(false);
            Each("LateUpdate");
            Resume(true);
            // Objects handed to Destroy are removed only here, after LateUpdate and after the
            // end-of-frame coroutines have resumed. Unity instead finishes such destruction before
            // rendering, so it is done before WaitForEndOfFrame resumes.
            List<(Object target, double due)> due;
            while ((due = pendingDestroys.FindAll(d => d.due <= Time.now)).Count > 0)
            {
                pendingDestroys.RemoveAll(d => d.due <= Time.now);
                foreach (var d in due)
                {
                    if (d.target)
                        d.target.DestroyNow();
                }
            }
            foreach (var load in pendingLoads.ToArray())
            {
                pendingLoads.Remove(load);
                Load(load.level, load.additive);
                load.op.progress = 1f;
                load.op.isDone = true;
            }
            objects.RemoveAll(go => go.destroyed);
            behaviours.RemoveAll(mb => mb.destroyed);
            coroutines.RemoveAll(c => c.done);
            invokes.RemoveAll(i => !i.target);
            Input.EndFrame();
        }

        public static void ApplicationPause(bool paused)
        {
            Broadcast("OnApplicationPause", paused);
        }

        // Set once the player has quit (Application.Quit): the host stops running frames.
        public static bool HasQuit { get; private set; }

        public static void Quit()
        {
            HasQuit = true;
            Broadcast("OnApplicationQuit", null);
        }

        internal static AsyncOperation LoadLevel(string level, bool additive)
        {
            var op = new AsyncOperation();
            pendingLoads.Add((level, additive, op));
            return op;
        }

        // A level that is not additive replaces every root object not kept with DontDestroyOnLoad.
        private static void Load(string level, bool additive)
        {
            if (!additive)
            {
                foreach (GameObject go in objects.ToArray())
                {
                    if (!go.destroyed && !go.isAsset && !go.keepOnLoad && go.transform.parentTransform == null)
                        go.DestroyNow();
                }
                Application.loadedLevelName = level;
            }
            Action builder;
            if (levels.TryGetValue(level, out builder))
                builder();
        }

        internal static Object[] Find(Type type, bool includeAssetsAndInactive)
        {
            var found = new List<Object>();
            foreach (GameObject go in objects)
            {
                if (go.destroyed || (!includeAssetsAndInactive && (go.isAsset || !go.activeInHierarchy)))
                    continue;
                if (type.IsInstanceOfType(go))
                    found.Add(go);
                foreach (Component c in go.components)
                {
                    if (type.IsInstanceOfType(c))
                        found.Add(c);
                }
            }
            if (includeAssetsAndInactive)
            {
                foreach (Object o in Resources.All)
                {
                    if (o && type.IsInstanceOfType(o) && !found.Contains(o))
                        found.Add(o);
                }
            }
            var result = (Object[])Array.CreateInstance(type, found.Count);
            Array.Copy(found.ToArray(), result, found.Count);
            return result;
        }

        private static bool InScene(MonoBehaviour mb)
        {
            return !mb.destroyed && !mb.go.isAsset && mb.go.activeInHierarchy;
        }

        private static void RunStarts()
        {
            while (pendingStarts.Count > 0)
            {
                MonoBehaviour[] batch = pendingStarts.ToArray();
                pendingStarts.Clear();
                foreach (MonoBehaviour mb in batch)
                {
                    mb.startQueued = false;
                    if (!mb.started && mb.isEnabled && InScene(mb))
                    {
                        mb.started = true;
                        mb.Call("Start");
                    }
                }
            }
        }

        private static void Each(string message)
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (mb.started && mb.isEnabled && InScene(mb))
                    mb.Call(message);
            }
        }

        private static void Broadcast(string message, object value)
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (mb.awoken && InScene(mb))
                    mb.Call(message, value);
            }
        }

        private static void Resume(bool endOfFrame)
        {
            foreach (Coroutine c in coroutines.FindAll(c => c.Ready(endOfFrame)))
            {
                if (!c.done)
                    c.Step();
            }
        }
    }
}
