// Stand-in for the Unity engine (no renderer, no editor): the frame loop, coroutines, Invoke, Time,
// Application, Screen and Debug. The host runs frames with PlayerLoop.RunFrame or PlayerLoop.RunUntilQuit.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float Seconds;
        public WaitForSeconds(float seconds) => Seconds = seconds;
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour Owner;
        internal readonly IEnumerator Routine;
        internal Func<bool> Ready;
        internal int Phase;
        internal bool Done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Owner = owner;
            Routine = routine;
        }
    }

    public static class PlayerLoop
    {
        private const int Update = 0, FixedUpdate = 1, EndOfFrame = 2;
        private static readonly List<Coroutine> Coroutines = new List<Coroutine>();
        private static readonly List<(MonoBehaviour owner, string method, float time, float repeat)> Invokes =
            new List<(MonoBehaviour, string, float, float)>();
        private static readonly ConcurrentQueue<Action> Posted = new ConcurrentQueue<Action>();
        private static readonly System.Diagnostics.Stopwatch Clock = System.Diagnostics.Stopwatch.StartNew();
        internal static bool QuitRequested;

        /// <summary>Runs an action on the main thread during the next frame (used by the plug-in replacements).</summary>
        public static void Post(Action action) => Posted.Enqueue(action);

        /// <summary>Runs one frame; false once the application has quit.</summary>
        public static bool RunFrame()
        {
            if (!Application.isPlaying) return false;
            var now = (float)Clock.Elapsed.TotalSeconds;
            // Unlike Unity, the step is neither scaled nor capped by a maximum delta, so a stalled
            // host gives one large deltaTime and Time.time jumps by all of it.
            Time.deltaTime = Time.frameCount == 0 ? 0 : now - Time.realtimeSinceStartup;
            Time.realtimeSinceStartup = now;
            Time.time += Time.deltaTime;
            Time.frameCount++;

            while (Posted.TryDequeue(out var action)) Guard(action);
            foreach (var b in Behaviours().Where(b => !b.Started).ToList())
            {
                b.Started = true;
                b.Send("Start");
            }
            // FixedUpdate runs once per frame here, while Unity calls it zero or more times per
            // frame on a fixed timestep.
            foreach (var b in Behaviours()) b.Send("FixedUpdate");
            Resume(FixedUpdate);
            foreach (var b in Behaviours()) b.Send("Update");
            foreach (var invoke in Invokes.Where(i => i.time <= Time.time).ToList())
            {
                Invokes.Remove(invoke);
                if (invoke.repeat >= 0) Invokes.Add((invoke.owner, invoke.method, invoke.time + Math.Max(invoke.repeat, 0.001f), invoke.repeat));
                invoke.owner.Send(invoke.method);
            }
            Resume(Update);
            foreach (var b in Behaviours()) b.Send("LateUpdate");
            Resume(EndOfFrame);

            if (QuitRequested) Quit();
            return Application.isPlaying;
        }

        /// <summary>Runs frames at the given rate until Application.Quit.</summary>
        public static void RunUntilQuit(int framesPerSecond = 60)
        {
            while (RunFrame())
                System.Threading.Thread.Sleep(1000 / framesPerSecond);
        }

        private static void Quit()
        {
            foreach (var b in Behaviours()) b.Send("OnApplicationQuit");
            foreach (var go in GameObject.All.Where(g => g.transform.parent == null).ToList()) go.DestroyTree();
            Application.isPlaying = false;
        }

        private static List<MonoBehaviour> Behaviours() =>
            GameObject.All.Where(g => g.activeInHierarchy).SelectMany(g => g.Components.OfType<MonoBehaviour>())
                .Where(b => b.enabled && b.Awoken).ToList();

        private static void Guard(Action action)
        {
            try { action(); }
            catch (Exception e) { Debug.LogException(e); }
        }

        internal static Coroutine Start(Coroutine c)
        {
            Coroutines.Add(c);
            Step(c);
            return c;
        }

        internal static void Stop(Func<Coroutine, bool> match)
        {
            foreach (var c in Coroutines.Where(match).ToList())
            {
                c.Done = true;
                Coroutines.Remove(c);
            }
        }

        private static void Resume(int phase)
        {
            foreach (var c in Coroutines.Where(c => c.Phase == phase).ToList())
                if (!c.Done && c.Ready()) Step(c);
        }

        private static void Step(Coroutine c)
        {
            bool more = false;
            Guard(() => more = c.Routine.MoveNext());
            if (!more || c.Done)
            {
                Stop(x => x == c);
                return;
            }
            var frame = Time.frameCount;
            c.Phase = Update;
            switch (c.Routine.Current)
            {
                case WaitForSeconds wait:
                    var until = Time.time + wait.Seconds;
                    c.Ready = () => Time.time >= until;
                    break;
                case WaitForEndOfFrame _:
                    c.Phase = EndOfFrame;
                    c.Ready = () => true;
                    break;
                case WaitForFixedUpdate _:
                    c.Phase = FixedUpdate;
                    c.Ready = () => Time.frameCount > frame;
                    break;
                case Coroutine other:
                    c.Ready = () => other.Done;
                    break;
                case IEnumerator nested:
                    var child = Start(new Coroutine(c.Owner, nested));
                    c.Ready = () => child.Done;
                    break;
                default:
                    c.Ready = () => Time.frameCount > frame;
                    break;
            }
        }

        internal static void AddInvoke(MonoBehaviour owner, string method, float time, float repeat) =>
            Invokes.Add((owner, method, Time.time + time, repeat));

        internal static void CancelInvoke(MonoBehaviour owner, string method) =>
            Invokes.RemoveAll(i => i.owner == owner && (method == null || i.method == method));
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        /// <summary>
        /// With no timeScale here, the unscaled values equal the scaled ones; fixedTime also equals
        /// time, whereas in Unity it advances in fixed-timestep steps.
        /// </summary>
        public static float unscaledTime => time;
        public static float unscaledDeltaTime => deltaTime;
        public static float fixedTime => time;
        public static float realtimeSinceStartup { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public enum NetworkReachability
    {
        NotReachable,
        ReachableViaCarrierDataNetwork,
        ReachableViaLocalAreaNetwork
    }

    public static class Application
    {
        public static bool isPlaying { get; internal set; } = true;
        /// <summary>
        /// isFocused and internetReachability have public setters here, unlike Unity, where both
        /// are read-only.
        /// </summary>
        public static bool isFocused { get; set; } = true;
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
        /// <summary>
        /// Fixed values here; in Unity they come from the project's Player Settings.
        /// </summary>
        public static string companyName => "DalmeVan";
        public static string productName => "Launcher";

        /// <summary>As the Linux player lays it out: $XDG_CONFIG_HOME (else ~/.config)/unity3d/company/product.</summary>
        public static string persistentDataPath
        {
            get
            {
                var config = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
                if (string.IsNullOrEmpty(config))
                    config = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config");
                return System.IO.Path.Combine(config, "unity3d", companyName, productName);
            }
        }

        /// <summary>As the Linux player lays it out: the folder &lt;program&gt;_Data beside the executable.</summary>
        public static string dataPath { get; set; } = System.IO.Path.Combine(AppContext.BaseDirectory, productName + "_Data");

        public static void Quit() => PlayerLoop.QuitRequested = true;
    }

    public enum FullScreenMode
    {
        ExclusiveFullScreen,
        FullScreenWindow,
        MaximizedWindow,
        Windowed
    }

    public static class Screen
    {
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.FullScreenWindow;
        /// <summary>
        /// These start at fixed values and change only through SetResolution, which applies at
        /// once, while Unity applies a resolution change at the end of the frame.
        /// </summary>
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;

        public static bool fullScreen
        {
            get => fullScreenMode != FullScreenMode.Windowed;
            set => fullScreenMode = value ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed;
        }

        public static void SetResolution(int width, int height, FullScreenMode mode)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreenMode = mode;
        }
    }

    public enum LogType
    {
        Error,
        Assert,
        Warning,
        Log,
        Exception
    }

    public static class Debug
    {
        /// <summary>
        /// Always true here; in Unity it is true only in the editor and in development builds.
        /// </summary>
        public static bool isDebugBuild => true;
        public static void Log(object message) => Console.WriteLine(message);
        public static void Log(object message, Object context) => Log(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogWarning(object message, Object context) => LogWarning(message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
        public static void LogError(object message, Object context) => LogError(message);
        public static void LogException(Exception exception) => Console.WriteLine("Exception: " + exception);
        public static void LogException(Exception exception, Object context) => LogException(exception);
    }
}
