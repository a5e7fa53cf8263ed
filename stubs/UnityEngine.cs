// Stand-in for the Unity engine, with only the members that the plug-in, the example and the tests
// call. The host (the example or a test) plays the engine's part: it adds components, sends Update
// each frame, presses keys and advances time.
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private static int _lastId;
        private readonly int _id = ++_lastId;

        public int GetInstanceID() => _id;

        /// <summary>
        /// Sends OnDestroy at once; the engine would wait for the frame's end.
        /// </summary>
        public static void Destroy(Object obj) => Send(obj, "OnDestroy");

        /// <summary>
        /// Calls the message method that the object's class declares, public or not.
        /// </summary>
        internal static void Send(Object target, string message) =>
            target.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(target, null);
    }

    public class GameObject : Object
    {
        private readonly List<Component> _components = new List<Component>();
        private readonly Transform _transform = new Transform();

        /// <summary>
        /// Creates the component and sends it Awake, as the engine does when the loader adds a plug-in.
        /// </summary>
        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { transform = _transform };
            _components.Add(component);
            Send(component, "Awake");
            return component;
        }

        public void SendMessage(string methodName) => _components.ForEach(component => Send(component, methodName));
    }

    public class Component : Object
    {
        public Transform transform;
    }

    public class MonoBehaviour : Component
    {
    }

    public class Transform
    {
        public Vector3 position;
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static float Distance(Vector3 a, Vector3 b) =>
            (float)System.Math.Sqrt((a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y) + (a.z - b.z) * (a.z - b.z));

        public override string ToString() => "(" + x + ", " + y + ", " + z + ")";
    }

    public enum KeyCode
    {
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z
    }

    public static class Input
    {
        /// <summary>
        /// Set by the host to the key it presses in this frame, and cleared after Update.
        /// </summary>
        public static KeyCode? KeyDown;

        public static bool GetKeyDown(KeyCode key) => KeyDown == key;
    }

    public static class Time
    {
        /// <summary>
        /// Advanced by the host.
        /// </summary>
        public static float unscaledTime;
    }

    public static class Mathf
    {
        public static float Max(float a, float b) => System.Math.Max(a, b);
    }

    public static class Random
    {
        /// <summary>
        /// The upper bound is excluded.
        /// </summary>
        public static int Range(int minInclusive, int maxExclusive) => System.Random.Shared.Next(minInclusive, maxExclusive);
    }
}
