// Stand-in for the analytics service: each event is written to the log with its arguments.
using UnityEngine;

public class AnalyticsHelper
{
    private static AnalyticsHelper s_Instance;

    private AnalyticsHelper()
    {
    }

    public static AnalyticsHelper Instance
    {
        get
        {
            if (s_Instance == null)
            {
                s_Instance = new AnalyticsHelper();
            }
            return s_Instance;
        }
    }

    public void CrystalsPackBought(int packIndex)
    {
        LogEvent("CrystalsPackBought", packIndex);
    }

    public void UnlimitedEnergyBought()
    {
        LogEvent("UnlimitedEnergyBought");
    }

    public void CharactersShopOpened()
    {
        LogEvent("CharactersShopOpened");
    }

    public void CharacterBought(int characterId)
    {
        LogEvent("CharacterBought", characterId);
    }

    public void EnergyRefilledForCrystals()
    {
        LogEvent("EnergyRefilledForCrystals");
    }

    public void EnergyRefilledByRewardedAd()
    {
        LogEvent("EnergyRefilledByRewardedAd");
    }

    public void GameSessionRestarted()
    {
        LogEvent("GameSessionRestarted");
    }

    public void BuildingConstructedForCrystals(int buildingId)
    {
        LogEvent("BuildingConstructedForCrystals", buildingId);
    }

    public void BuildingProductionBoostedForCrystals(int buildingId)
    {
        LogEvent("BuildingProductionBoostedForCrystals", buildingId);
    }

    private void LogEvent(string eventName, params object[] args)
    {
        Debug.Log(string.Format("[Analytics] {0} {1}", eventName, string.Join(", ", args)).TrimEnd());
    }
}
