/*
 * Hosts the match-3 board in the scene and is found lazily through FindObjectOfType. Awake builds
 * the board and its helpers, and each helper reaches the others through this object. Each frame,
 * input runs first, then the warehouse, then the animations. StartLevel deals a fresh board and
 * RestoreLevel rebuilds the saved one, and both end by preparing the spawner and raising an event.
 */
using UnityEngine;

public class Match3 : MonoBehaviour
{
	private static Match3 m_Instance = null;

	public static Match3 Instance
	{
		get
		{
			if(m_Instance == null)
			{
				m_Instance = FindObjectOfType<Match3>();
			}
			return m_Instance;
		}
	}

	public PlayerStats PlayerStats { get { return PlayerStats.Instance; } }
	public GameField GameField { get; private set; }
	public GameFieldPool GameFieldPool { get; private set; }
	public GameFieldLogic GameFieldLogic { get; private set; }
	public GameFieldSpawner GameFieldSpawner { get; private set; }
	public GameFieldWarehouse GameFieldWarehouse { get; private set; }
	public GameFieldController GameFieldController { get; private set; }
	public GameFieldTokenAnimator GameFieldTokenAnimator { get; private set; }

	void Awake()
	{
		// Every helper is built here, so none can be used before Awake.
		GameField = new GameField();
		GameFieldPool = new GameFieldPool(this);
		GameFieldLogic = new GameFieldLogic(this);
		GameFieldSpawner = new GameFieldSpawner(this);
		GameFieldWarehouse = new GameFieldWarehouse(this);
		GameFieldController = new GameFieldController(this);
		GameFieldTokenAnimator = new GameFieldTokenAnimator(this);
	}

	void Update()
	{
		// Input is read first, so the warehouse and animations see a drag begun in the same frame.
		GameFieldController.Update();
		GameFieldWarehouse.Update();
		GameFieldTokenAnimator.Update();
	}

	public void StartLevel()
	{
		// Returns tokens to the pool and clears holes before anything is placed.
		ClearGameField();

		PlayerStats.Scores = 0;
		PlayerStats.SessionInProgress = true;
		PlayerStats.LargeGroupId = 0;

		// Resets to 1, the same as a new GameFieldLogic, so move stamps from the last game can't
		// match.
		GameFieldLogic.TurnId = 1;
		GameFieldSpawner.SpawnInitialTokens();
		GameFieldWarehouse.OnLevelStart();
		GameFieldLogic.Initialized = true;
		GameFieldLogic.CurrentState = GameFieldLogic.LogicState.ST_WAIT_PLAYER_ACTION;
		GameFieldSpawner.PrepareForSpawning();

		GameEventDispatcher.Instance.NewGameStarted();

		PlayerStats.GameNum += 1;
		// This saved board is the reference that the first turn's GetActionCell compares against.
		GameFieldLogic.SaveGameFieldState();
	}

	public void RestoreLevel()
	{
		ClearGameField();

		for(int j = 0; j < GameField.Height; ++j)
		{
			for(int i = 0; i < GameField.Width; ++i)
			{
				GameFieldCell cell = GameField.GetCellAt(i, j);
				PlayerStats.GameFieldCellData data = PlayerStats.GetGameFieldCellData(i, j);
				// Holes and groups come from the saved board, and a group of -1 leaves the cell
				// empty.
				cell.m_Hole = data.m_Hole;
				cell.m_TokenGroup = data.m_TokenGroup;
				if(cell.m_TokenGroup != -1)
				{
					GameFieldSpawner.RestoreTokenAtCell(cell);
				}
			}
		}

		GameFieldWarehouse.OnLevelRestore();
		GameFieldLogic.Initialized = true;
		GameFieldLogic.CurrentState = GameFieldLogic.LogicState.ST_WAIT_PLAYER_ACTION;
		GameFieldSpawner.PrepareForSpawning();

		GameEventDispatcher.Instance.GameRestored();
	}

	private void ClearGameField()
	{
		for(int j = 0; j < GameField.Height; ++j)
		{
			for(int i = 0; i < GameField.Width; ++i)
			{
				GameFieldCell cell = GameField.GetCellAt(i, j);
				if(cell.m_Token != null)
				{
					GameFieldPool.ReleaseTokenGameObject(cell.m_Token);
				}
				cell.Reset();
				// Reset keeps the hole flag, so it is cleared here.
				cell.m_Hole = false;
			}
		}
	}
}
