/*
 * Keeps an AudioSource's volume in line with the player's sound and music settings. Sound sources
 * snap between their starting volume and silence, music sources fade toward the target, and a
 * static pause flag mutes every instance.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class AudioVolumeController : MonoBehaviour
{
    public enum Type { T_SOUND, T_MUSIC }
    private AudioSource m_AudioSource;
    private float m_OriginVolume = 1.0f;
    public Type m_Type;

    static bool m_Paused = false;

    void Awake()
    {
        m_AudioSource = gameObject.GetComponent<AudioSource>();
        m_OriginVolume = m_AudioSource.volume;
    }

    void OnEnable()
    {
        if (m_Type == Type.T_MUSIC)
        {
            // Music restarts silent on enable so it fades in.
            m_AudioSource.volume = 0.0f;
        }
    }

    public static void PauseAudio()
    {
        m_Paused = true;
    }

    public static void ResumeAudio()
    {
        m_Paused = false;
    }

    void Update()
    {
        if (m_Paused)
        {
            m_AudioSource.volume = 0.0f;
            return;
        }

        if (!PlayerStats.IsInitialized())
        {
            return;
        }

        if (m_Type == Type.T_SOUND)
        {
            m_AudioSource.volume = (PlayerStats.Instance.SoundEnabled ? m_OriginVolume : 0.0f);
        }
        else
        {
            float desiredVolume = (PlayerStats.Instance.MusicEnabled ? m_OriginVolume : 0.0f);
            // Each frame closes the gap by a deltaTime fraction: at 60 fps, going from 0 toward 1,
            // the first step is about 0.017.
            m_AudioSource.volume += (desiredVolume - m_AudioSource.volume) * Time.deltaTime;
        }
    }
}
