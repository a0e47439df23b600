/*
 * xUnit tests drive a TestGame harness through scripted commands ("drag i j i j", "wait", "call",
 * "press", "reserve i j", "show") and check the 5 by 5 board's token groups, the turn counter and
 * player stats. Board seeds the first level with extra tokens, and Group and Turn read the
 * outcome. Every test reads and writes the static TestGame.Stats and Match3.Instance, so each
 * builds its own game and disposes it with using. Two tests open a second TestGame on the first
 * one's DataPath to check what was saved.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class BoardTests
{
    // The first level (tokens 0 at (1,2) (1,3) (3,1), the tutorial's ghosts at (3,2) (3,3)) plus tokens
    // placed as "i j group"; AgeId 19 keeps the new-age window away, the primary tutorial is done.
    static TestGame Board(params string[] tokens)
    {
        TestGame game = new TestGame();
        TestGame.Stats.AgeId = 19;
        TestGame.Stats.GamePlayPrimaryTutorialFinished = true;
        // Each "i j group" string becomes an int triple, so "2 1 0" spawns a group 0 token at cell
        // (2,1). A string that is not three integers makes int.Parse throw or the indexing fail.
        // The returned game is not disposed here; callers wrap it in using.
        foreach (int[] t in tokens.Select(s => s.Split(' ').Select(int.Parse).ToArray()))
        {
            Match3.Instance.GameFieldSpawner.SpawnTokenAtCell(TestGame.Cell(t[0], t[1]), t[2]);
        }
        return game;
    }

    /// <summary>
    /// -1 marks an empty cell, so one int array can assert occupied and vacant cells together. The
    /// group is read only when a token is present.
    /// </summary>
    static int Group(int i, int j) => TestGame.Cell(i, j).m_Token != null ? TestGame.Cell(i, j).m_TokenGroup : -1;

    static int Turn => Match3.Instance.GameFieldLogic.TurnId;

    /// <summary>
    /// Ghosts are told apart by an alpha of exactly 0.5, an exact float comparison.
    /// </summary>
    static SpriteRenderer[] Ghosts() => Object.FindObjectsOfType<SpriteRenderer>().Where(r => r.color.a == 0.5f).ToArray();

    [Fact]
    public void LevelStartSpawnsByGameNumAndPreparesGhosts()
    {
        using TestGame game = new TestGame();
        game.Run("wait 0.5");
        Assert.True(TestGame.Stats.SessionInProgress);
        Assert.Contains("Tutorial 0 started", game.Log.ToString());
        // Ghost positions are mapped back to cells and sorted by y, so the check does not depend
        // on the order FindObjectsOfType returns.
        Assert.Equal(new[] { (3, 2), (3, 3) }, Ghosts().Select(r => Match3.Instance.GameField.GetCellByWorldPosition(r.transform.position).m_IJ)
            .Select(c => (c.x, c.y)).OrderBy(c => c.y));
        Assert.All(Ghosts(), r => Assert.Equal(0.75f, r.transform.localScale.x, 3));

        TestGame.Stats.Scores = 40;
        TestGame.Stats.LargeGroupId = 1;
        game.Run("call InGameUIController RestartLevel");
        Assert.Equal(new[] { 0, 0 }, new[] { (int)TestGame.Stats.Scores, (int)TestGame.Stats.LargeGroupId });
        // While the primary tutorial is unfinished, a restart is expected to lay out group 0
        // tokens at (2,1), (3,2) and (1,3).
        Assert.Equal(new[] { 0, 0, 0 }, new[] { Group(2, 1), Group(3, 2), Group(1, 3) });

        TestGame.Stats.GamePlayPrimaryTutorialFinished = true;
        game.Run("call InGameUIController RestartLevel");
        // k runs over the grid as cell (k % 5, k / 5) and keeps the occupied cells.
        var cells = Enumerable.Range(0, 25).Where(k => Group(k % 5, k / 5) != -1).ToArray();
        Assert.Equal(2, cells.Length);
        // The Manhattan distance between the two spawned tokens must not be 1. Cells 7 and 13,
        // which are (2,1) and (3,2), give 1 + 1 = 2 and pass. Cells 7 and 8 give 1 and fail.
        Assert.NotEqual(1, Mathf.Abs(cells[0] % 5 - cells[1] % 5) + Mathf.Abs(cells[0] / 5 - cells[1] / 5));
        Assert.Equal(3, (int)TestGame.Stats.GameNum);
    }

    [Fact]
    public void MoveSpawnsThePreparedTokensAndCostsEnergy()
    {
        using TestGame game = new TestGame();
        game.Run("drag 3 1 2 1");
        Assert.Equal(new[] { -1, 0, 0, 0 }, new[] { Group(3, 1), Group(2, 1), Group(3, 2), Group(3, 3) });
        Assert.Equal(2, Turn);
        Assert.Equal(149, (int)TestGame.Stats.Energy);

        // Neither drag counts as a move: the turn stays 2.
        game.Run("drag 2 1 4 1", "drag 3 2 3 3");
        Assert.Equal(2, Turn);

        TestGame.Stats.UnlimitedEnergy = 1;
        game.Run("drag 2 1 2 0");
        // With UnlimitedEnergy set, the move changes the board but energy stays at 149.
        Assert.Equal(new[] { 0, 0 }, new[] { Group(2, 1), Group(2, 0) });
        Assert.Equal(149, (int)TestGame.Stats.Energy);
    }

    [Fact]
    public void MergeChainsPayAndRaiseTheGroup()
    {
        using TestGame game = Board("2 1 0", "2 3 0", "3 2 1", "4 2 1", "3 3 1", "0 0 19", "1 0 19", "0 2 19");
        TestGame.Stats.Energy = 100;
        string screen = game.Run("drag 2 1 2 2", "show");
        Assert.Equal(2, Group(2, 2));
        Assert.Equal(new[] { -1, -1, -1, -1 }, new[] { Group(1, 2), Group(1, 3), Group(2, 3), Group(4, 2) });
        // The expected 120 reads as two merges. The dragged token joins the group 0 tokens at
        // (1,2), (1,3) and (2,3), four tokens at 10 each. The resulting group 1 token joins (3,2),
        // (4,2) and (3,3), four tokens at 20 each.
        Assert.Equal(4 * 10 + 4 * 20, (int)TestGame.Stats.Scores);
        Assert.Equal(255, (int)TestGame.Stats.Money);
        Assert.Equal(10, (int)TestGame.Stats.Culture);
        Assert.Equal(104, (int)TestGame.Stats.Energy);
        Assert.Contains("ComboPopup", screen);

        // Joins the group 19 tokens at (0,0), (1,0) and (0,1), the group that AgeId 19 allows. The
        // cell (0,0) is left empty.
        game.Run("drag 0 2 0 1");
        Assert.Equal(25, (int)TestGame.Stats.Crystals);
        Assert.Equal(19, (int)TestGame.Stats.LargeGroupId);
        Assert.Equal(-1, Group(0, 0));
    }

    [Fact]
    public void NewAgeRaisesAgeAndPaysCrystals()
    {
        using TestGame game = new TestGame();
        // The first drag turns the ghosts into group 0 tokens. The second drag merges group 0 into
        // group 1, which raises AgeId, LargeGroupId and Crystals to 1.
        string screen = game.Run("drag 3 1 2 1", "drag 2 1 2 2", "show");
        Assert.Equal(1, Group(2, 2));
        Assert.Equal(new[] { 1, 1, 1 }, new[] { (int)TestGame.Stats.AgeId, (int)TestGame.Stats.LargeGroupId, (int)TestGame.Stats.Crystals });
        Assert.Contains("NewAgeAchievedWindow", screen);
        Assert.Contains("achievement_age_1", screen);
    }

    [Fact]
    public void FullBoardEndsTheGameAndSaves()
    {
        string data;
        // Cell (i,j) gets group (i + 2j) % 5, so horizontal neighbours differ by 1 and vertical
        // ones by 2 modulo 5, and no two neighbours share a group. For example, (0,0), (1,0) and
        // (0,1) hold 0, 1 and 2. Cells (3,2) and (3,3) are left to the first level's ghosts.
        using (TestGame game = Board(Enumerable.Range(0, 25).Select(k => $"{k % 5} {k / 5} {(k % 5 + 2 * (k / 5)) % 5}")
            .Where(s => !s.StartsWith("3 2") && !s.StartsWith("3 3")).ToArray()))
        {
            data = game.DataPath;
            TestGame.Stats.Scores = 700;
            TestGame.Stats.BestScores = 300;
            // The group 3 token from (4,2) lands on (3,2) and the ghosts spawn group 0 at (3,3)
            // and (4,2). The board is then full, which ends the session.
            Assert.Contains("ResultsWindow", game.Run("drag 4 2 3 2", "show"));
            Assert.Equal(new[] { 3, 0, 0 }, new[] { Group(3, 2), Group(3, 3), Group(4, 2) });
            Assert.False(TestGame.Stats.SessionInProgress);
        }
        using TestGame second = new TestGame(data);
        Assert.Equal(700, (int)TestGame.Stats.BestScores);
        Assert.Equal(2, (int)TestGame.Stats.GameNum);
    }

    [Fact]
    public void MoveWithoutEnergyIsRefused()
    {
        using TestGame game = new TestGame();
        TestGame.Stats.Energy = 0;
        Assert.Contains("OutOfEnergyWindow", game.Run("drag 3 1 2 1", "show"));
        // The refused move leaves the token at (3,1) and the turn at 1.
        Assert.Equal(0, Group(3, 1));
        Assert.Equal(1, Turn);
    }

    [Fact]
    public void WarehouseObjectsGoOntoTheBoard()
    {
        using TestGame game = new TestGame();
        string screen = game.Run("call InGameUIController OpenCharactersShop", "press Item 1/BuyButton", "show");
        Assert.Contains("reserve 0", screen);
        Assert.Equal("token_0", Glue.Instance.m_ShopButtonDecor.transform.FindChild("Icon").GetComponent<SpriteRenderer>().sprite.name);
        TestGame.Cell(0, 0).m_Hole = true;
        // A hole and a cell occupied by a first-level token both refuse the warehouse object, so
        // the turn stays 1.
        game.Run("reserve 0 0", "reserve 1 2");
        Assert.Equal(1, Turn);
        game.Run("reserve 4 4");
        Assert.Equal(new[] { 0, 2 }, new[] { Group(4, 4), Turn });
        Assert.True(Match3.Instance.GameFieldWarehouse.IsWarehouseEmpty());

        game.Run("call InGameUIController OpenCharactersShop", "press Item 1000/BuyButton", "reserve 0 4");
        Assert.Equal(999, (int)TestGame.Stats.WarehouseObjectId);
        // Across the two reserves after buying item 1000, the turn rises only once, from 2 to 3,
        // and (3,1) ends up empty.
        game.Run("reserve 3 1");
        Assert.Equal(new[] { -1, 3 }, new[] { Group(3, 1), Turn });
    }

    [Fact]
    public void LevelInProgressIsRestoredWithTheWarehouse()
    {
        string data, board;
        using (TestGame game = new TestGame())
        {
            data = game.DataPath;
            TestGame.Stats.GamePlayPrimaryTutorialFinished = true;
            // Keeps the text between "reserve" and "screen:" in the show output. It holds the
            // warehouse content followed by the board.
            board = game.Run("drag 3 1 2 1", "call InGameUIController OpenCharactersShop", "press Item 1000/BuyButton", "show").Split("reserve")[1].Split("screen:")[0];
            game.Run("call InGameUIController OpenMap");
        }
        using TestGame second = new TestGame(data);
        Assert.StartsWith(" 999", board);
        Assert.Equal(board, second.Run("show").Split("reserve")[1].Split("screen:")[0]);
        second.Run("call MapUIController PlayGame", "reserve 2 1");
        // Reserving the item 1000 object onto the token moved to (2,1) empties that cell.
        Assert.Equal(-1, Group(2, 1));
    }

    [Fact]
    public void IdleAnimationPlaysOneTokenASecond()
    {
        using TestGame game = new TestGame();
        Animator[] animators = new[] { (1, 2), (1, 3), (3, 1) }.Select(c => TestGame.Cell(c.Item1, c.Item2).m_Token.GetComponent<Animator>()).ToArray();
        Assert.DoesNotContain(animators, a => a.enabled);
        // The seed fixes which of the three tokens starts its idle animation within the 1.1
        // seconds. The assert only needs exactly one to be playing.
        Random.InitState(3);
        game.Run("wait 1.1");
        Animator playing = animators.Single(a => a.enabled);
        Match3.Instance.GameFieldTokenAnimator.StopTokenIdleAnimation(playing.gameObject);
        Assert.False(playing.enabled);
        Assert.Equal(0.0f, playing.NormalizedTime);
    }

    [Fact]
    public void GroupRewardsPayBeyondThreeUpToTheLimit()
    {
        using TestGame game = new TestGame();
        PlayerStats stats = TestGame.Stats;
        // Group rewards are 0 for three tokens, 20 for seven tokens of group 0, 40 for group 1 and
        // 0 for group 19.
        Assert.Equal(new[] { 0, 20, 40, 0 }, new[] { stats.GetResourceRewardForGroup(0, 3), stats.GetResourceRewardForGroup(0, 7),
            stats.GetResourceRewardForGroup(1, 7), stats.GetResourceRewardForGroup(19, 7) });
        stats.Money = stats.MoneyGlobalLimit - 12;
        // The reward is cut to the 12 left below MoneyGlobalLimit. Once money is already above the
        // limit, the reward is 0.
        Assert.Equal(12, stats.GetResourceRewardForGroup(0, 7));
        stats.Money = stats.MoneyGlobalLimit + 5;
        Assert.Equal(0, stats.GetResourceRewardForGroup(0, 7));
        Assert.Equal(new[] { 0, 25, 40 }, new[] { stats.GetCrystalsRewardForGroup(18, 6), stats.GetCrystalsRewardForGroup(19, 2), stats.GetCrystalsRewardForGroup(19, 6) });
        Assert.Equal(new[] { 0, 3, 5 }, new[] { stats.GetCrystalsRewardForAge(0), stats.GetCrystalsRewardForAge(3), stats.GetCrystalsRewardForAge(8) });

        int limit = stats.MoneyGlobalLimit;
        stats.BuildingConstructed(5);
        Assert.True(stats.MoneyGlobalLimit > limit);
        Assert.Equal(GameConfiguration.Instance.GetEnergyGlobalLimit(5), (int)stats.EnergyGlobalLimit);
    }

    [Fact]
    public void EnergyRewardsAndSpending()
    {
        using TestGame game = new TestGame();
        PlayerStats stats = TestGame.Stats;
        stats.Energy = 100;
        // Expected rewards grow by 5 per token after the first and stop at 20. A sequence of 9
        // gives the same 20 as a sequence of 5.
        Assert.Equal(new[] { 0, 5, 10, 15, 20, 20 }, new[] { 1, 2, 3, 4, 5, 9 }.Select(stats.GetEnergyRewardForSequence));
        stats.Energy = stats.EnergyGlobalLimit - 3;
        Assert.Equal(3, stats.GetEnergyRewardForSequence(5));
        stats.Energy = stats.EnergyGlobalLimit + 3;
        Assert.Equal(0, stats.GetEnergyRewardForSequence(5));

        stats.Energy = 0;
        stats.DecrementEnergy();
        // DecrementEnergy goes below zero. With UnlimitedEnergy set it leaves the value unchanged.
        Assert.Equal(-1, (int)stats.Energy);
        stats.UnlimitedEnergy = 1;
        stats.DecrementEnergy();
        Assert.Equal(-1, (int)stats.Energy);
    }
}
