/*
 * Pulses a UI Image or Text colour, the object's scale, or both, between a normal and a highlight
 * value along a sine curve. Playback follows the m_Play flag, which Update turns into Play or
 * Stop, or direct calls to Play, Stop or SetPlay, which keep that flag in step. Start records the
 * initial colour and scale so that Stop can put them back.
 */
using UnityEngine;
using UnityEngine.UI;

public class PulseAnimator : MonoBehaviour
{
    public enum Target
    {
        Image,
        Text
    }

    public enum Type
    {
        Color,
        Scale
    }

    public bool m_Play = false;
    public Target m_Target;

    [Header("General")]
    public float m_Speed = 1.0f;
    /// <summary>
    /// Seconds before the pulse stops by itself; zero or a negative value means it runs until
    /// stopped.
    /// </summary>
    public float m_Duration = -1.0f;
    public float m_WeightCoeff = 1.0f;
    public float m_SpeedCoeff = 1.0f;

    [Header("Color")]
    public bool m_AnimateColor = true;
    public Color m_NormalColor = Color.white;
    public Color m_HighlightColor = Color.white;

    [Header("Scale")]
    public bool m_AnimateScale = false;
    public Vector3 m_NormalScale = Vector3.one;
    public Vector3 m_HighlightScale = Vector3.one;

    private bool m_Active = false;
    private float m_ElapsedTime = 0.0f;
    private Image m_Image;
    private Text m_Text;
    private Color m_ImageInitialColor;
    private Color m_TextInitialColor;
    private Transform m_Transform;
    private Vector3 m_InitialScale;

    void Start()
    {
        m_Image = gameObject.GetComponent<Image>();
        m_Text = gameObject.GetComponent<Text>();
        m_Transform = gameObject.transform;
        if (m_Image != null)
        {
            m_ImageInitialColor = m_Image.color;
        }
        if (m_Text != null)
        {
            m_TextInitialColor = m_Text.color;
        }
        m_InitialScale = m_Transform.localScale;
    }

    void Update()
    {
        // Comparing m_Play with m_Active means an outside change to m_Play starts or stops the
        // pulse on the next frame.
        if (m_Play && !m_Active)
        {
            Play();
        }
        if (!m_Play && m_Active)
        {
            Stop();
        }
        if (!m_Active)
        {
            return;
        }
        m_ElapsedTime += Time.deltaTime;
        UpdateAnimation();
        if (m_Duration > 0.0f && m_ElapsedTime >= m_Duration)
        {
            Stop();
        }
    }

    public void SetPlay(bool play)
    {
        if (play)
        {
            Play();
        }
        else
        {
            Stop();
        }
    }

    public void Play()
    {
        m_ElapsedTime = 0.0f;
        m_Active = true;
        m_Play = true;
    }

    public void Stop()
    {
        m_ElapsedTime = 0.0f;
        m_Active = false;
        m_Play = false;
        RestoreInitialState();
    }

    public void SetWeightCoeff(float weightCoeff)
    {
        m_WeightCoeff = weightCoeff;
    }

    private void UpdateAnimation()
    {
        // Let k = m_SpeedCoeff * m_Speed. Then t starts at 0, reaches m_WeightCoeff at 1/k seconds
        // and returns to 0 at 2/k, so k = 1 peaks at 1 s. Lerp clamps t to the range 0 to 1, so a
        // weight above 1 holds the highlight value longer.
        float duration = m_Duration > 0.0f ? Mathf.Clamp(m_ElapsedTime, 0.0f, m_Duration) : m_ElapsedTime;
        float t = m_WeightCoeff * (Mathf.Sin(m_SpeedCoeff * m_Speed * Mathf.PI * duration - Mathf.PI * 0.5f) * 0.5f + 0.5f);
        if (m_AnimateColor)
        {
            Color animatedColor = Color.Lerp(m_NormalColor, m_HighlightColor, t);
            if (m_Target == Target.Image && m_Image != null)
            {
                m_Image.color = animatedColor;
            }
            else if (m_Target == Target.Text && m_Text != null)
            {
                m_Text.color = animatedColor;
            }
        }
        if (m_AnimateScale)
        {
            Vector3 animatedScale = Vector3.Lerp(m_NormalScale, m_HighlightScale, t);
            transform.localScale = animatedScale;
        }
    }

    /// <summary>
    /// Only the channels enabled at this moment are restored, and colour only for the selected
    /// target.
    /// </summary>
    private void RestoreInitialState()
    {
        if (m_AnimateColor)
        {
            if (m_Target == Target.Image && m_Image != null)
            {
                m_Image.color = m_ImageInitialColor;
            }
            else if (m_Target == Target.Text && m_Text != null)
            {
                m_Text.color = m_TextInitialColor;
            }
        }
        if (m_AnimateScale)
        {
            transform.localScale = m_InitialScale;
        }
    }
}
