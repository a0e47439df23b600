// Stand-in for the ad service: a rewarded ad is always available, plays at once and is watched
// to its end, which the listener hears as COMPLETE. The mediation test suite is only logged.
using System;
using UnityEngine;

public class AdManager
{
    public enum AdState
    {
        AD_INCENTIVIZED_RESULT_COMPLETE,
        AD_INCENTIVIZED_RESULT_INCOMPLETE
    }

    private static AdManager s_Instance;

    private Action<AdState> m_Listener;

    private AdManager()
    {
    }

    public static AdManager Instance
    {
        get
        {
            if (s_Instance == null)
            {
                s_Instance = new AdManager();
            }
            return s_Instance;
        }
    }

    public static void Reset()
    {
        Instance.m_Listener = null;
    }

    public void SetAdListener(Action<AdState> listener)
    {
        m_Listener = listener;
    }

    public bool IsIncentivizedAdAvailable()
    {
        return true;
    }

    public void ShowIncentivizedAd()
    {
        Debug.Log("Rewarded ad played");
        if (m_Listener != null)
        {
            m_Listener(AdState.AD_INCENTIVIZED_RESULT_COMPLETE);
        }
    }

    public void ShowMediationTestSuite()
    {
        Debug.Log("Mediation test suite opened");
    }
}
