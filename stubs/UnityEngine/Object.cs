// Stand-in for the Unity engine's object model: Object (fake null, Destroy, Instantiate, FindObjectOfType),
// GameObject, Component, Behaviour, MonoBehaviour, Transform and RectTransform. No renderer, no physics.
// Destroy takes effect at the end of the current EngineLoop.Frame (Unity's timing; outside a frame: at the
// end of the next one); DestroyImmediate takes effect at once.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal string m_Name;
        internal bool m_Destroyed;

        /// <summary>
        /// name is read-only in this stub; Unity's Object.name can also be set.
        /// </summary>
        public string name => GetName();

        internal virtual string GetName() => m_Name;

        static bool IsNull(Object o)
        {
            return ReferenceEquals(o, null) || o.m_Destroyed;
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = IsNull(a), bNull = IsNull(b);
            if (aNull || bNull)
            {
                return aNull && bNull;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => !IsNull(o);

        public override bool Equals(object other)
        {
            if (other != null && !(other is Object))
            {
                return false;
            }
            return this == (Object)other;
        }

        public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);

        public override string ToString() { return string.Format("{0} ({1})", name, GetType().FullName); }

        // ---- Destroy ----

        public static void Destroy(Object obj)
        {
            if (!IsNull(obj))
            {
                EngineLoop.s_PendingDestroy.Add(new KeyValuePair<Object, double>(obj, Time.s_Time));
            }
        }

        public static void DestroyImmediate(Object obj)
        {
            if (IsNull(obj))
            {
                return;
            }
            if (obj is GameObject go)
            {
                if (go.activeInHierarchy)
                {
                    EngineLoop.Deactivate(go);
                }
                DestroyTree(go);
                Transform parent = go.m_Transform.m_Parent;
                if (parent != null)
                {
                    parent.m_Children.Remove(go.m_Transform);
                    go.m_Transform.m_Parent = null;
                }
                else
                {
                    GameObject.s_Roots.Remove(go);
                }
            }
            else if (obj is Transform)
            {
                Debug.LogError("Destroying the transform component is not permitted; destroy the GameObject instead");
            }
            else if (obj is Component c)
            {
                DestroyComponent(c);
                if (c.m_GameObject != null)
                {
                    c.m_GameObject.m_Components.Remove(c);
                }
            }
            else
            {
                obj.m_Destroyed = true;
            }
        }

        static void DestroyTree(GameObject go)
        {
            foreach (Component c in go.m_Components.ToArray())
            {
                DestroyComponent(c);
            }
            foreach (Transform child in go.m_Transform.m_Children.ToArray())
            {
                DestroyTree(child.m_GameObject);
            }
            go.m_Destroyed = true;
        }

        static void DestroyComponent(Component c)
        {
            if (c.m_Destroyed)
            {
                return;
            }
            if (c is Behaviour b && b.m_EnableSent)
            {
                b.m_EnableSent = false;
                EngineLoop.Send(b, EngineLoop.Messages(b).OnDisable);
            }
            if (c is MonoBehaviour mb)
            {
                if (mb.m_Awoken)
                {
                    EngineLoop.Send(mb, EngineLoop.Messages(mb).OnDestroy);
                }
                EngineLoop.StopCoroutines(mb);
            }
            c.m_Destroyed = true;
        }

        // ---- Find ----

        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));

        public static Object FindObjectOfType(Type type)
        {
            List<Object> found = FindAll(type);
            // Gives the first match in hierarchy order, roots first and then depth first. Unity
            // makes no promise about which of several matching objects it returns.
            return found.Count > 0 ? found[0] : null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object => FindAll(typeof(T)).ConvertAll(o => (T)o).ToArray();

        // Objects of the type, and components on objects, active in the hierarchy, in hierarchy order.
        static List<Object> FindAll(Type type)
        {
            List<Object> found = new List<Object>();
            foreach (GameObject root in GameObject.s_Roots)
            {
                FindIn(root, type, found);
            }
            return found;
        }

        static void FindIn(GameObject go, Type type, List<Object> found)
        {
            if (!go.m_ActiveSelf || go.m_Destroyed)
            {
                return;
            }
            if (type.IsInstanceOfType(go))
            {
                found.Add(go);
            }
            found.AddRange(go.m_Components.FindAll(c => type.IsInstanceOfType(c) && !c.m_Destroyed));
            foreach (Transform child in go.m_Transform.m_Children)
            {
                FindIn(child.m_GameObject, type, found);
            }
        }

        // ---- Instantiate ----

        public static T Instantiate<T>(T original) where T : Object => (T)Clone(original);

        static Object Clone(Object original)
        {
            GameObject src = original as GameObject ?? (original as Component)?.m_GameObject;
            if (src == null)
            {
                Object plain = (Object)original.MemberwiseClone();
                plain.m_Name = original.m_Name + "(Clone)";
                return plain;
            }
            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject copy = CloneTree(src, map);
            copy.m_Name = src.m_Name + "(Clone)";
            foreach (Object o in map.Values)
            {
                if (o is Component c && !(c is Transform))
                {
                    RemapFields(c, map);
                }
            }
            GameObject.s_Roots.Add(copy);
            copy.m_Transform.m_LocalPosition = src.m_Transform.position;
            if (copy.activeInHierarchy)
            {
                EngineLoop.Activate(copy);
            }
            return map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
        {
            GameObject dst = new GameObject(src.m_Name, false);
            dst.m_ActiveSelf = src.m_ActiveSelf;
            map[src] = dst;
            foreach (Component c in src.m_Components)
            {
                Component cc = (Component)c.MemberwiseClone();
                cc.m_GameObject = dst;
                cc.m_Awoken = false;
                cc.m_Started = false;
                if (cc is Behaviour b)
                {
                    b.m_EnableSent = false;
                }
                if (cc is Transform t)
                {
                    t.m_Parent = null;
                    t.m_Children = new List<Transform>();
                    dst.m_Transform = t;
                }
                dst.m_Components.Add(cc);
                map[c] = cc;
            }
            foreach (Transform child in src.m_Transform.m_Children)
            {
                GameObject cc = CloneTree(child.m_GameObject, map);
                cc.m_Transform.m_Parent = dst.m_Transform;
                dst.m_Transform.m_Children.Add(cc.m_Transform);
            }
            return dst;
        }

        // References into the cloned tree point at the clones; lists and arrays are copied; UnityEvents start empty.
        static void RemapFields(Component c, Dictionary<Object, Object> map)
        {
            for (Type type = c.GetType(); type != typeof(Component); type = type.BaseType)
            {
                foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    object value = f.GetValue(c);
                    if (value is Object o)
                    {
                        if (map.TryGetValue(o, out Object mapped))
                        {
                            f.SetValue(c, mapped);
                        }
                    }
                    else if (value is Events.UnityEvent)
                    {
                        f.SetValue(c, Activator.CreateInstance(value.GetType()));
                    }
                    else if (value is Array array)
                    {
                        Array copy = (Array)array.Clone();
                        for (int i = 0; i < copy.Length; ++i)
                        {
                            copy.SetValue(Remap(copy.GetValue(i), map), i);
                        }
                        f.SetValue(c, copy);
                    }
                    else if (value is IList list && value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>))
                    {
                        IList copy = (IList)Activator.CreateInstance(value.GetType());
                        foreach (object item in list)
                        {
                            copy.Add(Remap(item, map));
                        }
                        f.SetValue(c, copy);
                    }
                }
            }
        }

        static object Remap(object item, Dictionary<Object, Object> map)
        {
            return item is Object o && map.TryGetValue(o, out Object mapped) ? mapped : item;
        }
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> s_Roots = new List<GameObject>();

        internal readonly List<Component> m_Components = new List<Component>();
        internal Transform m_Transform;
        internal bool m_ActiveSelf = true;

        public GameObject(string name) : this(name, true) { }

        internal GameObject(string name, bool joinScene)
        {
            m_Name = name;
            if (joinScene)
            {
                m_Transform = new Transform();
                m_Transform.m_GameObject = this;
                m_Components.Add(m_Transform);
                s_Roots.Add(this);
            }
        }

        public Transform transform => m_Transform;
        public bool activeSelf => m_ActiveSelf;

        public bool activeInHierarchy
        {
            get { return m_ActiveSelf && (m_Transform.m_Parent == null || m_Transform.m_Parent.m_GameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value)
            {
                return;
            }
            bool was = activeInHierarchy;
            m_ActiveSelf = value;
            EngineLoop.HierarchyActivityChanged(this, was);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type componentType)
        {
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                if (componentType == typeof(RectTransform) && !(m_Transform is RectTransform))
                {
                    ReplaceTransform(new RectTransform());
                    return m_Transform;
                }
                return componentType.IsInstanceOfType(m_Transform) ? m_Transform : null;
            }
            foreach (RequireComponent rc in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (GetComponent(rc.m_Type) == null)
                {
                    AddComponent(rc.m_Type);
                }
            }
            Component c = (Component)Activator.CreateInstance(componentType, true);
            c.m_GameObject = this;
            m_Components.Add(c);
            if (activeInHierarchy)
            {
                EngineLoop.AwakeAndEnable(c);
            }
            return c;
        }

        void ReplaceTransform(Transform t)
        {
            Transform old = m_Transform;
            t.m_GameObject = this;
            t.m_Parent = old.m_Parent;
            t.m_Children = old.m_Children;
            t.m_LocalPosition = old.m_LocalPosition;
            t.m_LocalScale = old.m_LocalScale;
            t.m_Awoken = old.m_Awoken;
            foreach (Transform child in t.m_Children)
            {
                child.m_Parent = t;
            }
            if (t.m_Parent != null)
            {
                t.m_Parent.m_Children[t.m_Parent.m_Children.IndexOf(old)] = t;
            }
            m_Components[m_Components.IndexOf(old)] = t;
            m_Transform = t;
            old.m_Destroyed = true;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in m_Components)
            {
                if (c is T t && !c.m_Destroyed)
                {
                    return t;
                }
            }
            return default(T);
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in m_Components)
            {
                if (type.IsInstanceOfType(c) && !c.m_Destroyed)
                {
                    return c;
                }
            }
            return null;
        }

        public T[] GetComponents<T>()
        {
            List<T> found = new List<T>();
            foreach (Component c in m_Components)
            {
                if (c is T t && !c.m_Destroyed)
                {
                    found.Add(t);
                }
            }
            return found.ToArray();
        }

    }

    public class Component : Object
    {
        internal GameObject m_GameObject;
        internal bool m_Awoken;
        internal bool m_Started;

        public GameObject gameObject => m_GameObject;
        public Transform transform => m_GameObject == null ? null : m_GameObject.m_Transform;

        internal override string GetName() => m_GameObject == null ? m_Name : m_GameObject.m_Name;

        public T GetComponent<T>() => m_GameObject == null ? default(T) : m_GameObject.GetComponent<T>();
    }

    public class Behaviour : Component
    {
        internal bool m_Enabled = true;
        internal bool m_EnableSent;   // OnEnable delivered, OnDisable not yet

        public bool enabled
        {
            get { return m_Enabled; }
            set
            {
                if (m_Enabled == value)
                {
                    return;
                }
                m_Enabled = value;
                if (m_GameObject != null && m_Awoken && m_GameObject.activeInHierarchy && !m_Destroyed)
                {
                    if (value)
                    {
                        EngineLoop.AwakeAndEnable(this);
                    }
                    else if (m_EnableSent)
                    {
                        m_EnableSent = false;
                        EngineLoop.Send(this, EngineLoop.Messages(this).OnDisable);
                    }
                }
            }
        }

        public bool isActiveAndEnabled
        {
            get { return m_Enabled && m_GameObject != null && m_GameObject.activeInHierarchy && !m_Destroyed; }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        /// <summary>
        /// Returns nothing in this stub, whereas Unity's StartCoroutine returns a Coroutine handle.
        /// </summary>
        public void StartCoroutine(IEnumerator routine)
        {
            if (m_GameObject != null && !m_GameObject.activeInHierarchy)
            {
                Debug.LogError(string.Format("Coroutine couldn't be started because the game object '{0}' is inactive!", name));
                return;
            }
            Coroutine co = new Coroutine(this, routine);
            EngineLoop.s_Coroutines.Add(co);
            co.Step();
        }
    }

    public class Transform : Component
    {
        internal Transform m_Parent;
        internal List<Transform> m_Children = new List<Transform>();
        internal Vector3 m_LocalPosition;
        internal Vector3 m_LocalScale = Vector3.one;

        internal Transform() { }

        public Transform parent
        {
            get => m_Parent;
            set => SetParent(value, true);
        }

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == m_Parent)
            {
                return;
            }
            GameObject go = m_GameObject;
            bool was = go.activeInHierarchy;
            Vector3 world = position;
            if (m_Parent != null)
            {
                m_Parent.m_Children.Remove(this);
            }
            else
            {
                GameObject.s_Roots.Remove(go);
            }
            m_Parent = p;
            if (p != null)
            {
                p.m_Children.Add(this);
            }
            else
            {
                GameObject.s_Roots.Add(go);
            }
            if (worldPositionStays)
            {
                position = world;
            }
            EngineLoop.HierarchyActivityChanged(go, was);
        }

        public int childCount => m_Children.Count;
        public Transform GetChild(int index) => m_Children[index];
        // Path of child names separated by '/', each step among the direct children (inactive ones too).
        public Transform Find(string path)
        {
            Transform current = this;
            foreach (string part in path.Split('/'))
            {
                Transform next = null;
                foreach (Transform child in current.m_Children)
                {
                    if (child.m_GameObject.m_Name == part)
                    {
                        next = child;
                        break;
                    }
                }
                if (next == null)
                {
                    return null;
                }
                current = next;
            }
            return current;
        }

        public Transform FindChild(string path) => Find(path);

        // World position is the parent's world position plus the local position (no rotation or scale).
        public Vector3 position
        {
            get => m_Parent == null ? m_LocalPosition : m_Parent.position + m_LocalPosition;
            set => m_LocalPosition = m_Parent == null ? value : value - m_Parent.position;
        }

        public Vector3 localPosition
        {
            get => m_LocalPosition;
            set => m_LocalPosition = value;
        }

        public Vector3 localScale
        {
            get => m_LocalScale;
            set => m_LocalScale = value;
        }
    }

    public sealed class RectTransform : Transform
    {
        internal RectTransform() { }

        // Anchors stand in as the parent's pivot, so the anchored position is the local x/y.
        public Vector2 anchoredPosition
        {
            // Set-only in this stub; Unity's anchoredPosition can also be read.
            set => m_LocalPosition = new Vector3(value.x, value.y, m_LocalPosition.z);
        }
    }
}
