// Stand-in for the Unity player loop (Unity engine): EngineLoop is stand-in-only; the host and the tests drive frames with it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineLoop
    {
        private enum Phase
        {
            Idle,
            Frame,
            EndOfFrame
        }

        private static readonly List<GameObject> objects = new List<GameObject>();
        private static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly List<KeyValuePair<Object, float>> pendingDestroys = new List<KeyValuePair<Object, float>>();
        private static readonly List<Action> nextFrameActions = new List<Action>();
        private static readonly List<KeyValuePair<Action, float>> timedActions = new List<KeyValuePair<Action, float>>();
        private static Phase phase = Phase.Idle;
        private static bool launched;

        private static double preciseTime;
        internal static float time;
        internal static float deltaTime;
        internal static int frameCount;
        internal static readonly Stopwatch realTime = Stopwatch.StartNew();

        internal static readonly Scene DontDestroyScene = new Scene(-1, "DontDestroyOnLoad");

        // Set by Application.Quit(); the host ends the program when it sees it.
        public static bool QuitRequested { get; set; }

        // Runs one frame: Starts, Updates, coroutine steps, LateUpdates, end-of-frame yields, deferred destroys.
        public static void Frame(float deltaTime = 1f / 60f)
        {
            EngineLoop.deltaTime = deltaTime;
            preciseTime += deltaTime;
            time = (float)preciseTime;
            frameCount++;
            phase = Phase.Frame;
            try
            {
                var actions = nextFrameActions.ToArray();
                nextFrameActions.Clear();
                foreach (var action in actions)
                {
                    try
                    {
                        action();
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
                foreach (var b in behaviours.ToArray())
                {
                    if (!b.started && b.awoken && !b.destroyed && b.isActiveAndEnabled)
                    {
                        b.started = true;
                        if (Lifecycle.Call(b, "Start") is IEnumerator routine)
                        {
                            b.StartCoroutine(routine);
                        }
                    }
                }
                // Only Start, Update and LateUpdate are called; Unity's player loop also runs
                // FixedUpdate, physics and rendering each frame, so code relying on those gets no
                // calls in this stub.
                CallAll("Update");
                RunTimedActions();
                StepCoroutines(false);
                CallAll("LateUpdate");
                phase = Phase.EndOfFrame;
                StepCoroutines(true);
                ProcessDestroys();
            }
            finally
            {
                phase = Phase.Idle;
            }
        }

        // Sends OnApplicationPause(false) once, as a mobile player does after the first scene's Awakes.
        public static void Launch()
        {
            if (launched)
            {
                return;
            }
            launched = true;
            SendToAll("OnApplicationPause", false);
        }

        public static void Pause(bool paused)
        {
            SendToAll("OnApplicationPause", paused);
        }

        public static void Quit()
        {
            SendToAll("OnApplicationQuit", null);
        }

        // Runs frames (sleeping about 1 ms between them) until done() or the real-time limit.
        public static bool RunUntil(Func<bool> done, double realSeconds)
        {
            var watch = Stopwatch.StartNew();
            while (!done())
            {
                if (watch.Elapsed.TotalSeconds >= realSeconds)
                {
                    return done();
                }
                Frame();
                Thread.Sleep(1);
            }
            return true;
        }

        // For tests: drops every object without callbacks and clears the loop, the scenes and time.
        public static void Reset(string firstSceneName = "Main")
        {
            foreach (var go in objects)
            {
                go.destroyed = true;
                foreach (var c in go.components)
                {
                    c.destroyed = true;
                }
            }
            objects.Clear();
            behaviours.Clear();
            coroutines.Clear();
            pendingDestroys.Clear();
            nextFrameActions.Clear();
            timedActions.Clear();
            preciseTime = 0;
            time = 0f;
            deltaTime = 0f;
            frameCount = 0;
            launched = false;
            QuitRequested = false;
            SceneManager.ResetScenes(firstSceneName);
            Resources.ClearCache();
        }

        internal static void Register(GameObject go)
        {
            objects.Add(go);
        }

        internal static void Register(MonoBehaviour b)
        {
            behaviours.Add(b);
        }

        internal static IEnumerable<GameObject> LiveObjects()
        {
            return objects.ToArray();
        }

        internal static IEnumerable<Object> FindLive(Type type)
        {
            foreach (var go in objects.ToArray())
            {
                if (go.destroyed || !go.activeInHierarchy)
                {
                    continue;
                }
                if (type.IsInstanceOfType(go))
                {
                    yield return go;
                    continue;
                }
                foreach (var c in go.components.ToArray())
                {
                    if (!c.destroyed && type.IsInstanceOfType(c))
                    {
                        yield return c;
                    }
                }
            }
        }

        internal static void RunNextFrame(Action action)
        {
            nextFrameActions.Add(action);
        }

        // Runs the action in the first frame whose game time reaches at (after the Updates).
        internal static void RunAt(float at, Action action)
        {
            timedActions.Add(new KeyValuePair<Action, float>(action, at));
        }

        // Takes out the items whose time has come, in the order they were added.
        private static List<T> TakeDue<T>(List<KeyValuePair<T, float>> pending)
        {
            var due = new List<T>();
            pending.RemoveAll(pair =>
            {
                if (pair.Value > time)
                {
                    return false;
                }
                due.Add(pair.Key);
                return true;
            });
            return due;
        }

        private static void RunTimedActions()
        {
            foreach (var action in TakeDue(timedActions))
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        private static void CallAll(string method)
        {
            foreach (var b in behaviours.ToArray())
            {
                if (b.started && !b.destroyed && b.isActiveAndEnabled)
                {
                    Lifecycle.Call(b, method);
                }
            }
        }

        private static void SendToAll(string method, object arg)
        {
            foreach (var b in behaviours.ToArray())
            {
                if (b.awoken && !b.destroyed && b.owner.activeInHierarchy)
                {
                    if (arg == null)
                    {
                        Lifecycle.Call(b, method);
                    }
                    else
                    {
                        Lifecycle.Call(b, method, arg);
                    }
                }
            }
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine(owner, routine);
            coroutines.Add(co);
            Step(co);
            return co;
        }

        internal static void StopCoroutines(Predicate<Coroutine> match)
        {
            foreach (var co in coroutines.ToArray())
            {
                if (match(co))
                {
                    co.Finish();
                }
            }
            coroutines.RemoveAll(c => c.done);
        }

        private static void StepCoroutines(bool endOfFrame)
        {
            foreach (var co in coroutines.ToArray())
            {
                if (!co.done && co.Ready(endOfFrame))
                {
                    Step(co);
                }
            }
            coroutines.RemoveAll(c => c.done);
        }

        // Runs the coroutine up to its next yield; a yielded IEnumerator runs as a sub-coroutine.
        private static void Step(Coroutine co)
        {
            while (!co.done)
            {
                // An inactive or destroyed owner ends the coroutine without a message, even on its
                // first step; Unity refuses to start a coroutine on an inactive object and logs an
                // error.
                if (co.owner.destroyed || !co.owner.owner.activeInHierarchy)
                {
                    co.Finish();
                    return;
                }
                IEnumerator top = co.stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    co.Finish();
                    return;
                }
                // The step may have deactivated or destroyed the owner, which finished the coroutine.
                if (co.done)
                {
                    return;
                }
                if (!moved)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0)
                    {
                        co.Finish();
                    }
                    continue;
                }
                object current = top.Current;
                if (current is IEnumerator nested)
                {
                    co.stack.Push(nested);
                    continue;
                }
                co.Wait(current, frameCount, phase == Phase.Frame ? frameCount : frameCount + 1, time);
                return;
            }
        }

        // ---- destroy ----

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            pendingDestroys.Add(new KeyValuePair<Object, float>(obj, time + delay));
        }

        private static void ProcessDestroys()
        {
            foreach (var obj in TakeDue(pendingDestroys))
            {
                DestroyNow(obj);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed)
            {
                return;
            }
            if (obj is GameObject go)
            {
                if (go.isAsset)
                {
                    Debug.LogError("Destroying assets is not permitted to avoid data loss.");
                    return;
                }
                var all = new List<GameObject>();
                Collect(go, all);
                foreach (var g in all)
                {
                    foreach (var c in g.components.ToArray())
                    {
                        if (c is MonoBehaviour b && b.onEnableCalled && !b.destroyed)
                        {
                            b.onEnableCalled = false;
                            Lifecycle.Call(b, "OnDisable");
                        }
                    }
                }
                foreach (var g in all)
                {
                    foreach (var c in g.components.ToArray())
                    {
                        if (c is MonoBehaviour b && b.awoken && !b.destroyed)
                        {
                            Lifecycle.Call(b, "OnDestroy");
                        }
                    }
                }
                go.transform.parentTransform?.children.Remove(go.transform);
                foreach (var g in all)
                {
                    g.destroyed = true;
                    objects.Remove(g);
                    foreach (var c in g.components)
                    {
                        c.destroyed = true;
                        if (c is MonoBehaviour b)
                        {
                            behaviours.Remove(b);
                        }
                    }
                }
                StopCoroutines(c => c.owner.destroyed);
            }
            else if (obj is Transform)
            {
                Debug.LogError("Destroying the transform component is not allowed.");
            }
            else if (obj is Component component)
            {
                if (component is MonoBehaviour b)
                {
                    if (b.onEnableCalled)
                    {
                        b.onEnableCalled = false;
                        Lifecycle.Call(b, "OnDisable");
                    }
                    if (b.awoken)
                    {
                        Lifecycle.Call(b, "OnDestroy");
                    }
                    behaviours.Remove(b);
                }
                component.destroyed = true;
                component.owner?.components.Remove(component);
                StopCoroutines(c => c.owner == component);
            }
            else
            {
                obj.destroyed = true;
            }
        }

        private static void Collect(GameObject go, List<GameObject> list)
        {
            list.Add(go);
            foreach (var child in go.transform.children.ToArray())
            {
                Collect(child.gameObject, list);
            }
        }

        // Destroys (with callbacks) every root object that DontDestroyOnLoad did not keep.
        internal static void DestroyLoadedScene()
        {
            foreach (var go in objects.ToArray())
            {
                if (!go.destroyed && go.transform.parent == null && go.scene.handle != DontDestroyScene.handle)
                {
                    DestroyNow(go);
                }
            }
        }
    }

    public static class Time
    {
        /// <summary>
        /// deltaTime is the value the caller passed to Frame (1/60 s by default), and time is the
        /// running sum of those values, with no timeScale; Unity derives both from the measured
        /// frame timing.
        /// </summary>
        public static float deltaTime
        {
            get { return EngineLoop.deltaTime; }
        }

        public static float time
        {
            get { return EngineLoop.time; }
        }

        public static int frameCount
        {
            get { return EngineLoop.frameCount; }
        }

        public static float realtimeSinceStartup
        {
            // Counts from when EngineLoop's static fields are initialized, not from application
            // start as in Unity.
            get { return (float)EngineLoop.realTime.Elapsed.TotalSeconds; }
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator root;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done;
        private object waitFor;
        private int yieldFrame;
        private int endOfFrameTarget;
        private float resumeTime;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            root = routine;
            stack.Push(routine);
        }

        internal void Finish()
        {
            done = true;
            stack.Clear();
        }

        internal void Wait(object instruction, int frame, int endOfFrameFrame, float now)
        {
            waitFor = instruction;
            yieldFrame = frame;
            endOfFrameTarget = endOfFrameFrame;
            if (instruction is WaitForSeconds w)
            {
                resumeTime = now + w.seconds;
            }
        }

        internal bool Ready(bool endOfFrame)
        {
            if (waitFor is WaitForEndOfFrame)
            {
                return endOfFrame && Time.frameCount >= endOfFrameTarget;
            }
            if (endOfFrame || Time.frameCount <= yieldFrame)
            {
                return false;
            }
            switch (waitFor)
            {
                case WaitForSeconds _:
                    return Time.time >= resumeTime;
                case WWW www:
                    return www.isDone;
                case AsyncOperation op:
                    return op.isDone;
                case Coroutine other:
                    return other.done;
                default:
                    return true;
            }
        }
    }
}
