using UnityEngine;

/// <summary>
/// Screen shown over a state change. Enable shows it briefly; EnableStatic keeps it up until the
/// next Enable.
/// </summary>
public class TransitionScreen : MonoBehaviour
{
	public float m_Duration = 0.5f;

	private float m_TimeLeft = 0;
	private bool m_Static = false;

	public void Enable()
	{
		m_Static = false;
		m_TimeLeft = m_Duration;
		gameObject.SetActive(true);
	}

	public void EnableStatic()
	{
		m_Static = true;
		gameObject.SetActive(true);
	}

	void Update()
	{
		if (m_Static)
		{
			return;
		}

		m_TimeLeft -= Time.deltaTime;

		if (m_TimeLeft <= 0)
		{
			gameObject.SetActive(false);
		}
	}
}
