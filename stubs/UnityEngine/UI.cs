// Stand-in for the Unity engine's UI: UnityEvent (UnityEngine.Events), Text, Image, Button, ScrollRect,
// Scrollbar (UnityEngine.UI) and the event system's submit dispatch (UnityEngine.EventSystems).
// Nothing is laid out or drawn; the components keep the state the scripts set and read.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    [Serializable]
    public class UnityEvent
    {
        readonly List<UnityAction> m_Calls = new List<UnityAction>();

        public void AddListener(UnityAction call) { m_Calls.Add(call); }

        public void Invoke()
        {
            foreach (UnityAction call in m_Calls.ToArray())
            {
                call();
            }
        }
    }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        public virtual Color color { get; set; } = Color.white;
    }

    public class Text : Graphic
    {
        protected Text() { color = new Color(50f / 255f, 50f / 255f, 50f / 255f, 1f); }

        public virtual string text { get; set; } = "";
        public FontStyle fontStyle { get; set; } = FontStyle.Normal;
    }

    public class Image : Graphic
    {
        float m_FillAmount = 1.0f;

        protected Image() { }

        public Sprite sprite { get; set; }

        public float fillAmount
        {
            get => m_FillAmount;
            set => m_FillAmount = Mathf.Clamp01(value);
        }
    }

    public class Selectable : UIBehaviour
    {
        protected Selectable() { }

        public bool interactable { get; set; } = true;

        public virtual bool IsInteractable() => interactable;
    }

    // A submit invokes onClick when the button is active, enabled and interactable.
    public class Button : Selectable, ISubmitHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        protected Button() { }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        void Press()
        {
            if (IsActive() && IsInteractable())
            {
                onClick.Invoke();
            }
        }

        public virtual void OnSubmit(BaseEventData eventData) { Press(); }
    }

    // Scrolling is not simulated: scripts only turn it on and off (enabled).
    public class ScrollRect : UIBehaviour
    {
        protected ScrollRect() { }
    }

    public class Scrollbar : Selectable
    {
        float m_Value;

        protected Scrollbar() { }

        public float value
        {
            get => m_Value;
            set => m_Value = Mathf.Clamp01(value);
        }
    }
}

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive() => isActiveAndEnabled;
    }

    public interface ISubmitHandler
    {
        void OnSubmit(BaseEventData eventData);
    }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
    }

    // The scene's event system; the stand-in scene has none, so current is null.
    public class EventSystem : UIBehaviour
    {
        public static EventSystem current => null;

        protected EventSystem() { }
    }

    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        public static EventFunction<ISubmitHandler> submitHandler { get; } = (h, data) => h.OnSubmit(data);

        // Sends the event to every component of target that handles it (Behaviours only when active and
        // enabled); true if one did.
        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor)
        {
            if (target == null)
            {
                return false;
            }
            List<T> handlers = new List<T>();
            foreach (T h in target.GetComponents<T>())
            {
                if (!(h is Behaviour b) || b.isActiveAndEnabled)
                {
                    handlers.Add(h);
                }
            }
            foreach (T h in handlers)
            {
                functor(h, eventData);
            }
            return handlers.Count > 0;
        }
    }
}
