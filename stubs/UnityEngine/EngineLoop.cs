// Stand-in for the Unity engine's player loop and its per-frame state: EngineLoop (the host's entry: Frame, Reset),
// lifecycle messages (Awake, OnEnable, Start, Update, OnDisable, OnDestroy found by reflection),
// coroutines (Coroutine, WaitForSeconds), Time, Screen, Input and KeyCode.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineLoop
    {
        internal static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        internal static readonly List<KeyValuePair<Object, double>> s_PendingDestroy = new List<KeyValuePair<Object, double>>();

        // One frame: time advances, pending Starts, Update of enabled MonoBehaviours on objects
        // active in the hierarchy, coroutines, the frame's Destroy calls, then the per-frame input is cleared.
        public static void Frame(float deltaTime)
        {
            Time.frameCount++;
            Time.deltaTime = deltaTime;
            Time.s_Time += deltaTime;

            List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
            foreach (GameObject root in GameObject.s_Roots.ToArray())
            {
                Collect(root, behaviours);
            }
            foreach (MonoBehaviour mb in behaviours)
            {
                StartIfPending(mb);
            }
            foreach (MonoBehaviour mb in behaviours)
            {
                if (StartIfPending(mb))
                {
                    Send(mb, Messages(mb).Update);
                }
            }

            foreach (Coroutine co in s_Coroutines.ToArray())
            {
                if (co.m_Done || co.m_LastStepFrame == Time.frameCount)
                {
                    continue;
                }
                GameObject go = co.m_Owner.m_GameObject;
                if (co.m_Owner.m_Destroyed || (go != null && !go.activeInHierarchy))
                {
                    co.m_Done = true;
                    continue;
                }
                if (co.m_ResumeTime > Time.s_Time)
                {
                    continue;
                }
                co.Step();
            }
            s_Coroutines.RemoveAll(co => co.m_Done);

            for (int i = 0; i < s_PendingDestroy.Count; )
            {
                KeyValuePair<Object, double> entry = s_PendingDestroy[i];
                if (entry.Value <= Time.s_Time)
                {
                    s_PendingDestroy.RemoveAt(i);
                    Object.DestroyImmediate(entry.Key);
                }
                else
                {
                    ++i;
                }
            }

            Input.EndFrame();
        }

        // A fresh engine: every scene object destroyed (OnDisable/OnDestroy run), coroutines dropped,
        // Time, Input, Camera.main, Social and Application stand-in state back to their defaults.
        public static void Reset()
        {
            foreach (GameObject root in GameObject.s_Roots.ToArray())
            {
                Object.DestroyImmediate(root);
            }
            GameObject.s_Roots.Clear();
            s_PendingDestroy.Clear();
            s_Coroutines.Clear();
            Time.frameCount = 0;
            Time.deltaTime = 0;
            Time.s_Time = 0;
            Input.Reset();
            Camera.s_Main = null;
            Social.Reset();
            Application.QuitRequested = false;
        }

        static void Collect(GameObject go, List<MonoBehaviour> list)
        {
            if (!go.m_ActiveSelf)
            {
                return;
            }
            foreach (Component c in go.m_Components)
            {
                if (c is MonoBehaviour mb)
                {
                    list.Add(mb);
                }
            }
            foreach (Transform child in go.m_Transform.m_Children)
            {
                Collect(child.m_GameObject, list);
            }
        }

        // True when the behaviour may run this frame (alive, enabled, active); runs its Start once first.
        static bool StartIfPending(MonoBehaviour mb)
        {
            if (mb.m_Destroyed || !mb.m_Awoken || !mb.m_Enabled || !mb.m_GameObject.activeInHierarchy)
            {
                return false;
            }
            if (!mb.m_Started)
            {
                mb.m_Started = true;
                Send(mb, Messages(mb).Start);
            }
            return !mb.m_Destroyed && mb.m_Enabled && mb.m_GameObject.activeInHierarchy;
        }

        // ---- activation ----

        internal static void HierarchyActivityChanged(GameObject go, bool wasActive)
        {
            bool now = go.activeInHierarchy;
            if (now && !wasActive)
            {
                Activate(go);
            }
            else if (!now && wasActive)
            {
                Deactivate(go);
            }
        }

        // go has just become active in the hierarchy: Awake (first time) then OnEnable, parent before children.
        internal static void Activate(GameObject go)
        {
            foreach (Component c in go.m_Components.ToArray())
            {
                if (c.m_GameObject == go)
                {
                    AwakeAndEnable(c);
                }
            }
            foreach (Transform child in go.m_Transform.m_Children.ToArray())
            {
                if (child.m_GameObject.m_ActiveSelf)
                {
                    Activate(child.m_GameObject);
                }
            }
        }

        internal static void AwakeAndEnable(Component c)
        {
            if (c.m_Destroyed || !c.m_GameObject.activeInHierarchy)
            {
                return;
            }
            if (!c.m_Awoken)
            {
                c.m_Awoken = true;
                if (c is MonoBehaviour mb)
                {
                    Send(mb, Messages(mb).Awake);
                }
            }
            if (c is Behaviour b && b.m_Enabled && !b.m_EnableSent && !b.m_Destroyed && b.m_GameObject.activeInHierarchy)
            {
                b.m_EnableSent = true;
                Send(b, Messages(b).OnEnable);
            }
        }

        // go has just become inactive in the hierarchy: OnDisable, and its MonoBehaviours' coroutines stop.
        internal static void Deactivate(GameObject go)
        {
            foreach (Component c in go.m_Components.ToArray())
            {
                if (c is Behaviour b && b.m_EnableSent)
                {
                    b.m_EnableSent = false;
                    Send(b, Messages(b).OnDisable);
                }
                if (c is MonoBehaviour mb)
                {
                    StopCoroutines(mb);
                }
            }
            foreach (Transform child in go.m_Transform.m_Children.ToArray())
            {
                if (child.m_GameObject.m_ActiveSelf)
                {
                    Deactivate(child.m_GameObject);
                }
            }
        }

        internal static void StopCoroutines(MonoBehaviour mb)
        {
            foreach (Coroutine co in s_Coroutines)
            {
                if (co.m_Owner == (object)mb)
                {
                    co.m_Done = true;
                }
            }
        }

        // ---- messages ----

        internal sealed class MessageSet
        {
            /// <summary>
            /// Only these six messages are looked up, so others that Unity sends, such as
            /// FixedUpdate, LateUpdate or OnApplicationPause, never reach a script here.
            /// </summary>
            public MethodInfo Awake, OnEnable, Start, Update, OnDisable, OnDestroy;
        }

        static readonly Dictionary<Type, MessageSet> s_Messages = new Dictionary<Type, MessageSet>();
        static readonly MessageSet s_NoMessages = new MessageSet();

        internal static MessageSet Messages(Behaviour b)
        {
            Type type = b.GetType();
            if (!(b is MonoBehaviour))
            {
                return s_NoMessages;
            }
            if (!s_Messages.TryGetValue(type, out MessageSet set))
            {
                set = new MessageSet
                {
                    Awake = Find(type, "Awake"),
                    OnEnable = Find(type, "OnEnable"),
                    Start = Find(type, "Start"),
                    Update = Find(type, "Update"),
                    OnDisable = Find(type, "OnDisable"),
                    OnDestroy = Find(type, "OnDestroy"),
                };
                s_Messages[type] = set;
            }
            return set;
        }

        static MethodInfo Find(Type type, string name)
        {
            for (Type t = type; t != typeof(MonoBehaviour); t = t.BaseType)
            {
                MethodInfo m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m != null)
                {
                    return m;
                }
            }
            return null;
        }

        // As in Unity, an exception thrown by a message is logged and the loop goes on.
        internal static void Send(Behaviour b, MethodInfo message)
        {
            if (message == null)
            {
                return;
            }
            try
            {
                object result = message.Invoke(b, null);
                // Here a coroutine starts for any message that returns an IEnumerator, whereas
                // Unity lets only some messages, Start among them, run as coroutines, and never
                // Awake or Update.
                if (result is IEnumerator routine && b is MonoBehaviour mb)
                {
                    mb.StartCoroutine(routine);   // an IEnumerator Start runs as a coroutine
                }
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }
    }

    public sealed class WaitForSeconds
    {
        internal readonly float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    // A running coroutine: a stack of enumerators (nested IEnumerators run inside their parent).
    internal sealed class Coroutine
    {
        internal readonly MonoBehaviour m_Owner;
        readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal bool m_Done;
        internal double m_ResumeTime;
        internal int m_LastStepFrame = -1;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            m_Owner = owner;
            m_Stack.Push(routine);
        }

        internal void Step()
        {
            m_LastStepFrame = Time.frameCount;
            while (!m_Done)
            {
                IEnumerator top = m_Stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    m_Done = true;
                    return;
                }
                if (m_Done)
                {
                    return;
                }
                if (!more)
                {
                    m_Stack.Pop();
                    m_Done = m_Stack.Count == 0;
                    continue;
                }
                object current = top.Current;
                if (current is IEnumerator nested)
                {
                    m_Stack.Push(nested);
                    continue;
                }
                if (current is WaitForSeconds wait)
                {
                    m_ResumeTime = Time.s_Time + wait.m_Seconds;
                }
                // Unity also waits on other yield instructions, such as a started Coroutine or
                // WaitForEndOfFrame; here each of them just passes one frame.
                return;   // null and anything else: the next frame
            }
        }
    }

    public static class Time
    {
        /// <summary>
        /// Coroutine waits and delayed Destroy calls are measured on this clock; Unity exposes its
        /// clock as Time.time, but here it is not public.
        /// </summary>
        internal static double s_Time;

        public static float deltaTime { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    // Screen size in pixels: 1536x2048, portrait.
    public static class Screen
    {
        /// <summary>
        /// These sizes are fixed whatever the window; Unity reports the current window or device
        /// resolution.
        /// </summary>
        public static int width => 1536;
        public static int height => 2048;
    }

    public enum KeyCode
    {
        /// <summary>
        /// Only Escape is defined here, with the same value as in Unity, whose KeyCode covers the
        /// whole keyboard and mouse.
        /// </summary>
        Escape = 27,
    }

    // Input as the host feeds it: the Set* calls hold for the next frame only; mousePosition stays until changed.
    public static class Input
    {
        static readonly HashSet<KeyCode> s_KeysUp = new HashSet<KeyCode>();
        static readonly bool[] s_MouseDown = new bool[3];
        static readonly bool[] s_MouseUp = new bool[3];

        public static Vector3 mousePosition { get; set; }

        public static bool GetKeyUp(KeyCode key) => s_KeysUp.Contains(key);
        public static bool GetMouseButtonDown(int button) => s_MouseDown[button];
        public static bool GetMouseButtonUp(int button) => s_MouseUp[button];

        public static void SetKeyUp(KeyCode key) { s_KeysUp.Add(key); }
        public static void SetMouseButtonDown(int button) { s_MouseDown[button] = true; }
        public static void SetMouseButtonUp(int button) { s_MouseUp[button] = true; }

        internal static void EndFrame()
        {
            s_KeysUp.Clear();
            Array.Clear(s_MouseDown, 0, 3);
            Array.Clear(s_MouseUp, 0, 3);
        }

        internal static void Reset()
        {
            EndFrame();
            mousePosition = Vector3.zero;
        }
    }
}
