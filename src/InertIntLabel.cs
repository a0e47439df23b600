/*
 * Shows an integer in the sibling Text, easing toward TargetValue in fixed 1/60-second steps
 * (several per frame if needed), so the speed does not depend on frame rate.
 */
using UnityEngine;

[RequireComponent(typeof(UnityEngine.UI.Text))]
public class InertIntLabel : MonoBehaviour {

    float m_TimeStep = 1.0f / 60;
    UnityEngine.UI.Text m_Text;

    int m_TargetValue = -1;
    float m_AccumDt = 0;
    int m_LastFormattedValue;

    public int CurrentValue { get; set; }

    public int TargetValue 
    {
        get { return m_TargetValue; }
        set 
        { 
            // The first assignment, while the target is still -1, jumps straight to the value
            // without animating.
            if (m_TargetValue < 0)
            {
                m_TargetValue = value;
                CurrentValue = value;
                if (m_Text != null)
                {
                    LazyUpdate();
                }
            }
            m_TargetValue = value;
        }
    }

    void Start()
    {
        m_Text = gameObject.GetComponent<UnityEngine.UI.Text>();
        CurrentValue = TargetValue;
        m_Text.text = m_LastFormattedValue.ToString();

        LazyUpdate();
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
        float e_max = 1.0f / ease;

        var d = TargetValue - CurrentValue;
        // Each step closes 15% of the gap until the gap is within about 6.67, then snaps: going
        // from 0 toward 100 gives 15, then 27, and so on, while a gap of 5 closes at once.
        CurrentValue += Mathf.Abs(d) > e_max ? (int)(d * ease) : d;

        m_Text.text = CurrentValue.ToString();
    }
}
