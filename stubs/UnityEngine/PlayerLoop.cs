// Stand-in for the Unity engine's frame loop, driven by the stand-in player and by the tests.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class PlayerLoop
    {
        const BindingFlags anyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<(MonoBehaviour owner, string method, float due)> invokes = new List<(MonoBehaviour, string, float)>();
        internal static readonly List<GameObject> destroyQueue = new List<GameObject>();
        internal static readonly Stopwatch clock = Stopwatch.StartNew();

        public static bool quitRequested { get; internal set; }

        // Unloads the scene (its objects become destroyed) and restarts the clock, before a new scene is built.
        public static void Reset()
        {
            foreach (GameObject go in GameObject.scene)
            {
                go.destroyed = true;
            }
            GameObject.scene.Clear();
            coroutines.Clear();
            invokes.Clear();
            destroyQueue.Clear();
            quitRequested = false;
            Debug.last = null;
            clock.Restart();
        }

        // One frame: Awake, Start, Update, coroutines, Invoke, animators, then the frame's Destroy calls.
        public static void Step()
        {
            var behaviours = Object.FindObjectsOfType<MonoBehaviour>();
            foreach (MonoBehaviour b in behaviours.Where(b => !b.awoken))
            {
                b.awoken = true;
                send(b, "Awake");
            }
            foreach (MonoBehaviour b in behaviours.Where(b => !b.started && b.gameObject.activeInHierarchy))
            {
                b.started = true;
                send(b, "Start");
            }
            foreach (MonoBehaviour b in behaviours.Where(b => b.started && b.gameObject.activeInHierarchy))
            {
                send(b, "Update");
            }
            foreach (Coroutine c in coroutines.ToList())
            {
                // Only an unfinished AsyncOperation holds a coroutine here. Any other yielded
                // value, including a nested IEnumerator or Coroutine that Unity would wait on,
                // resumes it on the next frame.
                bool waiting = c.routine.Current is AsyncOperation operation && !operation.isDone;
                // A destroyed owner ends the coroutine here. Unlike in Unity, deactivating the
                // owner's object does not stop it.
                if (c.owner == null || !waiting && !advance(c))
                {
                    coroutines.Remove(c);
                }
            }
            foreach (var due in invokes.Where(i => i.due <= Time.realtimeSinceStartup).ToList())
            {
                invokes.Remove(due);
                if (due.owner != null)
                {
                    send(due.owner, due.method);
                }
            }
            foreach (Animator animator in Object.FindObjectsOfType<Animator>())
            {
                animator.update();
            }
            foreach (GameObject go in destroyQueue.ToList())
            {
                go.destroy();
            }
            destroyQueue.Clear();
        }

        internal static Coroutine start(Coroutine c)
        {
            if (advance(c))
            {
                coroutines.Add(c);
            }
            return c;
        }

        static bool advance(Coroutine c)
        {
            try
            {
                return c.routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return false;
            }
        }

        static void send(MonoBehaviour target, string method)
        {
            try
            {
                target.GetType().GetMethod(method, anyInstance, Type.EmptyTypes)?.Invoke(target, null);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }
}
