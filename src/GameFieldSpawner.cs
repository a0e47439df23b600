/*
 * Chooses where and which tokens appear on the match-3 field, and places them through the pool on
 * m_Match3. Each turn, PrepareForSpawning rescans and shuffles the empty cells, picks the first
 * few and shows semi-transparent previews there. SpawnTokens later turns those previews into real
 * tokens, handles previews whose cell was filled in the meantime, and releases the preview
 * objects. m_EmptyCells and m_EmptyCellsNum are shared scratch state rebuilt by
 * UpdateEmptyCellsArray, which must run before GetSpawnTokensPerTurnNum reads the count. Every
 * real token placement except RestoreTokenAtCell goes through SpawnTokenAtCell, which also raises
 * the player's largest group and age.
 */
using System;
using UnityEngine;

public class GameFieldSpawner
{
	/// <summary>
	/// Capacity of the preview array. It matches the largest count GetSpawnTokensPerTurnNum can
	/// return (3), so PrepareForSpawning never writes past it.
	/// </summary>
	private const int m_MaxSpawnPreparationInfoSize = 3;
	private const int m_MaxSpawnTokensPerTurn = 3;

	private Match3 m_Match3 = null;

	/// <summary>
	/// Previews created by PrepareForSpawning. Only the first m_SpawnPreparationInfoNum entries are
	/// live, and each owns a pool object until ClearSpawnPreparationInfo releases it.
	/// </summary>
	private NewTokenInfo[] m_SpawnPreparationInfo = null;
	private int m_SpawnPreparationInfoNum = 0;

	/// <summary>
	/// Sized for every field cell, so the scan in UpdateEmptyCellsArray cannot overflow it. Only
	/// the first m_EmptyCellsNum entries are valid, and they are in shuffled order.
	/// </summary>
	private Vec2Int[] m_EmptyCells = null;
	private int m_EmptyCellsNum = 0;

	public GameFieldSpawner(Match3 match3)
	{
		m_Match3 = match3;
		m_SpawnPreparationInfo = new NewTokenInfo[m_MaxSpawnPreparationInfoSize];
		m_SpawnPreparationInfoNum = 0;

		m_EmptyCells = new Vec2Int[GameField.Width * GameField.Height];
		m_EmptyCellsNum = 0;
	}

	public void SpawnInitialTokens()
	{
		// Games 0 and 1 get fixed group-0 layouts, later games get random isolated tokens, and a
		// negative number places nothing.
		int gameId = (int)PlayerStats.Instance.GameNum;
		if(gameId > 1)
		{
			// Refreshes the empty-cell count that GetSpawnTokensPerTurnNum reads.
			UpdateEmptyCellsArray();
			int numTokensForSpawn = GetSpawnTokensPerTurnNum();
			while(numTokensForSpawn-- > 0)
			{
				// Stops early when 25 attempts find no empty cell with all four neighbours free.
				if(SpawnRandomTokenAtRandomCellWONeighbors() == null)
				{
					break;
				}
			}
		}
		else if(gameId == 0)
		{
			SpawnTokensForFirstGame();
		}
		else if(gameId == 1)
		{
			SpawnTokensForSecondGame();
		}
	}

	public void PrepareForSpawning()
	{
		// Releases the previous turn's previews back to the pool before building new ones.
		ClearSpawnPreparationInfo();
		UpdateEmptyCellsArray();
		GameField gameField = m_Match3.GameField;

		int numTokensForSpawn = GetSpawnTokensPerTurnNum();

		m_SpawnPreparationInfoNum = 0;
		// Because the empty cells are shuffled, taking the first N gives N distinct random cells.
		// The second bound matters because GetSpawnTokensPerTurnNum returns at least 1 even when
		// no cell is empty.
		for(int i = 0; i < numTokensForSpawn && i < m_EmptyCellsNum; ++i)
		{
			GameFieldCell cell = gameField.GetCellAt(m_EmptyCells[i]);
			if(cell == null)
			{
				break;
			}

			NewTokenInfo info = new NewTokenInfo();
			info.m_IJ = cell.m_IJ;
			info.m_TokenGroup = GetRandomGroupId();
			info.m_Spawned = false;

			info.m_TokenObject = m_Match3.GameFieldPool.AcquireTokenGameObject(info.m_TokenGroup);
			// Previews use the flat look, start at scale zero, are half transparent with sorting
			// order 9, and grow to 0.75 over a quarter second.
			GameFieldTokenHelper.setupTokenChilds(info.m_TokenObject, GameFieldTokenHelper.VisualState.ST_FLAT);
			info.m_TokenObject.transform.position = gameField.GetCellPosition(info.m_IJ);
			info.m_TokenObject.transform.localScale = new Vector3(0.0f, 0.0f, 0.0f);
			GameObject tokenBkg = info.m_TokenObject.transform.FindChild("TokenBkg").gameObject;
			if(tokenBkg != null)
			{
				tokenBkg.SetActive(false);
			}

			SpriteRenderer sr = info.m_TokenObject.GetComponent<SpriteRenderer>();
			if(sr != null)
			{
				sr.color = new Color(1.0f, 1.0f, 1.0f, 0.5f);
				sr.sortingOrder = 9;
			}

			m_Match3.StartCoroutine(Auto.ScaleTo(info.m_TokenObject.transform, new Vector3(0.75f, 0.75f, 0.75f), 0.25f, Ease.Linear));

			// Stored by copy, so later changes to info do not reach the array.
			m_SpawnPreparationInfo.SetValue(info, m_SpawnPreparationInfoNum++);
		}
	}

	public void SpawnTokens()
	{
		GameField gameField = m_Match3.GameField;
		// Counts previews whose cell became occupied or missing, so they can be placed elsewhere
		// below.
		int reserveSpawnIndex = 0;
		for(int i = 0; i < m_SpawnPreparationInfoNum; ++i)
		{
			NewTokenInfo info = m_SpawnPreparationInfo[i];
			GameFieldCell cell = gameField.GetCellAt(info.m_IJ);
			if(cell == null || cell.m_Token != null)
			{
				++reserveSpawnIndex;
				continue;
			}

			// NewTokenInfo is a struct, so m_Spawned is written back into the array where the
			// fallback search below can see it.
			if(SpawnTokenAtCell(cell, info.m_TokenGroup) == true)
			{
				cell.m_Token.transform.localScale = new Vector3(0.75f, 0.75f, 0.75f);
				m_Match3.StartCoroutine(Auto.ScaleTo(cell.m_Token.transform, new Vector3(1f, 1f, 1f), 0.5f, Ease.BackOut));
				info.m_Spawned = true;
				m_SpawnPreparationInfo[i] = info;
			}
		}

		UpdateEmptyCellsArray();
		// Blocked previews are re-placed only when fewer than 2 empty cells remain. Example: with
		// 3 previews and one cell filled by the player, 2 spawn; if 1 empty cell is left it
		// receives a leftover preview's group, while with 2 or more empty cells the blocked
		// preview is dropped.
		if(m_EmptyCellsNum < 2)
		{
			for(int i = 0; i < reserveSpawnIndex && i < m_EmptyCellsNum; ++i)
			{
				GameFieldCell cell = gameField.GetCellAt(m_EmptyCells[i]);
				int nonSpawnedIndex = -1;
				// Takes the group of the first preview not yet placed; if every preview was
				// placed, a random group is drawn.
				for(int j = 0; j < m_SpawnPreparationInfoNum; ++j)
				{
					if(m_SpawnPreparationInfo[j].m_Spawned == false)
					{
						nonSpawnedIndex = j;
						break;
					}
				}
				int groupId = nonSpawnedIndex != -1
						? m_SpawnPreparationInfo[nonSpawnedIndex].m_TokenGroup
						: GetRandomGroupId();
				if(SpawnTokenAtCell(cell, groupId) == true)
				{
					cell.m_Token.transform.localScale = new Vector3(0.75f, 0.75f, 0.75f);
					m_Match3.StartCoroutine(Auto.ScaleTo(cell.m_Token.transform, new Vector3(1f, 1f, 1f), 0.5f, Ease.BackOut));

					if(nonSpawnedIndex != -1)
					{
						m_SpawnPreparationInfo[nonSpawnedIndex].m_Spawned = true;
					}
				}
			}
		}

		// Releases all preview objects; the placed tokens are separate pool objects acquired by
		// SpawnTokenAtCell.
		ClearSpawnPreparationInfo();
	}

	public GameFieldCell SpawnRandomTokenAtRandomCellWONeighbors()
	{
		// Each try rescans and reshuffles the empty cells, so up to 25 random cells are tested for
		// having no token to the left, right, above or below. Off-field neighbours count as free.
		// Returns the filled cell, or null after 25 failures.
		int maxTry = 25;
		GameField gameField = m_Match3.GameField;
		for(int i = 0; i < maxTry; ++i)
		{
			GameFieldCell cell = GetRandomEmptyCell();
			GameFieldCell cellLeft = cell != null ? gameField.GetCellAt(cell.m_IJ + new Vec2Int(-1, +0)) : null;
			GameFieldCell cellRight = cell != null ? gameField.GetCellAt(cell.m_IJ + new Vec2Int( 1, +0)) : null;
			GameFieldCell cellUp = cell != null ? gameField.GetCellAt(cell.m_IJ + new Vec2Int( 0, -1)) : null;
			GameFieldCell cellDown = cell != null ? gameField.GetCellAt(cell.m_IJ + new Vec2Int( 0, +1)) : null;
			if(cell != null)
			{
				if(cellLeft == null || cellLeft.m_Token == null)
				{
					if(cellRight == null || cellRight.m_Token == null)
					{
						if(cellUp == null || cellUp.m_Token == null)
						{
							if(cellDown == null || cellDown.m_Token == null)
							{
								SpawnRandomTokenAtCell(cell);
								return cell;
							}
						}
					}
				}
			}
		}

		return null;
	}

	public bool SpawnRandomTokenAtCell(GameFieldCell cell)
	{
		int groupId = GetRandomGroupId();
		return SpawnTokenAtCell(cell, groupId);
	}

	/// <summary>
	/// Fails on a missing cell, an occupied cell or an empty pool. On success the cell is reset and
	/// takes the token and group, and its last activity turn is set to one before the current turn.
	/// </summary>
	public bool SpawnTokenAtCell(GameFieldCell cell, int group)
	{
		if(cell == null || cell.m_Token != null)
		{
			return false;
		}

		GameFieldPool gameFieldPool = m_Match3.GameFieldPool;
		GameObject go = gameFieldPool.AcquireTokenGameObject(group);
		if(go == null)
		{
			return false;
		}
		GameFieldTokenHelper.setupTokenChilds(go, GameFieldTokenHelper.VisualState.ST_COMPLEX);
		go.transform.position = m_Match3.GameField.GetCellPosition(cell.m_IJ);
		
		cell.Reset();
		cell.m_Token = go;
		cell.m_TokenGroup = group;
		cell.m_LastActivityTurnId = m_Match3.GameFieldLogic.TurnId - 1;
		
		// Raises the largest group ever spawned; if that passes the age, the age follows and the
		// new-age events fire. Example: with largest 4 and age 4, spawning group 5 makes both 5
		// and calls OnNewAgeAchieved.
		PlayerStats.Instance.LargeGroupId = (SInt)Mathf.Max((int)PlayerStats.Instance.LargeGroupId, group);
		if(PlayerStats.Instance.LargeGroupId > PlayerStats.Instance.AgeId)
		{
			PlayerStats.Instance.AgeId = PlayerStats.Instance.LargeGroupId;
			OnNewAgeAchieved();
		}

		return true;
	}

	/// <summary>
	/// Rebuilds only the token object from the group already stored on the cell, without resetting
	/// the cell or touching player stats.
	/// </summary>
	public bool RestoreTokenAtCell(GameFieldCell cell)
	{
		if(cell == null || cell.m_Token != null)
		{
			return false;
		}
		
		GameFieldPool gameFieldPool = m_Match3.GameFieldPool;
		GameObject go = gameFieldPool.AcquireTokenGameObject(cell.m_TokenGroup);
		if(go == null)
		{
			return false;
		}
		GameFieldTokenHelper.setupTokenChilds(go, GameFieldTokenHelper.VisualState.ST_COMPLEX);
		go.transform.position = m_Match3.GameField.GetCellPosition(cell.m_IJ);
		cell.m_Token = go;

		return true;
	}

	/// <summary>
	/// Starts at the configured minimum for the largest group, lowered to the first smaller group
	/// that has 1 or 2 cells on the field. Then, from the maximum downward, group i is returned
	/// with chance 1 in 10i+1, since Random.Range excludes its upper bound. Example with min 1 and
	/// max 3: group 3 with chance 1/31, else group 2 with 1/21, else group 1.
	/// </summary>
	public int GetRandomGroupId()
	{
		int minTokenGroup = GameConfiguration.Instance.GetSpawnMinTokenGroup((int)PlayerStats.Instance.LargeGroupId);
		int maxTokenGroup = GameConfiguration.Instance.GetSpawnMaxTokenGroup((int)PlayerStats.Instance.LargeGroupId);

		for(int i = 0; i < minTokenGroup; ++i)
		{
			int tokensNum = GetTokensNumByGroupId(i);
			if(tokensNum > 0 && tokensNum < 3)
			{
				minTokenGroup = i;
				break;
			}
		}

		int h = 10;
		for(int i = maxTokenGroup; i > minTokenGroup; --i)
		{
			if(UnityEngine.Random.Range(0, i * h + 1) == (i * h))
			{
				return i;
			}
		}
		return minTokenGroup;
	}

	public GameFieldCell GetRandomEmptyCell()
	{
		// Index 0 of the freshly shuffled list is a random empty cell, or null when no cell is
		// empty.
		UpdateEmptyCellsArray();

		GameField gameField = m_Match3.GameField;
		GameFieldCell cell = m_EmptyCellsNum > 0 ? gameField.GetCellAt(m_EmptyCells[0]) : null;
		return cell;
	}

	private void UpdateEmptyCellsArray()
	{
		GameField gameField = m_Match3.GameField;

		// calc
		m_EmptyCellsNum = 0;
		// During the primary tutorial, turns 1 and 2 use two fixed cells and skip the scan and
		// shuffle without checking the field.
		if(PlayerStats.Instance.GamePlayPrimaryTutorialFinished == false
				&& m_Match3.GameFieldLogic.TurnId == 1)
		{
			m_EmptyCellsNum = 2;
			m_EmptyCells.SetValue(new Vec2Int(3, 2), 0);
			m_EmptyCells.SetValue(new Vec2Int(3, 3), 1);
			return;
		}
		else if(PlayerStats.Instance.GamePlayPrimaryTutorialFinished == false
				&& m_Match3.GameFieldLogic.TurnId == 2)
		{
			m_EmptyCellsNum = 2;
			m_EmptyCells.SetValue(new Vec2Int(2, 1), 0);
			m_EmptyCells.SetValue(new Vec2Int(1, 2), 1);
			return;
		}
		for(int j = 0; j < GameField.Height; ++j)
		{
			for(int i = 0; i < GameField.Width; ++i)
			{
				GameFieldCell cell = gameField.GetCellAt(i, j);
				// Missing cells, occupied cells and holes are not spawn targets.
				if(cell == null || cell.m_Token != null || cell.m_Hole == true)
				{
					continue;
				}

				m_EmptyCells.SetValue(cell.m_IJ, m_EmptyCellsNum++);
			}
		}

		// randomize
		if(m_EmptyCellsNum == 0)
		{
			return;
		}
		// Swaps each slot with a random slot to shuffle the valid prefix in place.
		for(int i = 0; i < m_EmptyCellsNum; ++i)
		{
			int j = UnityEngine.Random.Range(0, m_EmptyCellsNum);
			Vec2Int tmp = m_EmptyCells[i];
			m_EmptyCells[i] = m_EmptyCells[j];
			m_EmptyCells[j] = tmp;
		}
	}

	private void ClearSpawnPreparationInfo()
	{
		for(int i = 0; i < m_SpawnPreparationInfoNum; ++i)
		{
			NewTokenInfo info = m_SpawnPreparationInfo[i];
			m_Match3.GameFieldPool.ReleaseTokenGameObject(info.m_TokenObject);
		}
		m_SpawnPreparationInfoNum = 0;
	}

	/// <summary>
	/// Reads m_EmptyCellsNum, so UpdateEmptyCellsArray must run first. After the tutorial it spawns
	/// half the empty cells, capped at 3 when more than 9 are empty and at 2 otherwise, with a
	/// floor of 1: 20 empty gives 3, 5 gives 2, and 1 gives 1. During the tutorial it spawns the
	/// lesser of 2 and the empty count.
	/// </summary>
	private int GetSpawnTokensPerTurnNum()
	{
		if(PlayerStats.Instance.GamePlayTutorialFinished == true)
		{
			int maxVal = m_EmptyCellsNum > 9 ? m_MaxSpawnTokensPerTurn : 2;
			int numToSpawn = Mathf.Max(1, Mathf.Min(m_EmptyCellsNum / 2, maxVal));
			return numToSpawn;
		}
		else
		{
			int numToSpawn = Mathf.Min(2, m_EmptyCellsNum);
			return numToSpawn;
		}
	}
	
	public void OnNewAgeAchieved()
	{
		SocialUtils.Instance.CheckForNewAchievements();
		GameEventDispatcher.Instance.NewAgeAchieved();
	}

	/// <summary>
	/// Counts cells by m_TokenGroup alone, without checking whether a token object is present.
	/// </summary>
	private int GetTokensNumByGroupId(int groupId)
	{
		int num = 0;
		GameField gameField = m_Match3.GameField;
		for(int j = 0; j < GameField.Height; ++j)
		{
			for(int i = 0; i < GameField.Width; ++i)
			{
				GameFieldCell cell = gameField.GetCellAt(new Vec2Int(i, j));
				if(cell.m_TokenGroup == groupId)
				{
					++num;
				}
			}
		}
		return num; 
	}

	/// <summary>
	/// Fixed opening layouts: three group-0 tokens at set cells, different for the first and the
	/// second game.
	/// </summary>
	private void SpawnTokensForFirstGame()
	{
		GameField gameField = m_Match3.GameField;
		SpawnTokenAtCell(gameField.GetCellAt(1, 2), 0);
		SpawnTokenAtCell(gameField.GetCellAt(1, 3), 0);
		SpawnTokenAtCell(gameField.GetCellAt(3, 1), 0);
	}

	private void SpawnTokensForSecondGame()
	{
		GameField gameField = m_Match3.GameField;
		SpawnTokenAtCell(gameField.GetCellAt(2, 1), 0);
		SpawnTokenAtCell(gameField.GetCellAt(3, 2), 0);
		SpawnTokenAtCell(gameField.GetCellAt(1, 3), 0);
	}

	/**
	* Used in game to prepare new tokens for further spawning
	*/
	private struct NewTokenInfo
	{
		/// <summary>
		/// Cell the preview stands on.
		/// </summary>
		public Vec2Int	m_IJ;
		/// <summary>
		/// Pool object shown as the preview, released in ClearSpawnPreparationInfo.
		/// </summary>
		public GameObject m_TokenObject;
		public int m_TokenGroup;
		/// <summary>
		/// Set once a real token of this group has been placed for this preview.
		/// </summary>
		public bool m_Spawned;
	}
}
