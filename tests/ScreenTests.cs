/*
 * Exercises the in-game screens through TestGame: the HUD, the shop, the results, new-age,
 * out-of-energy, rate and restart windows, the audio toggles, the radial menu and the tutorial
 * chain, plus small components such as PulseAnimator, Pool, AutoDestroyer and SInt. Helpers
 * prepare state: Played moves past the gameplay tutorials, Board writes a 5×5 layout into
 * PlayerStats and rebuilds the level from it, and GameOver lays a board whose final drag fills it
 * with no match. Tests set Stats fields directly, issue text commands, then read UI objects or the
 * log text that Run returns. Each test starts from its own TestGame.
 */
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ScreenTests
{
    /// <summary>
    /// Prefix for call commands aimed at InGameUIController methods.
    /// </summary>
    const string C = "call InGameUIController ";

    static InGameUIController UI { get { return InGameUIController.Instance; } }
    static PlayerStats Stats { get { return TestGame.Stats; } }

    /// <summary>
    /// Uses activeInHierarchy, so an object counts as hidden whenever any of its parents is
    /// inactive.
    /// </summary>
    static bool On(GameObject go) { return go.activeInHierarchy; }

    /// <summary>
    /// The path is slash-separated below root; a path that does not exist fails with a null
    /// reference instead of returning null.
    /// </summary>
    static GameObject Find(GameObject root, string path) { return root.transform.FindChild(path).gameObject; }

    static string Txt(Component c) { return c.GetComponent<Text>().text; }

    // A game past the gameplay tutorials (0 and 1), its first level on the board.
    static TestGame Played()
    {
        TestGame game = new TestGame();
        Stats.GamePlayPrimaryTutorialFinished = true;
        Stats.GamePlayTutorialFinished = true;
        // Tutorial 0 is also marked finished in TutorialSystem, not only through the two stats
        // flags.
        TutorialSystem.Instance.FinishTutorial(0);
        return game;
    }

    // The board row by row ('.' empty, a digit the token's group), as a saved game restored.
    static void Board(string cells)
    {
        // Index k covers all 25 cells: the column is k % 5 and the row k / 5, so k = 7 is cell
        // (2,1) and the first five characters are row 0.
        for (int k = 0; k < 25; ++k)
        {
            PlayerStats.GameFieldCellData d = new PlayerStats.GameFieldCellData();
            d.m_IJ = new Vec2Int(k % 5, k / 5);
            // A dot becomes group -1, an empty cell; a digit minus '0' gives its group, so '3'
            // becomes 3.
            d.m_TokenGroup = cells[k] == '.' ? -1 : cells[k] - '0';
            Stats.SetGameFieldCellData(k % 5, k / 5, d);
        }
        // Rebuilds the board from the cell data just written, the way a saved game is loaded.
        Match3.Instance.RestoreLevel();
    }

    // No three alike touch; the last move fills the board.
    static void GameOver(TestGame game)
    {
        // Index 24, cell (4,4), is the only empty cell; the drag from (3,4) moves a token into it
        // and leaves no free cell.
        Board("012342340140123123403401.");
        game.Run("drag 3 4 4 4");
    }

    [Fact]
    public void HudFollowsThePlayerStatsEasing()
    {
        using TestGame game = new TestGame();
        Stats.Money = 400;
        Stats.UnlimitedEnergy = 1;
        // After 0.02 s the money display has eased only part of the way to 400: the text reads 272
        // while the bar's 0.545 equals 272.5 out of the 500 limit.
        game.Run("wait 0.02");
        Assert.Equal("272", Txt(UI.m_MoneyObject));
        Assert.Equal(0.545f, UI.m_MoneyProgressBarObject.GetComponent<Image>().fillAmount, 3);
        // Unlimited energy hides the numeric energy counter and shows the alternative text, the
        // infinity sign, in its place.
        Assert.True(On(UI.m_EnergyAltText.gameObject) && !On(UI.m_EnergyObject.gameObject));
        Assert.Equal("\u221E", UI.m_EnergyAltText.text);
        // One second later the easing has arrived: 400 of 500 fills the bar to 0.8.
        game.Run("wait 1");
        Assert.Equal("400", Txt(UI.m_MoneyObject));
        Assert.Equal(0.8f, UI.m_MoneyProgressBarObject.GetComponent<Image>().fillAmount, 3);
        Assert.Equal("Max: 500", UI.m_MoneyGlobalLimitText.text);
        Assert.Equal("Best: 0", Txt(UI.m_BestScoresObject.transform));
    }

    /// <summary>
    /// Shop entries are named "Item n" under the scroll view's item list; Item 1000 is the UFO
    /// entry used in the tests below.
    /// </summary>
    static GameObject Item(int n) { return Find(UI.m_ShopWindow, "ObjectsPanel/ScrollView/Items/Item " + n); }

    [Fact]
    public void ShopSellsTheCharactersOfTheAgesReached()
    {
        using TestGame game = new TestGame();
        // These two stats set how far the player has progressed, which decides the 21 items listed
        // and how each one is shown.
        Stats.LargeGroupId = 2;
        Stats.AgeId = 1;
        game.Run(C + "OpenCharactersShop");
        Assert.Equal(21, Find(UI.m_ShopWindow, "ObjectsPanel/ScrollView/Items").transform.childCount);
        Assert.Equal("100", Txt(Find(Item(2), "BuyButton/Text").transform));
        // Item 2 is priced in culture rather than money, and its buy button is disabled.
        Assert.Equal("CultureIcon", Find(Item(2), "BuyButton/MoneyIcon").GetComponent<Image>().sprite.name);
        Assert.False(Find(Item(2), "BuyButton").GetComponent<Button>().interactable);
        // Item 3 is shown as a surprise, with its buy button and surprise icon visible and its
        // real icon hidden; item 4 has no buy button at all.
        Assert.True(On(Find(Item(3), "BuyButton")) && On(Find(Item(3), "SurpriseIcon")) && !On(Find(Item(3), "Icon")));
        Assert.False(On(Find(Item(4), "BuyButton")));
        Assert.False(UI.m_ShopWindowScrollRect.enabled);
        // The press on disabled item 2 does nothing; item 1 costs 50, taking money from 250 to
        // 200, goes to reserve index 0 and closes the shop.
        game.Run("press Item 2/BuyButton", "press Item 1/BuyButton");
        Assert.Equal(200, (int)Stats.Money);
        Assert.Equal(0, Match3.Instance.GameFieldWarehouse.GetReserveObjectIdx());
        Assert.False(On(UI.m_ShopWindow));
        // While the bought character sits in reserve, a second attempt leaves the shop closed.
        game.Run(C + "OpenCharactersShop");
        Assert.False(On(UI.m_ShopWindow));
    }

    [Fact]
    public void ShopUfoPlaysAnAdOrIsFreeOnceAfterTutorial13()
    {
        using TestGame game = Played();
        Stats.Ufo = 0;
        // With Ufo at 0 the UFO entry gives nothing, so the warehouse stays empty.
        game.Run(C + "OpenCharactersShop", "press Item 1000/BuyButton", C + "CloseCharactersShop");
        Assert.True(Match3.Instance.GameFieldWarehouse.IsWarehouseEmpty());
        Stats.Ufo = 1;
        // With one Ufo the purchase plays a rewarded ad, puts index 999 in reserve, spends the Ufo
        // and makes tutorial 12 active.
        Assert.Contains("Rewarded ad played", game.Run(C + "OpenCharactersShop", "press Item 1000/BuyButton"));
        Assert.Equal(999, Match3.Instance.GameFieldWarehouse.GetReserveObjectIdx());
        Assert.Equal(0, (int)Stats.Ufo);
        Assert.Equal(12, TutorialSystem.Instance.GetActiveTutorialIdx());
    }

    [Fact]
    public void GameOverShowsTheResultsAndContinueSavesAndOpensTheMap()
    {
        using TestGame game = Played();
        // The best score is still 0 here, so 70 appears as both the score and the best score.
        Stats.Scores = 70;
        GameOver(game);
        Assert.True(On(UI.m_ResultsWindow));
        Assert.Equal("70", Txt(UI.m_ResultsWindowScoresValue.transform));
        Assert.Equal("70", Txt(UI.m_ResultsWindowBestScoresValue.transform));
        Assert.True(On(Find(UI.m_ResultsWindowIcon, "0")) && !On(Find(UI.m_ResultsWindowIcon, "1")));
        // Continue commits the save, logged as CommitUpdate Success, before switching to the map.
        string log = game.Run(C + "ResultWindowOnContinueButtonPressed", "show");
        Assert.Contains("CommitUpdate Success", log);
        Assert.Contains("state: map", log);
    }

    [Fact]
    public void ResultsWindowButtons()
    {
        using TestGame game = Played();
        GameOver(game);
        string log = game.Run(C + "ResultsWindowOnShareButtonPressed", C + "ResultsWindowOnShareButtonPressed",
            C + "ResultsWindowOnLeaderboardsButtonPressed", C + "ResultsWindowOnAchievementsButtonPressed");
        // Splitting on a marker yields one more piece than it has occurrences, hence Length - 1;
        // each of the two share presses asks for permission and opens the share link.
        Assert.Equal(2, log.Split("Permission granted").Length - 1);
        Assert.Equal(2, log.Split("OpenURL: https://example.invalid/share?score=").Length - 1);
        Assert.Contains("Social: ShowLeaderboardUI", log);
        Assert.Contains("Social: ShowAchievementsUI", log);
        // Restart closes the results, starts a new session and raises GameNum from 1 to 2.
        game.Run(C + "ResultsWindowOnRestartButtonPressed");
        Assert.False(On(UI.m_ResultsWindow));
        Assert.True(Stats.SessionInProgress);
        Assert.Equal(2, (int)Stats.GameNum);
    }

    [Fact]
    public void FirstMergeShowsTheNewAgeWindowAndClosingItStartsTutorial1()
    {
        using TestGame game = new TestGame();
        // The drags carry the starting token at (3,1) to (2,2), beside the tokens at (1,2) and
        // (1,3), and the three merge into the first character of age 2.
        game.Run("drag 3 1 3 2", "drag 3 2 2 2");
        Assert.True(On(UI.m_NewAgeAchievedWindow));
        Assert.False(On(UI.m_ComboPopup));
        Assert.True(On(Find(UI.m_NewAgeAchievedWindowIcon, "1")) && !On(Find(UI.m_NewAgeAchievedWindowIcon, "0")));
        Assert.Equal("Character of age 2", UI.m_NewAgeAchievedWindowCharacterTitle.text);
        Assert.Equal("A character of age 2.", UI.m_NewAgeAchievedWindowCharacterDesc.text);
        Assert.Equal("+1", UI.m_NewAgeAchievedWindowCrystalsReward.text);
        // Closing the window saves the game and makes tutorial 1 active; a second game on the same
        // data folder then loads that save and opens on the map.
        Assert.Contains("CommitUpdate Success", game.Run(C + "NewAgeAchievedWindowOnCloseButtonPressed"));
        Assert.False(On(UI.m_NewAgeAchievedWindow));
        Assert.Equal(1, TutorialSystem.Instance.GetActiveTutorialIdx());
        using TestGame second = new TestGame(game.DataPath);
        Assert.Contains("state: map", second.Run("show"));
    }

    [Fact]
    public void OutOfEnergyWindowRefillsForCrystalsOrByAd()
    {
        using TestGame game = Played();
        Stats.Energy = 0;
        // With zero energy the drag cannot go ahead and opens the out-of-energy window; 150 is the
        // crystal refill amount and 75 the ad refill amount.
        game.Run("drag 3 1 4 1");
        Assert.True(On(UI.m_OutOfEnergyWindow));
        Assert.Equal(10, (int)Stats.Crystals);
        Assert.Equal("150", UI.m_OutOfEnergyWindowCrystalsAmount0.text);
        Assert.Equal("75", UI.m_OutOfEnergyWindowCrystalsAmount1.text);
        Assert.NotEqual(UI.m_OutOfEnergyWindowNotEnoughCrystalsColor, UI.m_OutOfEnergyWindowRefillPrice.color);
        // The refill spends all 10 crystals and sets energy to 150.
        game.Run(C + "OutOfEnergyWindowOnRefillEnergyButtonPressed");
        Assert.Equal(150, (int)Stats.Energy);
        Assert.Equal(0, (int)Stats.Crystals);
        Assert.False(On(UI.m_OutOfEnergyWindow));
        Stats.Energy = 0;
        // With no crystals left, the price takes the not-enough colour, and watching the ad gives
        // the smaller 75 instead.
        game.Run("drag 3 1 4 1");
        Assert.Equal(0, (int)Stats.Crystals);
        Assert.Equal(UI.m_OutOfEnergyWindowNotEnoughCrystalsColor, UI.m_OutOfEnergyWindowRefillPrice.color);
        game.Run(C + "OutOfEnergyWindowOnWatchAdButtonPressed");
        Assert.Equal(75, (int)Stats.Energy);
        Assert.False(On(UI.m_OutOfEnergyWindow));
        Stats.Energy = 0;
        // A refill without crystals opens the not-enough-crystals window and leaves energy at 0.
        game.Run("drag 3 1 4 1", C + "OutOfEnergyWindowOnRefillEnergyButtonPressed");
        Assert.True(On(CommonUIController.Instance.m_NotEnoughCrystalsWindow));
        Assert.Equal(0, (int)Stats.Energy);
        // Closing the out-of-energy window and waiting a second leads back to the map.
        game.Run("call CommonUIController HideNotEnoughCrystalsWindow", "drag 3 1 4 1", C + "OutOfEnergyWindowOnCloseButtonPressed", "wait 1");
        Assert.Contains("state: map", game.Run("show"));
    }

    [Fact]
    public void ChainOfTwoMergesShowsTheGoodComboWithItsEnergy()
    {
        using TestGame game = Played();
        Stats.Energy = 100;
        // Row 0 holds group 0 at (0,0) and (1,0) and group 1 at (3,0) and (4,0), with another
        // group 0 at (2,1); moving it up to (2,0) gives the first merge, and the result next to
        // the group-1 pair gives the second.
        Board("00.11..0.................");
        game.Run("drag 2 1 2 0");
        Assert.Contains("ComboEnergyReward\nComboEnergyRewardText: +5\nComboPopupCaptionGood\nNewAge", game.Run("show"));
        // 100 plus the reward of 5 would be 105; ending at 104 means one energy went on the move.
        Assert.Equal(104, (int)Stats.Energy);
    }

    [Fact]
    public void RateWindowComesOnlyWhenAGameStartsWithGameNum4()
    {
        using TestGame game = Played();
        Stats.GameNum = 4;
        // GameNum 4 at the restart brings up the rate window; a later RestartLevel does not show
        // it again.
        game.Run(C + "ShowConfirmRestartWindow");
        Assert.True(On(UI.m_ConfirmRestartWindow));
        Assert.Contains("GameSessionRestarted", game.Run(C + "ConfirmRestart"));
        Assert.False(On(UI.m_ConfirmRestartWindow));
        Assert.True(On(UI.m_RateGameWindow));
        Assert.Contains("OpenURL: market://", game.Run(C + "ConfirmRateGame"));
        Assert.False(On(UI.m_RateGameWindow));
        game.Run(C + "RestartLevel");
        Assert.False(On(UI.m_RateGameWindow));
    }

    [Fact]
    public void SoundAndMusicTogglesSetTheVolumes()
    {
        using TestGame game = Played();
        AudioVolumeController[] audio = Object.FindObjectsOfType<AudioVolumeController>();
        // Which controller is the music and which the sound depends on the order FindObjectsOfType
        // returns them in.
        AudioSource music = audio[0].GetComponent<AudioSource>(), sound = audio[1].GetComponent<AudioSource>();
        game.Run(C + "OpenMap", "call MapUIController PlayGame", "wait 5");
        // After five seconds of play the sound is at full volume and the music has faded in almost
        // fully.
        Assert.True(sound.volume == 1 && music.volume > 0.99f);
        Assert.Contains("screen:\nSoundOffButton\nMusicOffButton\n", game.Run("press SoundOnButton", "press MusicOnButton", "show"));
        // Sound switches off at once while the music is still fading out, and turning the sound
        // back on five seconds later finds the music nearly silent.
        Assert.True(sound.volume == 0 && music.volume > 0.9f);
        game.Run("wait 5", "press SoundOffButton");
        Assert.True(sound.volume == 1 && music.volume < 0.01f);
        // With audio paused, turning the music back on leaves both sources at 0.
        AudioVolumeController.PauseAudio();
        game.Run("press MusicOffButton");
        Assert.True(sound.volume == 0 && music.volume == 0);
    }

    [Fact]
    public void RadialMenuShowsAfterTheGameplayTutorialAndEscapeOpensTheMap()
    {
        using TestGame game = Played();
        Assert.False(On(UI.m_RadialMenu));
        // Before the map has been opened, Escape keeps the game screen in place.
        Assert.Contains("state: game", game.Run("key Escape", "show"));
        game.Run(C + "OpenMap", "call MapUIController PlayGame", "call RadialMenu ToggleMenu");
        Animator animator = UI.m_RadialMenu.GetComponent<Animator>();
        Assert.Equal("RadialMenu", animator.CurrentState);
        // A mouse press while the menu is open starts its reverse animation on the next frame.
        Input.SetMouseButtonDown(0);
        game.Host.Frames(1);
        Assert.Equal("RadialMenuReverse", animator.CurrentState);
        // Escape first closes the open confirm window without leaving the game; only the next
        // Escape opens the map.
        Assert.Contains("state: game", game.Run(C + "ShowConfirmRestartWindow", "key Escape", "show"));
        Assert.False(On(UI.m_ConfirmRestartWindow));
        Assert.Contains("state: map", game.Run("key Escape", "show"));
    }

    [Fact]
    public void TutorialsFlowFromTheFirstMergeToTheFreeUfo()
    {
        using TestGame game = new TestGame();
        TutorialSystem tutorials = TutorialSystem.Instance;
        game.Run("drag 3 1 3 2", "drag 3 2 2 2", C + "NewAgeAchievedWindowOnCloseButtonPressed");
        Assert.True(Stats.GamePlayPrimaryTutorialFinished && tutorials.IsTutorialFinished(0));
        game.Run("wait 0.1", C + "ShowConfirmRestartWindow");
        Assert.True(Stats.GamePlayTutorialFinished && tutorials.IsTutorialFinished(1));
        Assert.False(On(UI.m_ShopButton));
        // With tutorial 3 active, Escape leaves the confirm window open, unlike in the radial-menu
        // test.
        game.Run(C + "ConfirmRestart", C + "ShowConfirmRestartWindow", "key Escape");
        Assert.True(tutorials.IsTutorialActive(3) && On(UI.m_ShopButton));
        Assert.True(On(UI.m_ConfirmRestartWindow));
        game.Run(C + "HideConfirmRestartWindow", C + "OpenCharactersShop");
        Assert.True(tutorials.IsTutorialActive(13) && On(UI.m_ShopButton));
        Assert.False(UI.m_ShopWindowScrollRect.enabled);
        // Under tutorial 13 the UFO is handed over without an ad, finishing 13 and starting 12.
        Assert.DoesNotContain("Rewarded ad played", game.Run("press Item 1000/BuyButton"));
        Assert.Equal(999, Match3.Instance.GameFieldWarehouse.GetReserveObjectIdx());
        Assert.True(tutorials.IsTutorialFinished(13) && tutorials.IsTutorialActive(12));
        game.Run("wait 0.1", C + "ShowConfirmRestartWindow");
        Assert.True(tutorials.IsTutorialFinished(12));
    }

    [Fact]
    public void PulseAnimatorPulsesAMapTextForItsDurationThenRestores()
    {
        using TestGame game = Played();
        game.Run(C + "OpenMap", "call MapUIController ShowBuildingConstructWindow");
        Text text = Object.FindObjectOfType<MapUIController>().m_BuildingConstructWindowMoneyText;
        PulseAnimator pulse = text.GetComponent<PulseAnimator>();
        Color initial = text.color;
        pulse.m_HighlightColor = new Color(1, 0, 0);
        pulse.m_AnimateScale = true;
        pulse.m_HighlightScale = new Vector3(2, 2, 2);
        pulse.m_Duration = 1;
        // With a duration of 1, half a second puts the scale halfway from 1 to 2, at 1.5, and the
        // green channel at 0.5 on its way to the highlight's 0.
        pulse.SetPlay(true);
        game.Run("wait 0.5");
        Assert.Equal(0.5f, text.color.g, 1);
        Assert.Equal(1.5f, text.transform.localScale.x, 1);
        // At 1.1 s the pulse is over, and the colour and scale are back to their starting values.
        game.Run("wait 0.6");
        Assert.Equal(initial, text.color);
        Assert.Equal(Vector3.one, text.transform.localScale);
    }

    [Fact]
    public void ScreenAnchorsPlaceTheirObjects()
    {
        using TestGame game = new TestGame();
        // With the camera at (1,2), the anchored decor ends at (1,-3.5): x follows the camera and
        // y sits 5.5 below its centre.
        Camera.main.transform.position = new Vector3(1, 2, -10);
        game.Run("wait 0.1");
        Assert.Equal(new Vector3(1, -3.5f, 0), Glue.Instance.m_ShopButtonDecor.transform.position);
        Assert.Equal(Vector3.zero, UI.m_HUD.transform.localPosition);
    }

    [Fact]
    public void ActiveStateControllerEnablesDisablesAndToggles()
    {
        using TestGame game = new TestGame();
        GameObject popUps = Glue.Instance.m_UIPopUps;
        // The pop-ups object starts active, so Toggle turns it off; Enable and Disable set the
        // state directly, whatever it was before.
        game.Run("call UIPopUps Toggle");
        Assert.False(popUps.activeSelf);
        popUps.GetComponent<GameObjectActiveStateController>().Enable();
        Assert.True(popUps.activeSelf);
        game.Run("call UIPopUps Disable");
        Assert.False(popUps.activeSelf);
    }

    [Fact]
    public void AutoDestroyerDestroysItsObjectAfterItsLifetime()
    {
        using TestGame game = new TestGame();
        GameObject effect = new GameObject("Effect");
        // With a lifetime of 1 the object is still there after 0.9 s and gone after 1.1 s; Unity's
        // equality makes a destroyed object compare equal to null.
        effect.AddComponent<AutoDestroyer>().m_LifeTime = 1;
        game.Run("wait 0.9");
        Assert.True(effect != null);
        game.Run("wait 0.2");
        Assert.True(effect == null);
    }

    class Probe : MonoBehaviour
    {
        /// <summary>
        /// Counts Awake calls, so each copy made from the prefab adds one.
        /// </summary>
        public static int Made;

        void Awake() { ++Made; }
    }

    [Fact]
    public void PoolFillsItsPoolsWithInactiveCopiesAtStart()
    {
        using TestGame game = new TestGame();
        GameObject prefab = new GameObject("PopUp");
        prefab.AddComponent<Probe>();
        GameObject go = new GameObject("Pools");
        // The Pool is added while its object is inactive so that its prefab fields and sizes are
        // set before it starts; activating it runs the fill.
        go.SetActive(false);
        Pool pool = go.AddComponent<Pool>();
        pool.m_AddMoneyPopUp = pool.m_AddCulturePopUp = pool.m_AddSciencePopUp = pool.m_TokenGift = pool.m_TokenFocusEffect = prefab;
        pool.m_TokenGiftPoolSize = 3;
        Probe.Made = 0;
        go.SetActive(true);
        game.Run("wait 0.02");
        // FindObjectsOfType skips inactive objects, so the one Probe it finds is the prefab, and
        // all 43 copies made are inactive.
        Assert.Equal(43, Probe.Made);
        Assert.Single(Object.FindObjectsOfType<Probe>());
    }

    [Fact]
    public void SIntKeepsItsValueThroughOperatorsAndSerialization()
    {
        // The expected values are plain int results: 1234567 + (-89) = 1234478, 1234567 × (-89) =
        // -109876463, and the division is truncated toward zero to -13871.
        SInt a = 1234567, b = -89;
        Assert.Equal(1234478, (int)(a + b));
        Assert.Equal(1234656, (int)(a - b));
        Assert.Equal(-109876463, (int)(a * b));
        Assert.Equal(-13871, (int)(a / b));
        Assert.Equal(1234577, (int)(a + 10));
        // Prefix increment returns the new value, -88, and b keeps it.
        Assert.Equal(-88, (int)++b);
        Assert.True(a == 1234567 && a != b);
        Assert.Equal("-88", b.ToString());
#pragma warning disable SYSLIB0011
        BinaryFormatter formatter = new BinaryFormatter();
        MemoryStream stream = new MemoryStream();
        formatter.Serialize(stream, a);
        stream.Position = 0;
        Assert.Equal(1234567, (int)(SInt)formatter.Deserialize(stream));
#pragma warning restore SYSLIB0011
    }
}
