/*
 * Checks the first start (game screen, money 250, energy 150, three starting tokens, no saved
 * games), the growth of played time, and that a saved finished gameplay tutorial makes the next
 * start open the map instead.
 */
using Xunit;

public class StartTests
{
    [Fact]
    public void FirstStartOpensTheFirstLevel()
    {
        using TestGame game = new TestGame();
        string screen = game.Run("show");

        Assert.Contains("state: game", screen);
        Assert.Contains("money 250/", screen);
        Assert.Contains("energy 150/", screen);
        Assert.Equal(new[] { "(1,2)", "(1,3)", "(3,1)" }, Tokens());
        Assert.Contains("Found 0 saved games", game.Log.ToString());
    }

    [Fact]
    public void PlayedTimeGrowsByLongTicks()
    {
        using TestGame game = new TestGame();
        long before = TestGame.Stats.PlayedTime;
        game.Run("wait 11");
        // After wait 11 the counter has grown by exactly 10, so a step that is not yet complete is
        // not counted.
        Assert.Equal(before + 10, TestGame.Stats.PlayedTime);
    }

    [Fact]
    public void SecondStartAfterTheGameplayTutorialOpensTheMap()
    {
        string data;
        using (TestGame first = new TestGame())
        {
            data = first.DataPath;
            TestGame.Stats.GamePlayPrimaryTutorialFinished = true;
            TestGame.Stats.GamePlayTutorialFinished = true;
            // The flags are written into the data folder before the first game is disposed, so the
            // second game started on the same folder loads them.
            TestGame.Stats.SerializeData();
        }
        using TestGame second = new TestGame(data);
        Assert.Contains("state: map", second.Run("show"));
    }

    static string[] Tokens()
    {
        System.Collections.Generic.List<string> cells = new System.Collections.Generic.List<string>();
        // Columns in the outer loop and rows in the inner one list the tokens column by column,
        // which fixes the expected order (1,2), (1,3), (3,1).
        for (int i = 0; i < GameField.Width; ++i)
        {
            for (int j = 0; j < GameField.Height; ++j)
            {
                if (TestGame.Cell(i, j).m_Token != null)
                {
                    cells.Add(string.Format("({0},{1})", i, j));
                }
            }
        }
        return cells.ToArray();
    }
}
