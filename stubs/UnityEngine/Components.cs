// Stand-in for the Unity engine's built-in components: Renderer, SpriteRenderer, Sprite (a named blank sprite),
// Animator (records the state it plays), AudioSource (volume only, no sound) and Camera (orthographic mapping
// between screen, viewport and world). Nothing is drawn or played.
using System;

namespace UnityEngine
{
    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public int sortingOrder { get; set; }
    }

    public sealed class SpriteRenderer : Renderer
    {
        internal SpriteRenderer() { }

        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public sealed class Sprite : Object
    {
        public Sprite(string name) { m_Name = name; }
    }

    // Records the state being played and its normalized time. With no clips, every state stands in as one
    // second long, so Update(dt) moves the normalized time by dt. The engine loop does not advance it.
    public sealed class Animator : Behaviour
    {
        internal Animator() { }

        public string CurrentState { get; private set; }
        public float NormalizedTime { get; private set; }
        public void Play(string stateName) { Play(stateName, -1, float.NegativeInfinity); }

        // As in Unity, NegativeInfinity keeps the time of a state already playing and restarts any other.
        public void Play(string stateName, int layer, float normalizedTime)
        {
            if (float.IsNegativeInfinity(normalizedTime))
            {
                normalizedTime = stateName == CurrentState ? NormalizedTime : 0.0f;
            }
            CurrentState = stateName;
            NormalizedTime = normalizedTime;
        }

        public void ForceStateNormalizedTime(float normalizedTime) { NormalizedTime = normalizedTime; }

        public void Update(float deltaTime) { NormalizedTime += deltaTime; }
    }

    public sealed class AudioSource : Behaviour
    {
        float m_Volume = 1.0f;

        internal AudioSource() { }

        public float volume
        {
            get => m_Volume;
            set => m_Volume = Mathf.Clamp01(value);
        }
    }

    // Orthographic: orthographicSize is half the view height in world units, the aspect follows Screen,
    // and the view is centred on the camera's position.
    public sealed class Camera : Behaviour
    {
        internal static Camera s_Main;

        internal Camera() { }

        // The camera the host set, else the first enabled camera on an object active in the hierarchy.
        public static Camera main
        {
            get
            {
                if (s_Main)
                {
                    return s_Main;
                }
                foreach (Camera c in FindObjectsOfType<Camera>())
                {
                    if (c.enabled)
                    {
                        return c;
                    }
                }
                return null;
            }
            set { s_Main = value; }
        }

        public float orthographicSize { get; } = 5.0f;
        public float aspect => (float)Screen.width / Screen.height;

        public Vector3 ViewportToWorldPoint(Vector3 p)
        {
            Vector3 c = transform.position;
            return new Vector3(c.x + (p.x - 0.5f) * 2 * orthographicSize * aspect, c.y + (p.y - 0.5f) * 2 * orthographicSize, c.z + p.z);
        }

        public Vector3 WorldToViewportPoint(Vector3 p)
        {
            Vector3 c = transform.position;
            return new Vector3((p.x - c.x) / (2 * orthographicSize * aspect) + 0.5f, (p.y - c.y) / (2 * orthographicSize) + 0.5f, p.z - c.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            return ViewportToWorldPoint(new Vector3(p.x / Screen.width, p.y / Screen.height, p.z));
        }

        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            Vector3 v = WorldToViewportPoint(p);
            return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
        }
    }
}
