// Stand-in for the game engine (not the engine itself): objects, components and the scene tree,
// with only the members that the scripts call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    public class Object
    {
        internal bool m_destroyed;
        private string m_name;

        public virtual string name { get { return m_name; } set { m_name = value; } }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = ReferenceEquals(a, null) || a.m_destroyed;
            bool bNull = ReferenceEquals(b, null) || b.m_destroyed;
            if (aNull || bNull)
            {
                return aNull && bNull;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public override bool Equals(object other) { return other is Object o ? this == o : other == null && m_destroyed; }
        public override int GetHashCode() { return base.GetHashCode(); }
        public override string ToString() { return name; }

        /// <summary>A fresh copy of the original's tree, with references inside it pointing into the copy.</summary>
        public static T Instantiate<T>(T original) where T : Object { return Instantiate(original, null); }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            GameObject source = original as GameObject ?? ((Component) (Object) original).gameObject;
            GameObject copy = Engine.Clone(source, parent);
            if (original is GameObject)
            {
                return (T) (Object) copy;
            }
            return (T) (Object) copy.GetComponent(original.GetType());
        }

        /// <summary>Takes effect at the end of the frame.</summary>
        public static void Destroy(Object obj)
        {
            if (!ReferenceEquals(obj, null))
            {
                Engine.s_toDestroy.Add(obj);
            }
        }

        public static T FindObjectOfType<T>() where T : Object { return (T) Engine.Find(typeof(T)); }
    }

    public class ScriptableObject : Object { }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        internal bool m_activeSelf = true;
        internal bool m_isAsset;
        private readonly Transform m_transform;

        public GameObject(string name) : this(name, false) { }

        internal GameObject(string name, bool isAsset)
        {
            this.name = name;
            m_isAsset = isAsset;
            m_transform = new Transform();
            m_transform.m_gameObject = this;
            m_components.Add(m_transform);
            if (!isAsset)
            {
                Engine.s_roots.Add(this);
            }
        }

        public Transform transform { get { return m_transform; } }
        public bool activeSelf { get { return m_activeSelf; } }

        public bool activeInHierarchy
        {
            get { return m_activeSelf && (m_transform.parent == null || m_transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            if (value == m_activeSelf)
            {
                return;
            }
            bool wasActive = activeInHierarchy;
            m_activeSelf = value;
            if (!m_isAsset && wasActive != activeInHierarchy)
            {
                Engine.ActivationChanged(this, value);
            }
        }

        public T AddComponent<T>() where T : Component { return (T) AddComponent(typeof(T)); }

        public Component AddComponent(Type type)
        {
            Component component = Engine.Attach(this, type);
            if (!m_isAsset && activeInHierarchy && component is Behaviour behaviour)
            {
                Engine.Enable(behaviour);
            }
            return component;
        }

        public T GetComponent<T>() { return (T) (object) GetComponent(typeof(T)); }

        public Component GetComponent(Type type)
        {
            return m_components.Find(c => type.IsInstanceOfType(c) && !c.m_destroyed);
        }

        public T GetComponentInChildren<T>()
        {
            // Here the object itself is searched even when inactive, and children are tested only
            // by activeSelf; Unity returns a component only from an active GameObject.
            Component found = GetComponent(typeof(T));
            if (found != null)
            {
                return (T) (object) found;
            }
            foreach (Transform child in m_transform.m_children)
            {
                if (child.gameObject.m_activeSelf)
                {
                    T inChild = child.gameObject.GetComponentInChildren<T>();
                    if (inChild != null)
                    {
                        return inChild;
                    }
                }
            }
            return default(T);
        }
    }

    public class Component : Object
    {
        internal GameObject m_gameObject;

        public GameObject gameObject { get { return m_gameObject; } }
        public Transform transform { get { return m_gameObject.transform; } }
        public override string name { get { return m_gameObject.name; } set { m_gameObject.name = value; } }

        /// <summary>What the screen print shows of this component; null for nothing.</summary>
        internal virtual string Describe() { return null; }

        public T GetComponent<T>() { return m_gameObject.GetComponent<T>(); }
        public T GetComponentInChildren<T>() { return m_gameObject.GetComponentInChildren<T>(); }
    }

    public class Transform : Component
    {
        internal Transform m_parent;
        internal readonly List<Transform> m_children = new List<Transform>();

        public Transform parent { get { return m_parent; } }
        public int childCount { get { return m_children.Count; } }
        public Transform GetChild(int index) { return m_children[index]; }

        public void SetParent(Transform newParent)
        {
            bool wasActive = gameObject.activeInHierarchy;
            if (m_parent != null)
            {
                m_parent.m_children.Remove(this);
            }
            else
            {
                Engine.s_roots.Remove(gameObject);
            }
            m_parent = newParent;
            if (newParent != null)
            {
                newParent.m_children.Add(this);
            }
            else if (!gameObject.m_isAsset)
            {
                Engine.s_roots.Add(gameObject);
            }
            if (!gameObject.m_isAsset && wasActive != gameObject.activeInHierarchy)
            {
                Engine.ActivationChanged(gameObject, !wasActive);
            }
        }

        /// <summary>Clamped to the sibling range, as the engine does.</summary>
        public void SetSiblingIndex(int index)
        {
            List<Transform> siblings = m_parent != null ? m_parent.m_children : null;
            if (siblings == null)
            {
                // A root object returns here unmoved, while Unity reorders it among the scene's
                // root objects.
                return;
            }
            siblings.Remove(this);
            siblings.Insert(Math.Max(0, Math.Min(index, siblings.Count)), this);
        }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// Setting enabled here sends no OnEnable or OnDisable, unlike Unity, where the enabled
        /// property does; only activation and destruction send them.
        /// </summary>
        public bool enabled = true;
        internal bool m_awoken;
        internal bool m_started;

        public bool isActiveAndEnabled { get { return enabled && gameObject.activeInHierarchy; } }
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_seconds;
        public WaitForSeconds(float seconds) { m_seconds = seconds; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal IEnumerator m_routine;
        internal MonoBehaviour m_owner;
        internal float m_resumeAt;
        internal int m_resumeFrame;
    }

    public class MonoBehaviour : Behaviour
    {
        /// <summary>Runs to the first yield at once; the rest runs in the frame steps.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because " + name + " is inactive");
                return null;
            }
            Coroutine coroutine = new Coroutine { m_routine = routine, m_owner = this };
            Engine.Advance(coroutine);
            return coroutine;
        }

        public void StopCoroutine(Coroutine coroutine)
        {
            if (coroutine != null)
            {
                Engine.s_coroutines.Remove(coroutine);
            }
        }

        public void StopAllCoroutines()
        {
            Engine.s_coroutines.RemoveAll(c => c.m_owner == this);
        }
    }

    internal static class Lifecycle
    {
        private static readonly Dictionary<(Type, string), MethodInfo> s_methods = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>Calls a life-cycle message by name, as the engine does.</summary>
        internal static void Send(Component target, string message)
        {
            Type type = target.GetType();
            if (!s_methods.TryGetValue((type, message), out MethodInfo method))
            {
                for (Type t = type; t != null && method == null; t = t.BaseType)
                {
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }
                s_methods[(type, message)] = method;
            }
            if (method != null)
            {
                try
                {
                    // A Start or other message declared to return IEnumerator is only called, so
                    // its body never runs, whereas Unity runs it as a coroutine.
                    method.Invoke(target, null);
                }
                catch (TargetInvocationException e)
                {
                    // The exception reaches the caller and ends the current Step or SetActive,
                    // while Unity logs a message's exception and goes on with the other scripts.
                    System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                }
            }
        }
    }
}
