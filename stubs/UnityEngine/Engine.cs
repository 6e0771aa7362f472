// Stand-in for the game engine (not the engine itself): the scene, the life-cycle calls, the
// coroutines and the frame step that the example and the tests drive.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> s_roots = new List<GameObject>();
        internal static readonly List<Object> s_toDestroy = new List<Object>();
        internal static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        internal static int s_frame;

        /// <summary>One frame of dt seconds: Starts, Updates, coroutines, then the destroys.</summary>
        public static void Step(float dt = 0.02f)
        {
            // Only Start, Update and coroutines run in a frame here; there is no FixedUpdate or
            // LateUpdate as in Unity, and fixedDeltaTime is never used.
            s_frame++;
            Time.deltaTime = dt * Time.timeScale;
            Time.time += Time.deltaTime;
            bool started = true;
            while (started)
            {
                started = false;
                foreach (Behaviour behaviour in Behaviours().Where(b => !b.m_started && b.m_awoken && b.isActiveAndEnabled).ToList())
                {
                    if (!behaviour.m_destroyed && !behaviour.m_started && behaviour.isActiveAndEnabled && !PendingDestroy(behaviour))
                    {
                        behaviour.m_started = true;
                        Lifecycle.Send(behaviour, "Start");
                        started = true;
                    }
                }
            }
            foreach (Behaviour behaviour in Behaviours().Where(b => b.m_started).ToList())
            {
                if (!behaviour.m_destroyed && behaviour.isActiveAndEnabled)
                {
                    Lifecycle.Send(behaviour, "Update");
                }
            }
            foreach (Coroutine coroutine in s_coroutines.ToList())
            {
                if (s_coroutines.Contains(coroutine) && coroutine.m_resumeFrame <= s_frame && Time.time + 0.0001f >= coroutine.m_resumeAt)
                {
                    Advance(coroutine);
                }
            }
            while (s_toDestroy.Count > 0)
            {
                List<Object> batch = s_toDestroy.ToList();
                s_toDestroy.Clear();
                batch.ForEach(DestroyNow);
            }
        }

        /// <summary>Steps frames for the given simulated seconds.</summary>
        public static void Run(float seconds, float dt = 0.02f)
        {
            for (float t = 0; t < seconds - 0.0001f; t += dt)
            {
                Step(dt);
            }
        }

        /// <summary>Destroys the whole scene and restarts the clock.</summary>
        public static void Reset()
        {
            foreach (GameObject root in s_roots.ToList())
            {
                try { DestroyNow(root); } catch (Exception) { }
            }
            s_roots.Clear();
            s_toDestroy.Clear();
            s_coroutines.Clear();
            s_frame = 0;
            Time.time = 0;
            Time.timeScale = 1;
        }

        /// <summary>The active objects under the canvas, with their texts, pictures and animator states.</summary>
        public static string PrintScreen()
        {
            StringBuilder text = new StringBuilder();
            foreach (GameObject root in s_roots.Where(r => r.activeSelf && r.GetComponent<Canvas>() != null))
            {
                Print(root, 0, text);
            }
            return text.ToString();
        }

        private static void Print(GameObject go, int depth, StringBuilder text)
        {
            text.Append(new string(' ', depth * 2)).Append(go.name);
            foreach (Component component in go.m_components)
            {
                string description = component.GetType().Assembly == typeof(Engine).Assembly ? component.Describe() : "{" + component.GetType().Name + "}";
                if (description != null)
                {
                    text.Append(' ').Append(description);
                }
            }
            text.AppendLine();
            foreach (Transform child in go.transform.m_children.Where(c => c.gameObject.activeSelf))
            {
                Print(child.gameObject, depth + 1, text);
            }
        }

        /// <summary>An object destroyed before its first frame gets no Start.</summary>
        private static bool PendingDestroy(Component component)
        {
            for (Transform t = component.transform; t != null; t = t.m_parent)
            {
                if (s_toDestroy.Contains(t.gameObject))
                {
                    return true;
                }
            }
            return s_toDestroy.Contains(component);
        }

        /// <summary>A live object by its name, active or not.</summary>
        public static GameObject FindByName(string name)
        {
            return s_roots.ToList().SelectMany(Tree).FirstOrDefault(go => go.name == name);
        }

        internal static IEnumerable<GameObject> Tree(GameObject go)
        {
            yield return go;
            foreach (Transform child in go.transform.m_children.ToList())
            {
                foreach (GameObject inner in Tree(child.gameObject))
                {
                    yield return inner;
                }
            }
        }

        private static IEnumerable<Behaviour> Behaviours()
        {
            return s_roots.ToList().SelectMany(Tree).SelectMany(go => go.m_components.OfType<Behaviour>());
        }

        internal static Object Find(Type type)
        {
            return s_roots.ToList().SelectMany(Tree).Where(go => go.activeInHierarchy && !go.m_destroyed)
                .Select(go => go.GetComponent(type)).FirstOrDefault(c => c != null);
        }

        internal static Component Attach(GameObject go, Type type)
        {
            Component component = (Component) Activator.CreateInstance(type, true);
            component.m_gameObject = go;
            go.m_components.Add(component);
            return component;
        }

        /// <summary>Awake on first activation, then OnEnable.</summary>
        internal static void Enable(Behaviour behaviour)
        {
            if (!behaviour.m_awoken)
            {
                behaviour.m_awoken = true;
                Lifecycle.Send(behaviour, "Awake");
            }
            if (behaviour.enabled && !behaviour.m_destroyed && behaviour.gameObject.activeInHierarchy)
            {
                Lifecycle.Send(behaviour, "OnEnable");
            }
        }

        internal static void ActivationChanged(GameObject go, bool active)
        {
            foreach (Component component in go.m_components.ToList())
            {
                if (component is Behaviour behaviour)
                {
                    if (active)
                    {
                        Enable(behaviour);
                    }
                    else if (behaviour.m_awoken && behaviour.enabled)
                    {
                        Lifecycle.Send(behaviour, "OnDisable");
                    }
                }
            }
            if (!active)
            {
                s_coroutines.RemoveAll(c => c.m_owner.gameObject == go);
            }
            foreach (Transform child in go.transform.m_children.ToList())
            {
                if (child.gameObject.activeSelf)
                {
                    ActivationChanged(child.gameObject, active);
                }
            }
        }

        internal static void Advance(Coroutine coroutine)
        {
            s_coroutines.Remove(coroutine);
            if (coroutine.m_owner.m_destroyed || !coroutine.m_owner.gameObject.activeInHierarchy || !coroutine.m_routine.MoveNext())
            {
                return;
            }
            // Any yielded value other than WaitForSeconds, a nested Coroutine included, resumes on
            // the next frame, while Unity waits for a nested coroutine to finish.
            WaitForSeconds wait = coroutine.m_routine.Current as WaitForSeconds;
            coroutine.m_resumeAt = wait != null ? Time.time + wait.m_seconds : 0;
            coroutine.m_resumeFrame = s_frame + 1;
            s_coroutines.Add(coroutine);
        }

        private static void DestroyNow(Object obj)
        {
            if (obj.m_destroyed)
            {
                return;
            }
            GameObject go = obj as GameObject;
            if (go is null && !(obj is Component))
            {
                obj.m_destroyed = true;
                return;
            }
            List<Component> components = !(go is null) ? Tree(go).SelectMany(g => g.m_components).ToList() : new List<Component> { obj as Component };
            bool active = !(go is null) ? go.activeInHierarchy : obj is Component c && c.gameObject.activeInHierarchy;
            foreach (Behaviour behaviour in components.OfType<Behaviour>().Where(b => b.m_awoken).ToList())
            {
                if (active && behaviour.enabled && behaviour.gameObject.activeInHierarchy)
                {
                    Lifecycle.Send(behaviour, "OnDisable");
                }
                Lifecycle.Send(behaviour, "OnDestroy");
            }
            obj.m_destroyed = true;
            foreach (Component component in components)
            {
                component.m_destroyed = true;
                s_coroutines.RemoveAll(co => ReferenceEquals(co.m_owner, component));
            }
            if (!(go is null))
            {
                foreach (GameObject inner in Tree(go))
                {
                    inner.m_destroyed = true;
                }
                if (go.transform.m_parent != null)
                {
                    go.transform.m_parent.m_children.Remove(go.transform);
                }
                s_roots.Remove(go);
            }
            else if (obj is Component component)
            {
                component.gameObject.m_components.Remove(component);
            }
        }

        /// <summary>Copies a tree: public and [SerializeField] fields, with references into the tree remapped.</summary>
        internal static GameObject Clone(GameObject source, Transform parent)
        {
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject root = CopyTree(source, map);
            foreach (KeyValuePair<Object, Object> pair in map.Where(p => p.Key is Component && !(p.Key is Transform)))
            {
                for (Type t = pair.Key.GetType(); t != typeof(Component); t = t.BaseType)
                {
                    foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if ((field.IsPublic || field.IsDefined(typeof(SerializeField))) && !field.IsInitOnly && !field.IsDefined(typeof(NonSerializedAttribute)))
                        {
                            // Values that are neither engine objects, arrays nor generic lists are
                            // assigned by reference, so an instance of a plain class is shared
                            // with the original, while Unity gives each copy its own instance of a
                            // serializable class.
                            field.SetValue(pair.Value, Remap(field.GetValue(pair.Key), map));
                        }
                    }
                }
            }
            foreach (GameObject go in Tree(root))
            {
                go.m_isAsset = false;
            }
            if (parent != null)
            {
                root.transform.m_parent = parent;
                parent.m_children.Add(root.transform);
            }
            else
            {
                s_roots.Add(root);
            }
            if (root.activeInHierarchy)
            {
                ActivationChanged(root, true);
            }
            return root;
        }

        private static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map)
        {
            // Copies keep the source's name; Unity adds a (Clone) suffix to the name of the copied
            // root.
            GameObject copy = new GameObject(source.name, true);
            copy.m_activeSelf = source.m_activeSelf;
            map[source] = copy;
            map[source.transform] = copy.transform;
            foreach (Component component in source.m_components.Where(c => !(c is Transform)))
            {
                map[component] = Attach(copy, component.GetType());
            }
            foreach (Transform child in source.transform.m_children)
            {
                Transform childCopy = CopyTree(child.gameObject, map).transform;
                childCopy.m_parent = copy.transform;
                copy.transform.m_children.Add(childCopy);
            }
            return copy;
        }

        private static object Remap(object value, Dictionary<Object, Object> map)
        {
            if (value is Object obj)
            {
                return map.TryGetValue(obj, out Object mapped) ? mapped : obj;
            }
            if (value is Array array)
            {
                Array copy = (Array) array.Clone();
                for (int i = 0; i < copy.Length; i++)
                {
                    copy.SetValue(Remap(copy.GetValue(i), map), i);
                }
                return copy;
            }
            if (value is System.Collections.IList list && value.GetType().IsGenericType)
            {
                System.Collections.IList copy = (System.Collections.IList) Activator.CreateInstance(value.GetType());
                foreach (object item in list)
                {
                    copy.Add(Remap(item, map));
                }
                return copy;
            }
            return value;
        }
    }
}
