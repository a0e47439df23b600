/*
 * Opens and closes a radial menu by playing forward or reverse animator clips. It also shows the
 * on or off button for sound and music to match PlayerStats. A small state machine makes
 * ToggleMenu wait while a transition runs, and any mouse press closes the open menu.
 */
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class RadialMenu : MonoBehaviour
{
    public GameObject m_SoundOnButton;
    public GameObject m_SoundOffButton;
    public GameObject m_MusicOnButton;
    public GameObject m_MusicOffButton;

    enum State
    {
        ST_IDLE,            // 0
        ST_TRANSITION,      // 1
    }

    private Animator m_Animator;
    private bool m_Active; 
    private State m_State;
    private float m_StateDuration;

    void Start()
    {
        Setup();
    }

    void Update()
    {
        // The timer stops at 1.05 seconds. A transition ends once it passes 0.67 seconds, and
        // ToggleMenu is accepted again after that.
        m_StateDuration = Mathf.Clamp(m_StateDuration + Time.deltaTime, 0.0f, 1.05F);

        if (m_State == State.ST_TRANSITION && m_StateDuration > 0.67f)
        {
            m_State = State.ST_IDLE;
        }

        // click anywhere to close the menu
        if (m_Active && Input.GetMouseButtonDown(0))
        {
            ForceToggleMenu();
        }
    }

    void OnEnable()
    {
        Setup();
    }

    void OnDisable()
    {

    }

    public void ToggleMenu()
    {
        if (m_State == State.ST_TRANSITION)
        {
            return;
        }
        ForceToggleMenu();
    }

    /// <summary>
    /// Skips the transition check, so it can reverse the menu mid-animation, and it restarts the
    /// transition timer.
    /// </summary>
    public void ForceToggleMenu()
    {
        m_Active = !m_Active;
        if (m_Animator)
        {
            m_Animator.Play(m_Active ? "RadialMenu" : "RadialMenuReverse");
        }
        m_State = State.ST_TRANSITION;
        m_StateDuration = 0.0f;
    }

    /// <summary>
    /// Runs on Start and on every enable, so the menu comes back closed, with the reverse clip
    /// jumped to its end.
    /// </summary>
    void Setup()
    {
        m_Active = false;
        m_Animator = GetComponent<Animator>();
        if (m_Animator)
        {
            m_Animator.Play("RadialMenuReverse", 0, 1f);
        }

        if (m_SoundOnButton)
        {
            m_SoundOnButton.SetActive(PlayerStats.Instance.SoundEnabled);
        }
        if (m_SoundOffButton)
        {
            m_SoundOffButton.SetActive(!PlayerStats.Instance.SoundEnabled);
        }

        if (m_MusicOnButton)
        {
            m_MusicOnButton.SetActive(PlayerStats.Instance.MusicEnabled);
        }
        if (m_MusicOffButton)
        {
            m_MusicOffButton.SetActive(!PlayerStats.Instance.MusicEnabled);
        }
    }
}
