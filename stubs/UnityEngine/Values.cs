/*
 * Stand-in for the engine's value types, clocks and frame loop. FrameLoop.Step does what the
 * engine does each frame: it advances the clocks, then calls each live behaviour's Start once,
 * before its first Update, and its Update, found by name as the engine finds them.
 */
using System;
using System.Reflection;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y) { this.x = x; this.y = y; }

        public static Vector2 zero { get { return new Vector2(0f, 0f); } }
        public float magnitude { get { return (float)Math.Sqrt(x * x + y * y); } }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public float sqrMagnitude { get { return x * x + y * y + z * z; } }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public static class Mathf
    {
        public static int RoundToInt(float f) { return (int)Math.Round(f); }
    }

    /// <summary>The clocks, in seconds since the first frame; only the frame loop moves them.</summary>
    public static class Time
    {
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float deltaTime { get; private set; }

        internal static void Advance(float dt) { deltaTime = dt; time += dt; unscaledTime += dt; }
    }

    /// <summary>The host's frame loop in place of the engine's.</summary>
    public static class FrameLoop
    {
        /// <summary>Runs one frame of dt seconds over the behaviours that are alive and enabled.</summary>
        public static void Step(float dt)
        {
            Time.Advance(dt);
            foreach (MonoBehaviour b in MonoBehaviour.s_live.ToArray())
            {
                if (!b.enabled) continue;
                if (!b.m_started) { b.m_started = true; Call(b, "Start"); }
                Call(b, "Update");
            }
        }

        /// <summary>Calls a parameterless method of that name, public or private, declared on the
        /// behaviour's type or any type it derives from.</summary>
        private static void Call(MonoBehaviour b, string method)
        {
            for (Type t = b.GetType(); t != null; t = t.BaseType)
            {
                MethodInfo m = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m != null) { m.Invoke(b, null); return; }
            }
        }
    }
}
