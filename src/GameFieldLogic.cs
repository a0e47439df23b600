/*
 * Runs a turn after each player action. The turn finds the cell that was acted on and merges
 * connected groups there in a chain. Then it spawns new tokens, advances TurnId, spends one energy
 * and saves the board to PlayerStats. The saved board is the reference that the next GetActionCell
 * compares against, so every turn must end through FinishTurn. A board with no empty non-hole cell
 * ends the game.
 */
using System.Collections.Generic;
using UnityEngine;

public class GameFieldLogic
{
	public enum LogicState
	{
		ST_WAIT_PLAYER_ACTION,
		ST_PROCESS_TURN
	}

	/// <summary>
	/// Three or more orthogonally connected tokens of one group make a merge.
	/// </summary>
	private const int m_MinTokensInGroup = 3;

	private Match3 m_Match3 = null;

	public LogicState CurrentState { get; set; }
	public int TurnId { get; set; }
	public bool Initialized { get; set; }

	public GameFieldLogic(Match3 match3)
	{
		m_Match3 = match3;
		CurrentState = LogicState.ST_WAIT_PLAYER_ACTION;
		// Turns start at 1 and Reset sets a cell's stamp to 0, so an idle cell never matches the
		// current turn.
		TurnId = 1;
	}

	/**
	* Ends the player's action (a token moved or a reserve object put on the board) and runs the turn.
	*/
	public void DeactivateCurrentState()
	{
		CurrentState = LogicState.ST_PROCESS_TURN;

		GameFieldCell cell = GetActionCell();
		if(cell != null)
		{
			// Without an action cell, the turn still finishes, with no merge.
			ResolveMatches(cell);
		}

		FinishTurn();
	}

	/**
	* The token destroyer: the token goes without scores, then the turn runs with no merge.
	*/
	public void DestroyTokenAsync(int i, int j)
	{
		// The token goes back to the pool with no events, and the turn finishes before this
		// returns.
		CurrentState = LogicState.ST_PROCESS_TURN;

		GameFieldCell cell = m_Match3.GameField.GetCellAt(i, j);
		ReleaseToken(cell);

		FinishTurn();
	}

	public void SaveGameFieldState()
	{
		GameField gameField = m_Match3.GameField;
		for(int j = 0; j < GameField.Height; ++j)
		{
			for(int i = 0; i < GameField.Width; ++i)
			{
				GameFieldCell cell = gameField.GetCellAt(i, j);
				PlayerStats.GameFieldCellData data = new PlayerStats.GameFieldCellData();
				// Empty cells are saved as -1, which is the value the second pass of GetActionCell
				// looks for.
				data.m_TokenGroup = cell.m_Token != null ? cell.m_TokenGroup : -1;
				data.m_IJ = cell.m_IJ;
				data.m_Hole = cell.m_Hole;
				PlayerStats.Instance.SetGameFieldCellData(i, j, data);
			}
		}
	}

	/**
	* A moved token is stamped with the current turn. Else the board in PlayerStats is the one left
	* by the last turn, so the cell acted on is the one that has got a token since (the warehouse).
	*/
	private GameFieldCell GetActionCell()
	{
		GameField gameField = m_Match3.GameField;
		for(int j = 0; j < GameField.Height; ++j)
		{
			for(int i = 0; i < GameField.Width; ++i)
			{
				GameFieldCell cell = gameField.GetCellAt(i, j);
				// The first pass returns the first token in row order that was stamped this turn.
				if(cell.m_Token != null && cell.m_LastActivityTurnId == TurnId)
				{
					return cell;
				}
			}
		}
		for(int j = 0; j < GameField.Height; ++j)
		{
			for(int i = 0; i < GameField.Width; ++i)
			{
				GameFieldCell cell = gameField.GetCellAt(i, j);
				// The second pass finds a token on a cell that was saved empty, such as a reserve
				// object dropped there.
				if(cell.m_Token != null && PlayerStats.Instance.GetGameFieldCellData(i, j).m_TokenGroup == -1)
				{
					return cell;
				}
			}
		}
		return null;
	}

	private void ResolveMatches(GameFieldCell cell)
	{
		int chainLength = 0;
		// Each pass merges the group holding cell and spawns the next group on that same cell, and
		// the loop then tries to merge the new token. For example, three group-2 tokens become one
		// group-3 token, which merges again if it touches two more group-3 tokens, so chainLength
		// reaches 2.
		while(cell.m_Token != null)
		{
			// The group is read before release, because ReleaseToken resets it to -1.
			int group = cell.m_TokenGroup;
			List<GameFieldCell> tokens = CollectConnectedTokens(cell);
			if(tokens.Count < m_MinTokensInGroup)
			{
				break;
			}

			foreach(GameFieldCell token in tokens)
			{
				GameEventDispatcher.Instance.TokenDestroyed(group, token.m_IJ);
				ReleaseToken(token);
			}
			GameEventDispatcher.Instance.TokensGroupDestroyed(group, cell.m_IJ, tokens.Count);
			++chainLength;

			// the last group merges into nothing
			if(group + 1 < PlayerStats.m_MaxAgesCount)
			{
				// At the top group nothing spawns, so the cell stays empty and the loop ends.
				m_Match3.GameFieldSpawner.SpawnTokenAtCell(cell, group + 1);
				GameEventDispatcher.Instance.TokenSpawnedAfterMatch(group + 1, cell.m_IJ);
			}
		}

		if(chainLength >= 1)
		{
			GameEventDispatcher.Instance.ComboHappened(chainLength);
		}
	}

	private List<GameFieldCell> CollectConnectedTokens(GameFieldCell origin)
	{
		GameField gameField = m_Match3.GameField;
		// The list is both the queue and the visited set of a breadth-first fill over the four
		// orthogonal neighbours. It always holds the origin, so its count is at least 1.
		Vec2Int[] directions = { new Vec2Int(-1, 0), new Vec2Int(1, 0), new Vec2Int(0, -1), new Vec2Int(0, 1) };

		List<GameFieldCell> tokens = new List<GameFieldCell>();
		tokens.Add(origin);
		for(int k = 0; k < tokens.Count; ++k)
		{
			foreach(Vec2Int direction in directions)
			{
				GameFieldCell neighbor = gameField.GetCellAt(tokens[k].m_IJ + direction);
				if(neighbor != null && neighbor.m_Token != null && neighbor.m_TokenGroup == origin.m_TokenGroup
						&& tokens.Contains(neighbor) == false)
				{
					tokens.Add(neighbor);
				}
			}
		}
		return tokens;
	}

	private void ReleaseToken(GameFieldCell cell)
	{
		// The idle animation stops before the object is parked in the pool.
		m_Match3.GameFieldTokenAnimator.StopTokenIdleAnimation(cell.m_Token);
		m_Match3.GameFieldPool.ReleaseTokenGameObject(cell.m_Token);
		cell.Reset();
	}

	private void FinishTurn()
	{
		GameFieldSpawner spawner = m_Match3.GameFieldSpawner;
		spawner.SpawnTokens();
		TurnId += 1;
		// This runs after the increment, so it sees the next turn's id.
		spawner.PrepareForSpawning();

		PlayerStats.Instance.DecrementEnergy();
		// The save comes after spawning, so the reference board for the next turn includes the new
		// tokens.
		SaveGameFieldState();

		CurrentState = LogicState.ST_WAIT_PLAYER_ACTION;
		GameEventDispatcher.Instance.NewTurnStarted();

		if(IsGameFieldFull())
		{
			// The best score keeps the higher of the old best and the current score, and the data
			// is written after GameOver is raised.
			PlayerStats.Instance.BestScores = Mathf.Max((int)PlayerStats.Instance.BestScores, (int)PlayerStats.Instance.Scores);
			PlayerStats.Instance.SessionInProgress = false;
			GameEventDispatcher.Instance.GameOver();
			PlayerStats.Instance.SerializeData();
		}
	}

	private bool IsGameFieldFull()
	{
		GameField gameField = m_Match3.GameField;
		for(int j = 0; j < GameField.Height; ++j)
		{
			for(int i = 0; i < GameField.Width; ++i)
			{
				GameFieldCell cell = gameField.GetCellAt(i, j);
				// Holes count as filled.
				if(cell.m_Token == null && cell.m_Hole == false)
				{
					return false;
				}
			}
		}
		return true;
	}
}
