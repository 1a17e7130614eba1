// Stand-in for the Unity engine: objects holding components, and Mathf.Max.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;

        // Unity objects test false when null.
        public static implicit operator bool(Object obj) => obj != null;
    }

    public class GameObject : Object
    {
        private readonly List<Component> _components = new();

        public GameObject(string name) => this.name = name;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        // Unity runs Awake on adding.
        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            _components.Add(component);
            // Only a non-public Awake declared on the type itself runs here; Unity also calls a
            // public or inherited one.
            type.GetMethod("Awake", BindingFlags.Instance | BindingFlags.NonPublic)?.Invoke(component, null);
            return component;
        }

        public T GetComponent<T>() where T : class => _components.Find(c => c is T) as T;
    }

    public class Component : Object
    {
        public GameObject gameObject;

        public bool TryGetComponent<T>(out T component) where T : class => (component = gameObject.GetComponent<T>()) != null;
    }

    public class MonoBehaviour : Component
    {
    }

    public static class Mathf
    {
        public static int Max(int a, int b) => Math.Max(a, b);
    }
}
