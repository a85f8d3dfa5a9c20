// Stand-in for the Unity engine, which no registry serves: the frame loop, scenes and prefabs that
// the host drives, and the engine services the scripts call. Nothing is drawn; sound prints the
// clip's name.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>The host's side: what a Unity player does around the scripts.</summary>
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static int activeScene;
        internal static int? pendingScene;
        private static readonly Dictionary<int, Action> _scenes = new Dictionary<int, Action>();
        private static readonly List<Routine> _routines = new List<Routine>();
        private static readonly List<(Object obj, double at)> _doomed = new List<(Object, double)>();
        // Frames since the level loaded; game time is counted in them so waits end on exact frames.
        private static int _frame;

        internal static double time => _frame / 60.0;

        /// <summary>Registers what builds the scene with that build index.</summary>
        public static void AddScene(int buildIndex, Action build) => _scenes[buildIndex] = build;

        /// <summary>An object kept out of the running scene, for Instantiate to copy.</summary>
        public static GameObject Prefab(string name) => new GameObject(name) { prefab = true };

        /// <summary>
        /// One frame of 1/60 s: a requested scene load, Start on every new script (those made while
        /// starting others too), a physics step, Update, coroutines, then what Destroy asked for.
        /// </summary>
        public static void RunFrame()
        {
            if (pendingScene is int index)
            {
                Load(index);
            }
            _frame++;
            List<MonoBehaviour> fresh;
            while ((fresh = Scripts().Where(s => !s.started).ToList()).Count > 0)
            {
                foreach (MonoBehaviour s in fresh)
                {
                    s.started = true;
                    Send(s, "Start");
                }
            }
            Physics.Simulate();
            foreach (MonoBehaviour s in Scripts().Where(s => s.started).ToList())
            {
                Send(s, "Update");
            }
            foreach (Routine r in _routines.ToList())
            {
                if (!r.owner)
                {
                    _routines.Remove(r);
                } else if (r.frame < _frame && time >= r.resume - 1e-9)
                {
                    Advance(r);
                }
            }
            List<(Object obj, double at)> due = _doomed.FindAll(d => d.at <= time + 1e-9);
            _doomed.RemoveAll(due.Contains);
            due.ForEach(d => d.obj.Remove());
            Input.pressed.Clear();
        }

        internal static List<GameObject> Scene() => objects.Where(o => o.inScene && o.activeInHierarchy).ToList();

        internal static void Doom(Object obj, float delay) => _doomed.Add((obj, time + delay));

        internal static void StartCoroutine(MonoBehaviour owner, IEnumerator body)
        {
            var r = new Routine { owner = owner, body = body };
            _routines.Add(r);
            Advance(r);
        }

        /// <summary>Calls a Unity message by name, private as it is; like Unity, a fault is logged and play goes on.</summary>
        internal static void Send(Component target, string message, params object[] args)
        {
            MethodInfo m = target.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            Guard(() => m?.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null));
        }

        internal static void SendAll(GameObject target, string message, object arg) => target.components.OfType<MonoBehaviour>().ToList().ForEach(s => Send(s, message, arg));

        private static IEnumerable<MonoBehaviour> Scripts() => Scene().SelectMany(o => o.components).OfType<MonoBehaviour>();

        private static void Advance(Routine r)
        {
            r.frame = _frame;
            bool more = false;
            Guard(() => more = r.body.MoveNext());
            if (!more)
            {
                _routines.Remove(r);
                return;
            }
            // Anything but WaitForSeconds waits for the next frame.
            r.resume = time + ((r.body.Current as WaitForSeconds)?.seconds ?? 0);
        }

        private static void Guard(Action action)
        {
            try
            {
                action();
            } catch (Exception e)
            {
                Debug.LogError(e.GetType().Name + ": " + e.Message);
            }
        }

        private static void Load(int index)
        {
            pendingScene = null;
            objects.ToList().ForEach(o => o.Remove());
            _routines.Clear();
            _doomed.Clear();
            _frame = 0;
            activeScene = index;
            _scenes[index]();
        }

        private class Routine
        {
            public MonoBehaviour owner;
            public IEnumerator body;
            public double resume;
            public int frame;
        }
    }

    public static class Time
    {
        public static float deltaTime => 1 / 60f;
        public static float timeSinceLevelLoad => (float)Engine.time;
    }

    public enum KeyCode
    {
        Space, Escape
    }

    public static class Input
    {
        internal static readonly HashSet<string> pressed = new HashSet<string>();
        private static readonly Dictionary<string, float> _axes = new Dictionary<string, float>();

        /// <summary>Host side: a button or key is down for the next frame only.</summary>
        public static void Press(string name) => pressed.Add(name);

        /// <summary>Host side: an axis holds its value until it is set again.</summary>
        public static void SetAxis(string name, float value) => _axes[name] = value;

        public static bool GetKeyDown(KeyCode key) => pressed.Contains(key.ToString());
        public static bool GetButtonDown(string buttonName) => pressed.Contains(buttonName);
        public static float GetAxisRaw(string axisName) => _axes.TryGetValue(axisName, out float v) ? v : 0;
    }

    public enum CursorLockMode
    {
        None, Locked
    }

    public static class Cursor
    {
        public static CursorLockMode lockState;
        public static bool visible = true;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogError(object message) => Console.WriteLine("error: " + message);

        // Nothing is drawn in the stand-in.
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration = 0)
        {
        }
    }

    /// <summary>Plays no animation: it keeps what it is given, so tests can read it back.</summary>
    public class Animator : Component
    {
        public float speed = 1;
        public List<string> triggers = new List<string>();
        private Dictionary<string, bool> _bools = new Dictionary<string, bool>();

        public void SetTrigger(string name) => triggers.Add(name);
        public void SetBool(string name, bool value) => _bools[name] = value;
        public bool GetBool(string name) => _bools.TryGetValue(name, out bool v) && v;

        internal override void Cloned()
        {
            triggers = new List<string>(triggers);
            _bools = new Dictionary<string, bool>(_bools);
        }
    }

    public class AudioClip : Object
    {
    }

    public class AudioSource : Component
    {
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume = 1) => Console.WriteLine("sound: " + clip.name);
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public int buildIndex { get; internal set; }
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene() => new Scene { buildIndex = Engine.activeScene };

        // As in Unity, the scene is replaced at the start of the next frame.
        public static void LoadScene(int sceneBuildIndex) => Engine.pendingScene = sceneBuildIndex;
    }
}

namespace UnityEngine.UI
{
    public class Text : Component
    {
        public string text;
    }
}
