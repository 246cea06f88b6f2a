// Stand-in for the Unity engine (UnityEngine), which no registry serves: only what the plug-in and
// the example call. Adding a component runs its Awake and destroying it runs its OnDestroy, as the
// engine does, but at once rather than on the next frame.
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; }

        public static void Destroy(Object obj) => Invoke(obj, "OnDestroy");

        internal static void Invoke(Object obj, string message) =>
            obj.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(obj, null);
    }

    public class GameObject : Object
    {
        public GameObject(string name) { this.name = name; }

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            Invoke(component, "Awake");
            return component;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public override string name { get => gameObject.name; set => gameObject.name = value; }
    }

    public class MonoBehaviour : Component { }

    public static class Random
    {
        private static readonly System.Random _random = new System.Random();

        /// <summary>A roll from 0 to 1, both ends included.</summary>
        public static float value { get { lock (_random) return (float)_random.Next(0, 1000001) / 1000000f; } }
    }
}
