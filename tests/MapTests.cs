/*
 * Drives the map screen through TestGame's scripted commands (call, key, wait, press, show) and
 * checks PlayerStats and MapUIController after each step. Most tests start from Map, which runs
 * one game only to write a save and then opens a second game on that data, so play begins on the
 * map. Clock moves the time the game reads, and a later short wait gives the game an update pass
 * to react to it, so checks that depend on time always follow both calls. Stats, UI and B read
 * singletons again on each access, so they always refer to the game that is currently open.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MapTests
{
    /// <summary>
    /// The getter runs on every access, so after a second TestGame starts this returns that game's
    /// stats, not the first game's.
    /// </summary>
    static PlayerStats Stats { get { return TestGame.Stats; } }

    static MapUIController UI { get { return MapUIController.Instance; } }

    static Building B(int id) { return MapStateController.Instance.GetBuildingByIdx(id); }

    /// <summary>
    /// Adds the span to UnbiasedTime's StandInOffset, so timed operations see that much time pass
    /// without the test waiting for it.
    /// </summary>
    static void Clock(double seconds) { UnbiasedTime.Instance.StandInOffset += TimeSpan.FromSeconds(seconds); }

    // A second start, on the map: setup edits the saved stats; done ends every tutorial; producing: a building built and
    // selected (building 0 stands from the start).
    static TestGame Map(Action<PlayerStats> setup = null, bool done = true, int producing = -1)
    {
        string data;
        // The first game is disposed before the second one opens the same DataPath, so the second
        // game reads only what SerializeData wrote here.
        using (TestGame first = new TestGame())
        {
            data = first.DataPath;
            Stats.GamePlayPrimaryTutorialFinished = true;
            Stats.GamePlayTutorialFinished = true;
            TutorialSystem tutorials = TutorialSystem.Instance;
            // With done false the loop starts at the count and runs zero times, leaving every
            // tutorial unfinished. With done true each index from 0 is started and then finished.
            for (int i = done ? 0 : tutorials.GetTutorialsCount(); i < tutorials.GetTutorialsCount(); ++i)
            {
                tutorials.StartTutorial(i);
                tutorials.FinishTutorial(i);
            }
            // setup runs after the tutorial flags, so it can override them, and before
            // SerializeData, so its edits reach the save.
            setup?.Invoke(Stats);
            Stats.SerializeData();
        }
        TestGame game = new TestGame(data);
        // Building 0 already stands, so producing 0 only selects it. Any other index is built
        // through the menu, paid from the saved money, and finished at once so that it is
        // producing.
        if (producing >= 0)
        {
            game.Run("call MapStateController SelectBuilding " + producing);
            if (producing > 0)
            {
                game.Run("call MapUIController BMConstruct", "call MapUIController ConfirmConstruct");
                B(producing).FinishCurrentOperation();
            }
        }
        return game;
    }

    [Fact]
    public void MapPlaysTheLevelInProgressAndQuits()
    {
        using TestGame game = Map();
        Assert.Contains("state: map", game.Run("show"));
        // Tutorial 9 is started by hand so the test can check that PlayGame finishes it.
        TutorialSystem.Instance.StartTutorial(9);
        string log = game.Run("call MapUIController PlayGame", "show");
        Assert.Contains("CommitUpdate Success", log);
        Assert.Contains("state: game", log);
        Assert.True(TutorialSystem.Instance.IsTutorialFinished(9));
        // The save still has a session in progress, so GameNum stays 1. Compare the next test,
        // where SessionInProgress false makes PlayGame start game 2.
        Assert.Equal(1, (int)Stats.GameNum);
        Assert.NotNull(TestGame.Cell(1, 2).m_Token);

        // The test returns to the map first, because Escape there opens the quit window, and
        // confirming that window requests an application quit.
        game.Run("call AppStateController ActivateMapState", "key Escape", "call MapUIController ConfirmQuitGame");
        Assert.True(UI.m_QuitWindow.activeSelf);
        Assert.True(Application.QuitRequested);
    }

    [Fact]
    public void PlayStartsANewLevelWithoutSessionAndEscapeSparesOpenWindows()
    {
        using TestGame game = Map(s => s.SessionInProgress = false);
        // While the options window is open, Escape leaves the quit window shut.
        game.Run("call MapUIController ShowOptionsWindow", "key Escape");
        Assert.False(UI.m_QuitWindow.activeSelf);
        game.Run("call MapUIController PlayGame");
        Assert.Equal(2, (int)Stats.GameNum);
    }

    [Fact]
    public void ResourcesPanelShowsValuesLimitsAndThePlayEffect()
    {
        using TestGame game = Map(s => { s.Culture = 125; s.Crystals = 7; s.Money = 0; s.AgeId = 1; }, false);
        // The short wait lets the panel update from the values that setup saved before this game
        // started.
        game.Run("wait 0.1");
        Assert.Equal("Max: 500", UI.m_CultureMaxValue.text);
        Assert.Equal(125, UI.m_CultureValue.TargetValue);
        // The culture bar is value over limit: 125 / 500 = 0.25.
        Assert.Equal(0.25f, UI.m_CultureProgressBar.TargetValue);
        Assert.Equal(7, UI.m_CrystalsValue.TargetValue);
        Assert.False(UI.m_PlayButtonEffect.activeSelf);
        // The play effect appears only after tutorial 4 is finished with money at 0. Setting 250
        // money hides it, and so does 1 energy with money back at 0.
        TutorialSystem.Instance.FinishTutorial(4);
        game.Run("wait 0.1");
        Assert.True(UI.m_PlayButtonEffect.activeSelf);
        Stats.Money = 250;
        game.Run("wait 0.1");
        Assert.False(UI.m_PlayButtonEffect.activeSelf);
        Stats.Money = 0;
        Stats.Energy = 1;
        game.Run("wait 0.1");
        Assert.False(UI.m_PlayButtonEffect.activeSelf);
    }

    [Fact]
    public void TapSelectsABuildingAndItsMenuFollowsItsState()
    {
        using TestGame game = Map(s => { s.Crystals = 1; s.AgeId = 2; s.Money = 700; });
        // With age 2 in this save, building 0 produces, building 1 can be built and building 2 is
        // locked.
        Assert.Equal(new[] { Building.State.ST_PRODUCTION, Building.State.ST_UNLOCKED, Building.State.ST_LOCKED }, new[] { B(0).CurrentState, B(1).CurrentState, B(2).CurrentState });
        Assert.Contains("windows: BuildingMenuTypeA", game.Run("call MapStateController SelectBuilding 1", "show"));
        Assert.Equal("Building of age 2", UI.m_BuildingMenuTypeATitle.text);
        // Confirming construction switches the open menu from type A to type D, which shows a
        // crystals count of 1.
        Assert.Contains("windows: BuildingMenuTypeD", game.Run("call MapUIController BMConstruct", "call MapUIController ConfirmConstruct", "show"));
        Assert.Equal("1", UI.m_BuildingMenuTypeDCrystalsCountText.text);
        // 481 s on the clock is enough to finish the construction. The wait lets the update pass
        // apply it: the menu becomes type C and building 2 turns unlocked.
        Clock(481);
        Assert.Contains("windows: BuildingMenuTypeC", game.Run("wait 0.1", "show"));
        Assert.Equal(Building.State.ST_UNLOCKED, B(2).CurrentState);
        // With money at 0, the producing building opens menu type B with the culture collect
        // button shown and the money one hidden.
        Stats.Money = 0;
        Assert.Contains("windows: BuildingMenuTypeB", game.Run("call MapStateController SelectBuilding 1", "show"));
        Assert.True(UI.m_BuildingMenuTypeBCollectButtonCulture.activeSelf);
        Assert.False(UI.m_BuildingMenuTypeBCollectButtonMoney.activeSelf);
        // Building 5 opens no menu, so the windows list after it is empty.
        Assert.Contains("windows:\n", game.Run("call MapStateController DeselectCurrentBuilding", "call MapStateController SelectBuilding 5", "show"));
    }

    [Fact]
    public void ConstructWindowShowsTheBuildingAndConfirmPays()
    {
        using TestGame game = Map(s => s.AgeId = 1);
        game.Run("call MapStateController SelectBuilding 1", "call MapUIController BMConstruct");
        Assert.True(UI.m_BuildingConstructWindow.activeSelf);
        // The bars show value over a maximum: capacity 240 of 7200 and a rate of 120 of 3600 per
        // hour.
        Assert.Equal("240", UI.m_BuildingConstructWindowCapacityText.text);
        Assert.Equal("120 per hour", UI.m_BuildingConstructWindowProductionRateText.text);
        Assert.Equal("250", UI.m_BuildingConstructWindowMoneyText.text);
        // Money in this save is 250, exactly the cost, so the money text stays Normal and
        // confirming leaves 0.
        Assert.Equal(FontStyle.Normal, UI.m_BuildingConstructWindowMoneyText.fontStyle);
        Assert.Equal("Build time: 00:08:00", UI.m_BuildingConstructWindowBuildTimeText.text);
        Assert.Equal(240f / 7200, UI.m_BuildingConstructWindowCapacityProgressBar.fillAmount);
        Assert.Equal(120f / 3600, UI.m_BuildingConstructWindowProductionProgressBar.fillAmount);
        game.Run("call MapUIController ConfirmConstruct");
        Assert.Equal(0, (int)Stats.Money);
        Assert.Equal(Building.State.ST_CONSTRUCTING, B(1).CurrentState);
    }

    [Fact]
    public void ConstructShortOfResourcesGoesForCrystals()
    {
        using TestGame game = Map(s =>
        {
            // Age 14 and building each of buildings 1 to 13 for crystals, finished at once, make
            // building 14 buildable. Crystals are then cut to 1 and money to 0, so the ordinary
            // cost can't be met.
            s.AgeId = 14;
            s.Crystals = 999;
            for (int i = 1; i < 14; ++i)
            {
                B(i).UpdateState(0);
                B(i).ConstructForCrystals();
                B(i).FinishCurrentOperation();
            }
            s.Crystals = 1;
            s.Money = 0;
        });
        game.Run("call MapStateController SelectBuilding 14", "call MapUIController BMConstruct");
        // This long build time shows as days and hours, unlike the hh:mm:ss text of the
        // eight-minute build.
        Assert.Equal("Build time: 2d 8h", UI.m_BuildingConstructWindowBuildTimeText.text);
        // The missing resource's text turns bold and pulses.
        Assert.Equal(FontStyle.Bold, UI.m_BuildingConstructWindowCultureText.fontStyle);
        Assert.True(UI.m_BuildingConstructWindowCultureText.GetComponent<PulseAnimator>().m_Play);
        game.Run("call MapUIController ConfirmConstruct");
        Assert.True(UI.m_BuildingConstructForCrystalsWindow.activeSelf);
        // The crystal price is 28. With 1 crystal the purchase opens the not-enough window and
        // leaves the building unlocked. With 40 crystals it goes through and leaves 40 - 28 = 12.
        Assert.Equal("28", UI.m_BuildingConstructForCrystalsWindowCrystalsCount.text);
        game.Run("call MapUIController ConfirmConstructForCrystals");
        Assert.True(CommonUIController.Instance.m_NotEnoughCrystalsWindow.activeSelf);
        Assert.Equal(Building.State.ST_UNLOCKED, B(14).CurrentState);
        Stats.Crystals = 40;
        game.Run("call MapUIController ConfirmConstruct", "call MapUIController ConfirmConstructForCrystals");
        Assert.Equal(12, (int)Stats.Crystals);
        Assert.Equal(Building.State.ST_CONSTRUCTING, B(14).CurrentState);
    }

    [Fact]
    public void ConstructionEndsByTheClockAlsoWhileClosed()
    {
        string data;
        // 500 money covers the 250 build cost of building 1 at age 1.
        using (TestGame game = Map(s => { s.AgeId = 1; s.Money = 500; }))
        {
            data = game.DataPath;
            game.Run("call MapStateController SelectBuilding 1", "call MapUIController BMConstruct", "call MapUIController ConfirmConstruct");
            // Saving after ConfirmConstruct lets the second start find the building still under
            // construction.
            Stats.SerializeData();
        }
        using TestGame second = new TestGame(data);
        Assert.Equal(Building.State.ST_CONSTRUCTING, B(1).CurrentState);
        // 470 s of waiting stays short of the eight-minute build (480 s).
        second.Run("wait 470");
        Assert.Equal(Building.State.ST_CONSTRUCTING, B(1).CurrentState);
        // 10 more seconds reach 480 and end construction, and the remaining 1800 s produce at 120
        // per hour, which gives 60.
        Clock(10 + 1800);
        string log = second.Run("wait 0.1");
        Assert.Equal(Building.State.ST_PRODUCTION, B(1).CurrentState);
        Assert.Equal(60, (int)B(1).ResourceQuantity);
        Assert.Equal(1, (int)Stats.BestBuildingAgeId);
        Assert.Equal(750, (int)Stats.CultureGlobalLimit);
        Assert.Contains("CommitUpdate Success", log);
    }

    [Fact]
    public void ProductionFillsToCapacityAndCollectStopsAtTheLimit()
    {
        using TestGame game = Map(producing: 0);
        // Building 0 makes 60 per hour, so 1800 s gives 30. A further 36000 s would add 600, but
        // the stock stops at its capacity of 120.
        Clock(1800);
        game.Run("wait 0.1");
        Assert.Equal(30, (int)B(0).ResourceQuantity);
        Clock(36000);
        game.Run("wait 0.1");
        Assert.Equal(120, (int)B(0).ResourceQuantity);

        // With 450 money and a limit of 500, only 50 of the 120 are collected, leaving 70. The
        // limit popup and the money pulse then show.
        Stats.Money = 450;
        game.Run("call MapUIController BMCollectResources");
        Assert.Equal(500, (int)Stats.Money);
        Assert.Equal(70, (int)B(0).ResourceQuantity);
        Assert.True(UI.m_MoneyLimitReachedPopup.activeSelf);
        Assert.True(UI.m_MoneyPulseAnimator.m_Play);
        // From 0 money all 70 fit, which empties the building.
        Stats.Money = 0;
        game.Run("call MapUIController BMCollectResources");
        Assert.Equal(70, (int)Stats.Money);
        Assert.Equal(0, (int)B(0).ResourceQuantity);
    }

    [Fact]
    public void CompleteForCrystalsAsksForEnoughCrystals()
    {
        using TestGame game = Map(s => s.AgeId = 1);
        // The save holds no crystals, so BMComplete opens the not-enough window instead of the
        // complete window.
        game.Run("call MapStateController SelectBuilding 1", "call MapUIController BMConstruct", "call MapUIController ConfirmConstruct", "call MapUIController BMComplete");
        Assert.True(CommonUIController.Instance.m_NotEnoughCrystalsWindow.activeSelf);
        // Completing costs 1 crystal, so 5 crystals become 4.
        Stats.Crystals = 5;
        game.Run("call CommonUIController HideNotEnoughCrystalsWindow", "call MapUIController BMComplete");
        Assert.True(UI.m_BuildingCompleteWindow.activeSelf);
        Assert.Equal("1", UI.m_BuildingCompleteWindowCrystalsCount.text);
        game.Run("call MapUIController ConfirmCompleteCurrentOperation");
        Assert.Equal(Building.State.ST_PRODUCTION, B(1).CurrentState);
        Assert.Equal(4, (int)Stats.Crystals);
    }

    [Fact]
    public void BoostDoublesTheRateForAnHourAndTheInfoWindowShowsIt()
    {
        using TestGame game = Map(s => s.Crystals = 4, producing: 0);
        game.Run("call MapUIController BMBoost");
        Assert.Equal("3", UI.m_BuildingBoostWindowCrystalsCount.text);
        game.Run("call MapUIController ConfirmBoostProduction");
        Assert.Equal(1, (int)Stats.Crystals);
        // 1800 s at the doubled rate of 120 per hour gives 60 instead of 30, and the info window
        // shows 0:30:00 of boost elapsed.
        Clock(1800);
        game.Run("wait 0.1", "call MapUIController BMShowInfo");
        Assert.Equal(60, (int)B(0).ResourceQuantity);
        Assert.True(UI.m_BuildingInfoWindowProductionRateBoostGroup.activeSelf);
        Assert.Equal("x2", UI.m_BuildingInfoWindowProductionRateBoost.text);
        Assert.Equal("0:30:00", UI.m_BuildingInfoWindowProductionRateBoostElapsedTime.text);
        // Collecting empties the stock. The next 3600 s cover 30 boosted minutes (60) and 30
        // normal minutes (30), which gives 90, and the boost group hides.
        game.Run("call MapUIController BMCollectResources");
        Clock(3600);
        game.Run("wait 0.1");
        Assert.Equal(90, (int)B(0).ResourceQuantity);
        Assert.False(UI.m_BuildingInfoWindowProductionRateBoostGroup.activeSelf);
        // With 1 crystal left, a second boost can't be paid.
        game.Run("call MapUIController HideBuildingInfoWindow", "call MapUIController BMBoost");
        Assert.True(CommonUIController.Instance.m_NotEnoughCrystalsWindow.activeSelf);
    }

    [Fact]
    public void UpgradeWindowShowsWhatTheUpgradeCostsAndGives()
    {
        using TestGame game = Map(producing: 0);
        game.Run("call MapUIController BMUpgrade");
        Transform window = UI.m_BuildingUpgradeWindow.transform;
        // The upgrade window shows the current value plus what the upgrade adds.
        Assert.Equal("120 + 120", window.FindChild("_CapacityValue").GetComponent<Text>().text);
        Assert.Equal("60 + 60 per hour", window.FindChild("_ProductionRateValue").GetComponent<Text>().text);
        Assert.Equal("75", window.FindChild("_MoneyValue").GetComponent<Text>().text);
        game.Run("call MapUIController ConfirmUpgrade");
        // The upgrade costs 75, so 250 - 75 = 175 remains.
        Assert.Equal(175, (int)Stats.Money);
        Assert.Equal(Building.State.ST_UPGRADING, B(0).CurrentState);
        // 121 s on the clock ends the upgrade, which raises the level to 1 and returns the
        // building to production.
        Clock(121);
        game.Run("wait 0.1");
        Assert.Equal(1, B(0).Level);
        Assert.Equal(Building.State.ST_PRODUCTION, B(0).CurrentState);
    }

    [Fact]
    public void InfoWindowDescribesTheBuilding()
    {
        using TestGame game = Map(s => { s.AgeId = 1; s.Money = 500; }, producing: 1);
        game.Run("call MapUIController BMShowInfo");
        Assert.Equal("0/240", UI.m_BuildingInfoWindowCapacityText.text);
        Assert.Equal("120 per hour", UI.m_BuildingInfoWindowProductionRateText.text);
        Assert.Equal("Culture", UI.m_BuildingInfoWindowProduction.text);
        Assert.True(UI.m_BuildingInfoWindowProductionIconCulture.activeSelf);
        Assert.False(UI.m_BuildingInfoWindowProductionIconMoney.activeSelf);
        Assert.Equal("Building of age 2", UI.m_BuildingInfoWindowTitle.text);
        Assert.StartsWith("A building of age 2", UI.m_BuildingInfoWindowDesc.text);
        Assert.True(UI.m_BuildingInfoWindowIcons.transform.FindChild("1").gameObject.activeSelf);
        Assert.False(UI.m_BuildingInfoWindowProductionRateBoostGroup.activeSelf);
    }

    [Fact]
    public void OptionsManualAndSocialButtons()
    {
        using TestGame game = Map();
        // Pressing the sound button turns sound off while music stays on.
        game.Run("call MapUIController ShowOptionsWindow", "press OptionsWindowSoundButton");
        Assert.False(Stats.SoundEnabled);
        Assert.True(UI.m_OptionsWindowSoundButton.transform.FindChild("Off").gameObject.activeSelf);
        Assert.True(UI.m_OptionsWindowMusicButton.transform.FindChild("On").gameObject.activeSelf);

        // The queued response lists two pack ids and one unknown one. Crystals reach 200 once How
        // to Play has been opened twice.
        NoodleNewsClient.QueueSupportResponse("crystals_pack_2,unknown,crystals_pack_1");
        game.Run("call MapUIController HideOptionsWindow", "call MapUIController ShowHowToPlayWindow", "call MapUIController HideHowToPlayWindow", "call MapUIController ShowHowToPlayWindow");
        Assert.Equal(200, (int)Stats.Crystals);
        ScrollRectSnap pages = UI.m_HowToPlayWindow.transform.FindChild("ScrollView").GetComponent<ScrollRectSnap>();
        // Paging is clamped: Prev on page 0 stays at 0, and Next beyond page 3 stays at 3.
        game.Run("call MapUIController OpenHowToPlayPrevPage");
        Assert.Equal(0, pages.CurrentPage());
        game.Run("call MapUIController OpenHowToPlayNextPage", "call MapUIController OpenHowToPlayNextPage", "call MapUIController OpenHowToPlayNextPage");
        Assert.Equal(3, pages.CurrentPage());
        game.Run("call MapUIController OpenHowToPlayNextPage");
        Assert.Equal(3, pages.CurrentPage());

        // Each button leaves a log line, and the share line carries a score of 1000.
        string log = game.Run("call MapUIController RateApp", "call MapUIController ShowLeaderboard", "call MapUIController ShareResults",
            "call MapUIController ShowMoreGames", "call MapUIController ShowAchievements", "call MapUIController ShowMediationTestSuite");
        Assert.Contains("OpenURL: market:", log);
        Assert.Contains("ShowLeaderboardUI", log);
        Assert.Contains("share?score=1000", log);
        Assert.Contains("More games page opened", log);
        Assert.Contains("ShowAchievementsUI", log);
        Assert.Contains("Mediation test suite opened", log);
    }

    [Fact]
    public void MapTutorialsLeadThroughTheFirstConstruction()
    {
        using TestGame game = Map(s => { s.AgeId = 1; s.Money = 300; }, false);
        Assert.Equal(4, TutorialSystem.Instance.GetActiveTutorialIdx());
        Assert.Equal(-2.09f, Camera.main.transform.position.x);
        // Selecting building 5 clears the active tutorial (-1), and selecting building 1 then
        // brings up tutorial 5.
        game.Run("call MapStateController SelectBuilding 5");
        Assert.Equal(-1, TutorialSystem.Instance.GetActiveTutorialIdx());
        game.Run("call MapStateController SelectBuilding 1");
        Assert.Equal(5, TutorialSystem.Instance.GetActiveTutorialIdx());
        // Opening construct during the tutorial moves to tutorial 6 and raises money from 300 to
        // 550.
        game.Run("call MapUIController BMConstruct");
        Assert.Equal(6, TutorialSystem.Instance.GetActiveTutorialIdx());
        Assert.Equal(550, (int)Stats.Money);
        // Confirming moves to tutorial 8 and leaves 1 crystal. BMComplete then finishes building 1
        // without opening the complete window and deselects it (-1).
        game.Run("call MapUIController ConfirmConstruct");
        Assert.Equal(8, TutorialSystem.Instance.GetActiveTutorialIdx());
        Assert.Equal(1, (int)Stats.Crystals);
        game.Run("call MapUIController BMComplete");
        Assert.False(UI.m_BuildingCompleteWindow.activeSelf);
        Assert.Equal(Building.State.ST_PRODUCTION, B(1).CurrentState);
        Assert.Equal(-1, MapStateController.Instance.GetCurrentBuildingId());
        Assert.Equal(9, TutorialSystem.Instance.GetActiveTutorialIdx());

        // PlayGame finishes tutorial 9, and coming back to the map makes tutorial 10 active.
        game.Run("call MapUIController PlayGame");
        Assert.True(TutorialSystem.Instance.IsTutorialFinished(9));
        game.Run("call AppStateController ActivateMapState");
        Assert.Equal(10, TutorialSystem.Instance.GetActiveTutorialIdx());
    }
}
