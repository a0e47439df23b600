/*
 * Checks which saved progress a start loads when a local properties file and a cloud copy under
 * DataPath/cloud disagree or are broken. Saved writes one run's stats and returns its path,
 * EditLocal changes only the local copy through PlayerStatsUtil, and CloudWithAge builds a cloud
 * payload with another age. Each later TestGame on the same path loads again, and the tests read
 * the outcome from TestGame.Stats and from the log lines that name the chosen or failed save.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

public class ProgressTests
{
    /// <summary>
    /// Passed by ref so that the lambda's changes land on the same value that EditLocal then
    /// serializes.
    /// </summary>
    delegate void Edit(ref PlayerStats.Data data);

    // A first start with this progress (the next start opens the map), saved to the local file and the cloud.
    static string Saved(int age, long played, Action<PlayerStats> more = null)
    {
        using TestGame game = new TestGame();
        PlayerStats s = TestGame.Stats;
        s.GamePlayPrimaryTutorialFinished = s.GamePlayTutorialFinished = true;
        s.AgeId = age;
        s.PlayedTime = played;
        more?.Invoke(s);
        s.SerializeData();
        return game.DataPath;
    }

    /// <summary>
    /// Only the local file is rewritten, so the cloud copy keeps the values that Saved wrote and
    /// the two copies differ.
    /// </summary>
    static void EditLocal(Edit edit)
    {
        PlayerStats.Data data = PlayerStatsUtil.DeserializeFromFile("properties");
        edit(ref data);
        PlayerStatsUtil.SerializeToFile(data, "properties");
    }

    static byte[] CloudWithAge(string dir, int age)
    {
        PlayerStats.Data data = PlayerStatsUtil.DeserializeFromByteArray(File.ReadAllBytes(Path.Combine(dir, "cloud", "gpg-properties.dat")));
        // Both age fields are set. ExtraDataKeepsGroupsAbove16 shows that for ages above 16 the
        // main field holds 16 and the extra data holds the real age.
        data.m_AgeId = data.m_ExtraData.m_AgeId = age;
        return PlayerStatsUtil.SerializeToByteArray(data);
    }

    [Fact]
    public void SecondStartLoadsTheSavedProgress()
    {
        string data;
        using (TestGame first = new TestGame())
        {
            data = first.DataPath;
            // A start on a fresh path finds no local save.
            Assert.Contains("[SaveGame][Local] Savegame does not exist yet", first.Log.ToString());
            // The two drags finish a level at age 1 worth 30 scores, which the second start reads
            // back.
            first.Run("drag 3 1 2 1", "drag 2 1 1 1", "call InGameUIController NewAgeAchievedWindowOnCloseButtonPressed");
            TestGame.Stats.WarehouseObjectId = 2;
            first.Run("call InGameUIController OpenMap", "call MapStateController SelectBuilding 0",
                "call MapUIController BMConstruct", "call MapUIController ConfirmConstruct", "call MapUIController PlayGame");
        }
        using TestGame second = new TestGame(data);
        // Both copies written by the first run are found, and the map opens with the building,
        // warehouse, tutorial and board cell restored.
        Assert.Contains("Found 2 saved games", second.Log.ToString());
        Assert.Contains("state: map", second.Run("show"));
        Assert.NotEqual(Building.State.ST_UNLOCKED, MapStateController.Instance.GetBuildingByIdx(0).CurrentState);
        Assert.Equal(1, (int)TestGame.Stats.AgeId);
        Assert.Equal(30, (int)TestGame.Stats.Scores);
        Assert.Equal(2, (int)TestGame.Stats.WarehouseObjectId);
        Assert.True(TutorialSystem.Instance.IsTutorialFinished(6));
        Assert.Equal(1, (int)TestGame.Stats.GetGameFieldCellData(1, 1).m_TokenGroup);
    }

    [Fact]
    public void TheChainPicksTheLaterAgeThenTheLongerPlayedTime()
    {
        string data = Saved(3, 100);
        // The local copy now holds age 2 with 1000 s, and the cloud copy still holds age 3 with
        // 100 s. The later age wins despite less time, and the log shows 100 s as 0:01:40.
        EditLocal((ref PlayerStats.Data d) => { d.m_AgeId = d.m_ExtraData.m_AgeId = 2; d.m_PlayedTime = 1000; });
        using (TestGame game = new TestGame(data))
        {
            Assert.Contains("Chose the one with played time 0:01:40", game.Log.ToString());
            Assert.Equal(3, (int)TestGame.Stats.AgeId);
        }
        // With age 3 in both copies, the longer played time of 1000 s, from the local file, wins.
        EditLocal((ref PlayerStats.Data d) => { d.m_AgeId = d.m_ExtraData.m_AgeId = 3; d.m_PlayedTime = 1000; });
        using (new TestGame(data))
        {
            Assert.Equal(1000, TestGame.Stats.PlayedTime);
        }
    }

    [Fact]
    public void AnotherVersionIsIgnoredAndAnUnfinishedPrimaryTutorialLoadsOnlyCrystals()
    {
        string data = Saved(3, 100, s => s.Crystals = 42);
        // After the local version is changed, only one save is counted and neither crystals nor
        // age load.
        EditLocal((ref PlayerStats.Data d) => d.m_Version++);
        using (TestGame game = new TestGame(data, declineSignIn: true))
        {
            Assert.Contains("Found 1 saved games", game.Log.ToString());
            Assert.Equal(0, (int)TestGame.Stats.Crystals);
            Assert.Equal(0, (int)TestGame.Stats.AgeId);
        }
        // With the primary tutorial unfinished, only the 42 crystals load: age stays 0 and play
        // starts on the board, not on the map.
        data = Saved(3, 100, s => { s.Crystals = 42; s.GamePlayPrimaryTutorialFinished = false; });
        using (TestGame game = new TestGame(data, declineSignIn: true))
        {
            Assert.Equal(42, (int)TestGame.Stats.Crystals);
            Assert.Equal(0, (int)TestGame.Stats.AgeId);
            Assert.Contains("state: game", game.Run("show"));
        }
    }

    [Fact]
    public void ExtraDataKeepsGroupsAbove16()
    {
        // Age 18 and group 18 exceed the main fields. The local file stores 16 and -1 there, while
        // the extra data keeps the real values that loading restores.
        string data = Saved(18, 0, s =>
        {
            s.LargeGroupId = 18;
            s.Money = 10000000;
            s.WarehouseObjectId = 25;
            s.SetGameFieldCellData(0, 0, new PlayerStats.GameFieldCellData { m_TokenGroup = 18 });
        });
        PlayerStats.Data local = PlayerStatsUtil.DeserializeFromFile("properties");
        Assert.Equal(16, (int)local.m_AgeId);
        Assert.Equal(-1, (int)local.m_GameFieldData[0].m_TokenGroup);
        using TestGame game = new TestGame(data);
        Assert.Equal(18, (int)TestGame.Stats.AgeId);
        Assert.Equal(18, (int)TestGame.Stats.LargeGroupId);
        // Warehouse 25 loads as 19, and 10,000,000 money is cut to the money limit for 19.
        Assert.Equal(19, (int)TestGame.Stats.WarehouseObjectId);
        Assert.Equal(18, (int)TestGame.Stats.GetGameFieldCellData(0, 0).m_TokenGroup);
        Assert.Equal(GameConfiguration.Instance.GetMoneyGlobalLimit(19), (int)TestGame.Stats.Money);
    }

    [Fact]
    public void ABrokenFileLoadsAsFailureAndABrokenCloudSaveIsKept()
    {
        string data = Saved(3, 100);
        string local = Path.Combine(data, "properties.bin");
        // Keeping only the first 40 bytes breaks the local file, so loading falls back to the one
        // readable save, the cloud copy at age 3.
        File.WriteAllBytes(local, File.ReadAllBytes(local)[..40]);
        using (TestGame game = new TestGame(data))
        {
            Assert.Contains("Failed to deserialize data from file", game.Log.ToString());
            Assert.Contains("Found 1 saved games", game.Log.ToString());
            Assert.Equal(3, (int)TestGame.Stats.AgeId);
        }
        // With the cloud folder removed as well, nothing is found and a new game at age 0 starts.
        Directory.Delete(Path.Combine(data, "cloud"), true);
        using (TestGame game = new TestGame(data))
        {
            Assert.Contains("Found 0 saved games", game.Log.ToString());
            Assert.Contains("state: game", game.Run("show"));
            Assert.Equal(0, (int)TestGame.Stats.AgeId);
        }
        string cloud = Path.Combine(data, "cloud", "gpg-properties.dat");
        Directory.CreateDirectory(Path.GetDirectoryName(cloud));
        // A 40-byte cloud file of zeros fails to deserialize, and SerializeData leaves it exactly
        // as it was.
        File.WriteAllBytes(cloud, new byte[40]);
        using (TestGame game = new TestGame(data))
        {
            TestGame.Stats.SerializeData();
            Assert.Equal(new byte[40], File.ReadAllBytes(cloud));
            Assert.Contains("Failed to deserialize saved game", game.Log.ToString());
        }
    }

    [Fact]
    public void CloudSavesAndItsConflictPicksTheBetterVersion()
    {
        string data = Saved(3, 100);
        using TestGame game = new TestGame(data);
        Assert.Contains("ReadBinaryData Success", game.Log.ToString());
        bool better = false;
        // An unmerged cloud version at age 1 is not better than the loaded age 3. One at age 5 is
        // better, its data reaches the callback, and conflicts are resolved before the next
        // commit.
        GooglePlayGames.StandInCloud.PutUnmergedVersion("gpg-properties", CloudWithAge(data, 1), TimeSpan.FromSeconds(500));
        TestGame.Stats.StorageContainsBetterData((b, d) => better = b);
        Assert.False(better);
        GooglePlayGames.StandInCloud.PutUnmergedVersion("gpg-properties", CloudWithAge(data, 5), TimeSpan.FromSeconds(100));
        TestGame.Stats.StorageContainsBetterData((b, d) => better = b && d.m_ExtraData.m_AgeId == 5);
        Assert.True(better);
        Assert.Contains("Resolve conflicts", game.Log.ToString());
        TestGame.Stats.SerializeData();
        Assert.Contains("CommitUpdate Success", game.Log.ToString());
    }

    [Fact]
    public void FakeCloudWorksOnlySignedInAfterItsDelay()
    {
        string dir;
        PlayerStats.Data data;
        bool? loaded = null, saved = null;
        using (TestGame game = new TestGame())
        {
            dir = game.DataPath;
            TestGame.Stats.SerializeData();
            data = PlayerStatsUtil.DeserializeFromFile("properties");
            PlayerStatsFakeCloudStorage fake = new PlayerStatsFakeCloudStorage();
            // Fake storage answers after a delay. An empty load reports false within 3 s, a save
            // reports success within 2 s, and a load issued at the same moment reports success
            // only by 3 s.
            fake.LoadAsync((r, d) => loaded = r);
            Assert.Contains("[FakeCloud] Savegame does not exist yet", game.Run("wait 3"));
            Assert.False(loaded);
            fake.SaveAsync(data, r => saved = r);
            fake.LoadAsync((r, d) => loaded = r);
            game.Run("wait 2");
            Assert.True(saved);
            Assert.False(loaded);
            game.Run("wait 1");
            Assert.True(loaded);
        }
        // With sign-in declined, both the save and the load report false.
        using (TestGame game = new TestGame(dir, declineSignIn: true))
        {
            PlayerStatsFakeCloudStorage fake = new PlayerStatsFakeCloudStorage();
            fake.SaveAsync(data, r => saved = r);
            fake.LoadAsync((r, d) => loaded = r);
            game.Run("wait 3");
            Assert.False(saved);
            Assert.False(loaded);
        }
    }

    [Fact]
    public void LateSignInLoadsBetterProgressFromTheCloud()
    {
        // Building 0 is constructed before saving. Deleting properties.bin leaves the cloud as the
        // only copy of the age-3 progress.
        string data = Saved(3, 100, s => MapStateController.Instance.GetBuildingByIdx(0).Construct());
        File.Delete(Path.Combine(data, "properties.bin"));
        using TestGame game = new TestGame(data, declineSignIn: true);
        // While signed out, the leaderboard button reports neither progress nor score, and play
        // stays on the board.
        string log = game.Run("drag 3 1 2 1", "drag 2 1 1 1", "call InGameUIController ResultsWindowOnLeaderboardsButtonPressed", "show");
        Assert.DoesNotContain("ReportProgress", log);
        Assert.DoesNotContain("ReportScore", log);
        Assert.Contains("state: game", log);
        // Once sign-in is allowed, the same button reports the score, loads the age-3 progress
        // from the cloud and switches to the map.
        Social.StandInDeclinesSignIn = false;
        log = game.Run("call InGameUIController ResultsWindowOnLeaderboardsButtonPressed", "show");
        Assert.Contains("ReportScore", log);
        Assert.Contains("state: map", log);
        Assert.Equal(3, (int)TestGame.Stats.AgeId);
        long played = TestGame.Stats.PlayedTime;
        // Played time keeps counting after the load: a 5 s wait adds 5.
        game.Run("wait 5");
        Assert.Equal(played + 5, TestGame.Stats.PlayedTime);
        Assert.NotEqual(Building.State.ST_UNLOCKED, MapStateController.Instance.GetBuildingByIdx(0).CurrentState);
        game.Run("call MapUIController PlayGame");
        Assert.Null(TestGame.Cell(1, 1).m_Token);
        Assert.NotNull(TestGame.Cell(3, 1).m_Token);
    }

    [Fact]
    public void LateSignInRestoresTheBoardOfABetterSession()
    {
        // The save holds age 2, an unfinished gameplay tutorial and a group-2 token at (4, 4), and
        // only the cloud copy is left.
        string data = Saved(2, 100, s =>
        {
            s.GamePlayTutorialFinished = false;
            s.SetGameFieldCellData(4, 4, new PlayerStats.GameFieldCellData { m_TokenGroup = 2, m_IJ = new Vec2Int(4, 4) });
        });
        File.Delete(Path.Combine(data, "properties.bin"));
        using TestGame game = new TestGame(data, declineSignIn: true);
        Social.StandInDeclinesSignIn = false;
        // A late sign-in restores that board, and a drag from (4, 4) then shows as turn 2.
        game.Run("call InGameUIController ResultsWindowOnLeaderboardsButtonPressed");
        Assert.Equal(2, TestGame.Cell(4, 4).m_TokenGroup);
        Assert.Contains("turn 2", game.Run("drag 4 4 4 3", "show"));
    }

    [Fact]
    public void SocialButtonsReportAndOpenLinks()
    {
        using TestGame game = new TestGame();
        // The reported score is BestScores (77), while sharing carries this game's 30.
        TestGame.Stats.BestScores = 77;
        Assert.True(SocialUtils.Instance.IsUserAuthenticatedInSocialPlatform());
        string log = game.Run("drag 3 1 2 1", "drag 2 1 1 1", "call InGameUIController ResultsWindowOnLeaderboardsButtonPressed",
            "call InGameUIController ResultsWindowOnAchievementsButtonPressed", "call InGameUIController ResultsWindowOnShareButtonPressed",
            "call InGameUIController ShowRateGameWindow", "show", "call InGameUIController ConfirmRateGame");
        Assert.Contains("ReportProgress achievement_age_1 ", log);
        Assert.Contains("ReportScore 77 to", log);
        Assert.Contains("ShowAchievementsUI", log);
        Assert.Contains("OpenURL: https://example.invalid/share?score=30", log);
        Assert.Contains("RateGameWindow", log);
        Assert.Contains("OpenURL: market://", log);
    }
}
