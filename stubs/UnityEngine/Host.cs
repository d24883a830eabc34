// Stand-in for the Unity engine, written for this project: the frame that the host runs,
// coroutines, input, time, the cursor, the log, quitting and scene loading.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// The host's side, not the engine's API: runs frames, holds input and sets serialized fields.
    /// </summary>
    public static class Host
    {
        private sealed class Routine
        {
            public MonoBehaviour owner;
            public IEnumerator body;
            public int frame;
            public float due;
        }

        private static readonly List<Routine> routines = new List<Routine>();
        private static int frame;

        /// <summary>
        /// Start for new behaviours, FixedUpdate, the physics step, WaitForFixedUpdate, Update,
        /// yield null and due WaitForSeconds, then a pending scene load.
        /// </summary>
        public static void Frame()
        {
            frame++;
            Time.time += Time.fixedDeltaTime;
            Input.NextFrame();
            GameObject.scene.RemoveAll(o => o.destroyed);
            Call("Start", true);
            Call("FixedUpdate", false);
            Physics.Step(Time.fixedDeltaTime);
            Resume(routine => routine.body.Current is WaitForFixedUpdate);
            Call("Update", false);
            Resume(routine => routine.frame < frame && (routine.body.Current == null || routine.body.Current is WaitForSeconds && Time.time >= routine.due));
            SceneManager.LoadPending();
        }

        /// <summary>
        /// Holds these keys and axis values from the next frame on; each call is a fresh press.
        /// </summary>
        public static void Hold(IEnumerable<KeyCode> keys, Dictionary<string, float> axes) => Input.Hold(keys, axes);

        /// <summary>
        /// Sets a field by name, as a scene file sets a serialized field.
        /// </summary>
        public static void Set(object target, string field, object value) =>
            (target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                ?? throw new MissingFieldException(target.GetType().Name, field)).SetValue(target, value);

        internal static void Send(MonoBehaviour behaviour, string message, params object[] args) =>
            behaviour.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(behaviour, args);

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator body)
        {
            Routine routine = new Routine { owner = owner, body = body };
            routines.Add(routine);
            Advance(routine);
            return new Coroutine();
        }

        private static void Call(string message, bool starting)
        {
            foreach (MonoBehaviour behaviour in GameObject.scene.SelectMany(o => o.components.OfType<MonoBehaviour>()).ToList())
            {
                if (!behaviour.destroyed && behaviour.gameObject.activeInHierarchy && behaviour.started != starting)
                {
                    behaviour.started = true;
                    Send(behaviour, message);
                }
            }
        }

        private static void Resume(Func<Routine, bool> due) => routines.Where(due).ToList().ForEach(Advance);

        private static void Advance(Routine routine)
        {
            if (routine.owner.destroyed || !routine.body.MoveNext())
            {
                routines.Remove(routine);
                return;
            }
            routine.frame = frame;
            routine.due = Time.time + (routine.body.Current as WaitForSeconds)?.seconds ?? 0;
        }
    }

    public sealed class Coroutine
    {
    }

    public sealed class WaitForFixedUpdate
    {
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public enum KeyCode
    {
        Tab, Space, R, Mouse0, Mouse1
    }

    /// <summary>
    /// Keys and axes as the host holds them; a key is down only on the first frame it is held.
    /// </summary>
    public static class Input
    {
        private static HashSet<KeyCode> held = new HashSet<KeyCode>(), last = new HashSet<KeyCode>(), down = new HashSet<KeyCode>();
        private static Dictionary<string, float> axes = new Dictionary<string, float>();

        internal static void Hold(IEnumerable<KeyCode> keys, Dictionary<string, float> values)
        {
            held = new HashSet<KeyCode>(keys);
            last.Clear();
            axes = values;
        }

        internal static void NextFrame()
        {
            down = new HashSet<KeyCode>(held.Except(last));
            last = new HashSet<KeyCode>(held);
        }

        public static bool GetKey(KeyCode key) => held.Contains(key);

        public static bool GetKeyDown(KeyCode key) => down.Contains(key);

        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);

        public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out float value) ? value : 0;
    }

    public static class Time
    {
        public static float time { get; internal set; }

        public static float deltaTime => fixedDeltaTime;

        public static float fixedDeltaTime => 0.02f;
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

        public static void DrawRay(Vector3 start, Vector3 dir, Color color)
        {
        }
    }

    public static class Application
    {
        public static event Action quitting;

        public static void Quit() => quitting?.Invoke();
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public enum LoadSceneMode
    {
        Single
    }

    /// <summary>
    /// A load happens at the end of the frame: every object is destroyed, then sceneLoaded lets the
    /// host build the scene.
    /// </summary>
    public static class SceneManager
    {
        private static string pending;
        private static Scene active;

        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() => active;

        public static void LoadScene(string sceneName) => pending = sceneName;

        internal static void LoadPending()
        {
            if (pending == null)
            {
                return;
            }
            GameObject.scene.ForEach(Object.Destroy);
            active = new Scene { name = pending };
            pending = null;
            sceneLoaded?.Invoke(active, LoadSceneMode.Single);
        }
    }
}
