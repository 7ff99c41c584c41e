// Stand-in for Unity's UnityEngine (math, time, input and physics): plain values the host drives.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero => new Vector3(0f, 0f, 0f);
        public static Vector3 forward => new Vector3(0f, 0f, 1f);
        public float magnitude => (float)Math.Sqrt(x * x + y * y + z * z);
        public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
    }

    public struct Quaternion
    {
        /// <summary>
        /// This is the all-zero quaternion, unlike Unity's identity, which has w set to 1.
        /// </summary>
        public static Quaternion identity => new Quaternion();
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public static class Mathf
    {
        public static bool Approximately(float a, float b) =>
            Math.Abs(b - a) < Math.Max(1E-06f * Math.Max(Math.Abs(a), Math.Abs(b)), float.Epsilon * 8f);
        public static int FloorToInt(float f) => (int)Math.Floor(f);
        public static int CeilToInt(float f) => (int)Math.Ceiling(f);
        public static int RoundToInt(float f) => (int)Math.Round(f);
        public static float Max(float a, float b) => Math.Max(a, b);
    }

    public static class Random
    {
        private static readonly System.Random s_random = new System.Random();
        /// <summary>
        /// NextDouble never returns 1, so 1 is never produced here, while Unity's Random.value can
        /// return 1.
        /// </summary>
        public static float value => (float)s_random.NextDouble();
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + value * (maxInclusive - minInclusive);
        public static int Range(int minInclusive, int maxExclusive) => s_random.Next(minInclusive, maxExclusive);
    }

    public static class Time
    {
        // The host sets each frame's length.
        public static float deltaTime { get; set; } = 0.02f;
    }

    public enum KeyCode { T, LeftShift, LeftControl }

    public static class Input
    {
        // The keys the host holds down, and those it pressed in this frame.
        public static readonly HashSet<KeyCode> Held = new HashSet<KeyCode>();
        public static readonly HashSet<KeyCode> Pressed = new HashSet<KeyCode>();
        public static bool GetKey(KeyCode key) => Held.Contains(key) || Pressed.Contains(key);
        public static bool GetKeyDown(KeyCode key) => Pressed.Contains(key);
    }

    public static class LayerMask
    {
        // The project's layers, by index.
        private static readonly string[] Layers = { "Default", "item", "piece", "piece_nonsolid" };
        public static int NameToLayer(string layerName) => Array.IndexOf(Layers, layerName);
    }

    public enum ForceMode { Impulse }

    public class Rigidbody : Component
    {
        public Vector3 linearVelocity;

        // An impulse changes the velocity at once; the body's mass is 1.
        public void AddForce(Vector3 force, ForceMode mode) => linearVelocity += force;
    }
}
