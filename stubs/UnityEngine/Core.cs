// Stand-in for the Unity engine: the value types, assets and static services that the scripts call.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace UnityEngine
{
    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }
    }

    public class Sprite : Object
    {
    }

    public class Canvas : Component
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string tooltip)
        {
        }
    }

    // The popup panels' controller: a bool parameter "open", and a state (Open or Closed) that follows it on the next frame.
    public class Animator : Component
    {
        readonly Dictionary<int, bool> bools = new Dictionary<int, bool>();
        string state = "Closed";

        /// <summary>
        /// Uses string.GetHashCode, which .NET may change from one process to the next, unlike
        /// Unity's hash, which is the same in every run.
        /// </summary>
        public static int StringToHash(string name) => name.GetHashCode();

        public void SetBool(int id, bool value) => bools[id] = value;

        public bool GetBool(int id) => bools.TryGetValue(id, out bool value) && value;

        /// <summary>
        /// Always false in this stub, while Unity reports true as long as a transition is blending.
        /// </summary>
        public bool IsInTransition(int layerIndex) => false;

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo(state);

        internal void update() => state = GetBool(StringToHash("open")) ? "Open" : "Closed";
    }

    public struct AnimatorStateInfo
    {
        readonly string state;

        internal AnimatorStateInfo(string state) => this.state = state;

        public bool IsName(string name) => name == state;
    }

    public class AsyncOperation
    {
        readonly Task task;

        internal AsyncOperation(Task task) => this.task = task;

        public bool isDone => task.IsCompleted;
    }

    public static class Mathf
    {
        public static int RoundToInt(float f) => (int)Math.Round(f);
    }

    // Prints to standard output; a message that repeats the one before is collapsed, as the Unity console's Collapse does.
    public static class Debug
    {
        internal static string last;

        public static void Log(object message) => print(message?.ToString());

        public static void LogError(object message) => print("ERROR " + message);

        public static void LogException(Exception exception) => LogError(exception.GetBaseException().GetType().Name + ": " + exception.GetBaseException().Message);

        static void print(string text)
        {
            if (text != last)
            {
                last = text;
                Console.WriteLine(text);
            }
        }
    }

    public static class Application
    {
        public static void OpenURL(string url) => Console.WriteLine("OpenURL " + url);

        public static void Quit() => PlayerLoop.quitRequested = true;
    }

    public static class Screen
    {
        public static bool fullScreen { get; set; }

        public static float dpi => 96;

        public static void SetResolution(int width, int height, bool fullscreen) => fullScreen = fullscreen;
    }

    public static class Time
    {
        /// <summary>
        /// Restarts on each PlayerLoop.Reset, so at every scene load, unlike Unity's, which counts
        /// from application start.
        /// </summary>
        public static float realtimeSinceStartup => (float)PlayerLoop.clock.Elapsed.TotalSeconds;
    }
}
