/*
 * Stand-in for the engine's object model: objects with names, scene objects that hold components,
 * transforms in a parent-child tree and the behaviours that the frame loop drives. It is not the
 * engine; it holds what the add-on, the game's stand-in and the host call, and nothing draws.
 */
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>The base of every engine object.</summary>
    public class Object
    {
        public virtual string name { get; set; }

        /// <summary>True for a live object, as the engine's own null check reads it.</summary>
        public static implicit operator bool(Object o) { return (object)o != null; }

        /// <summary>A copy of every field of the original.</summary>
        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)((Object)original).MemberwiseClone();
        }
    }

    /// <summary>An object that lives outside the scene.</summary>
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            return (T)Activator.CreateInstance(typeof(T), true);
        }
    }

    /// <summary>A part of a scene object.</summary>
    public class Component : Object
    {
        internal GameObject m_gameObject;

        public GameObject gameObject { get { return m_gameObject; } }
        public Transform transform { get { return m_gameObject.transform; } }
        /// <summary>A component is named after its scene object.</summary>
        public override string name { get { return m_gameObject.name; } set { m_gameObject.name = value; } }
        public T GetComponent<T>() { return m_gameObject.GetComponent<T>(); }
    }

    /// <summary>A component that can be switched off.</summary>
    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    /// <summary>A scripted component; the frame loop calls its Start and Update.</summary>
    public class MonoBehaviour : Behaviour
    {
        internal static readonly List<MonoBehaviour> s_live = new List<MonoBehaviour>();
        internal bool m_started;

        public MonoBehaviour() { s_live.Add(this); }
    }

    /// <summary>An object in the scene, with a transform and components.</summary>
    public sealed class GameObject : Object
    {
        private static readonly List<GameObject> s_all = new List<GameObject>();
        private readonly List<Component> m_components = new List<Component>();

        /// <summary>Listing typeof(RectTransform) gives it a RectTransform; other types are added.</summary>
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            transform = Array.IndexOf(components, typeof(RectTransform)) >= 0 ? new RectTransform() : new Transform();
            transform.m_gameObject = this;
            m_components.Add(transform);
            foreach (Type t in components) if (t != typeof(RectTransform)) AddComponent(t);
            s_all.Add(this);
        }

        public Transform transform { get; private set; }

        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.m_gameObject = this;
            m_components.Add(c);
            return c;
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public T GetComponent<T>()
        {
            foreach (Component c in m_components) if (c is T found) return found;
            return default(T);
        }

        /// <summary>The first scene object with that name, or null.</summary>
        public static GameObject Find(string name) { return s_all.Find(g => g.name == name); }
    }

    /// <summary>Where an object stands, and its place among its parent's children.</summary>
    public class Transform : Component
    {
        private readonly List<Transform> m_children = new List<Transform>();

        internal Transform() { }

        public Vector3 position { get; set; }
        public Transform parent { get; private set; }
        public int childCount { get { return m_children.Count; } }
        public Transform GetChild(int index) { return m_children[index]; }
        public Transform Find(string name) { return m_children.Find(c => c.name == name); }

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (this.parent != null) this.parent.m_children.Remove(this);
            this.parent = parent;
            if (parent != null) parent.m_children.Add(this);
        }

        /// <summary>Moves this transform to the front of its parent's children, beneath its siblings.</summary>
        public void SetAsFirstSibling()
        {
            if (parent == null) return;
            parent.m_children.Remove(this);
            parent.m_children.Insert(0, this);
        }
    }

    /// <summary>A transform of the user interface, placed against its parent's rectangle.</summary>
    public sealed class RectTransform : Transform
    {
        internal RectTransform() { }

        public Vector2 pivot { get; set; }
        public Vector2 anchorMin { get; set; }
        public Vector2 anchorMax { get; set; }
        public Vector2 anchoredPosition { get; set; }
        public Vector2 sizeDelta { get; set; }
    }
}
