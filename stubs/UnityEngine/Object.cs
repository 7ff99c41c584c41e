// Stand-in for Unity's UnityEngine (engine objects): the plain engine that the plugin and the game
// stand-in call. GameObjects live until destroyed; AddComponent and Instantiate wake components by
// running their Awake, as Unity's messages do.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
    public class Object
    {
        internal static readonly List<GameObject> Live = new List<GameObject>();
        private string m_name;

        public string name
        {
            get => this is Component c && c.gameObject != null ? c.gameObject.name : m_name;
            set { if (this is Component c && c.gameObject != null) c.gameObject.name = value; else m_name = value; }
        }

        /// <summary>
        /// Removal is immediate and only GameObjects are affected; destroying a component does
        /// nothing in this stub, while Unity destroys either kind at the end of the frame.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj is GameObject go) Live.Remove(go);
        }

        // Copies the original's GameObject with its components, then wakes the copies.
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            GameObject copy = new GameObject(original.name + "(Clone)") { layer = original.layer };
            copy.transform.position = position;
            copy.transform.forward = original.transform.forward;
            // The rotation argument is ignored, and MemberwiseClone leaves each copy sharing lists
            // and other reference fields with the original, where Unity gives a clone its own
            // copies of serialized data.
            List<Component> copies = original.m_components.Where(c => !(c is Transform)).Select(c => copy.Attach(c.Copy())).ToList();
            foreach (Component c in copies) Component.Wake(c);
            return copy;
        }

        public static T[] FindObjectsOfType<T>() where T : Object =>
            Live.ToList().SelectMany(go => go.m_components.OfType<T>().Concat(new[] { go }.OfType<T>())).ToArray();
    }

    public class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        public int layer;
        public Transform transform { get; }

        public GameObject(string name)
        {
            this.name = name;
            transform = (Transform)Attach(new Transform());
            Live.Add(this);
        }

        public T AddComponent<T>() where T : Component => (T)Component.Wake(Attach(Activator.CreateInstance<T>()));

        public T GetComponent<T>() => m_components.OfType<T>().FirstOrDefault();

        internal Component Attach(Component component)
        {
            component.gameObject = this;
            m_components.Add(component);
            return component;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        internal Component Copy() => (Component)MemberwiseClone();

        // Runs the component's Awake, found on its own type or the nearest base that declares one.
        internal static Component Wake(Component component)
        {
            for (Type type = component.GetType(); type != null; type = type.BaseType)
            {
                MethodInfo awake = type.GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (awake == null) continue;
                try { awake.Invoke(component, null); }
                catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
                break;
            }
            return component;
        }
    }

    public class MonoBehaviour : Component { }

    public class Transform : Component
    {
        public Vector3 position;
        public Vector3 forward = Vector3.forward;
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => Activator.CreateInstance<T>();
    }
}
