using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class InertProgressBar : MonoBehaviour
{
	float m_TimeStep = 1.0f / 60;
	Image m_Image;

	float m_TargetValue = -1;
	float m_AccumDt = 0;

	public float CurrentValue { get; set; }

	public float TargetValue
	{
		get { return m_TargetValue; }
		set
		{
			// The first assignment, while the target is still -1, snaps the bar instead of
			// filling up from 0.
			if (m_TargetValue < 0)
			{
				CurrentValue = value;
				m_Image.fillAmount = value;
			}
			m_TargetValue = value;
		}
	}

	void Awake()
	{
		m_Image = GetComponent<Image>();
	}

	void Update()
	{
		m_AccumDt += Time.deltaTime;

		while (m_AccumDt >= m_TimeStep)
		{
			m_AccumDt -= m_TimeStep;
			LazyUpdate();
		}
	}

	void LazyUpdate()
	{
		float ease = 0.15f;
		float e_min = 0.001f;

		float d = TargetValue - CurrentValue;
		// Each 60 Hz step closes 15% of the gap; gaps below a thousandth of the bar jump to the
		// target.
		CurrentValue += Mathf.Abs(d) > e_min ? d * ease : d;

		m_Image.fillAmount = CurrentValue;
	}
}
