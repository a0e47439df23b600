/*
 * Turns mouse presses and releases into player actions while the logic waits for input and no
 * modal window is open. A press near the shop button's icon anchor starts dragging a reserve
 * object from the warehouse, and a press on a token starts dragging that token. The release either
 * finishes the warehouse drag or moves the token one step, and that hands the turn to
 * GameFieldLogic.
 */
using UnityEngine;

public class GameFieldController
{
	public enum State
	{
		ST_IDLE,
		ST_DRAG_N_DROP_TOKEN,
		ST_DRAG_N_DROP_RESERVE_OBJECT
	}

	private const float m_ReserveObjectPressRadius = 0.5f;

	private Match3 m_Match3 = null;
	private Vec2Int m_PressedCellIJ;

	public State CurrentState { get; private set; }
	public Vector3 MousePressPosition { get; private set; }

	public GameFieldController(Match3 match3)
	{
		m_Match3 = match3;
		CurrentState = State.ST_IDLE;
	}

	public void Update()
	{
		// Presses and releases are both skipped here, so a drag begun before a modal opened stays
		// active until a later release.
		if(m_Match3.GameFieldLogic.CurrentState != GameFieldLogic.LogicState.ST_WAIT_PLAYER_ACTION
				|| WindowManager.Instance.GetActiveModalWindow() != null)
		{
			return;
		}

		if(Input.GetMouseButtonDown(0))
		{
			OnPress();
		}
		if(Input.GetMouseButtonUp(0))
		{
			OnRelease();
		}
	}

	private void OnPress()
	{
		MousePressPosition = Input.mousePosition;
		Vector3 p = Camera.main.ScreenToWorldPoint(MousePressPosition);

		GameFieldWarehouse warehouse = m_Match3.GameFieldWarehouse;
		Vector3 anchor = Glue.Instance.m_ShopButtonDecor.transform.FindChild("IconAnchor").position;
		float dx = p.x - anchor.x;
		float dy = p.y - anchor.y;
		// The squared distance is compared with the squared radius, so the press must land within
		// 0.5 units of the anchor.
		if(warehouse.IsWarehouseEmpty() == false && dx * dx + dy * dy <= m_ReserveObjectPressRadius * m_ReserveObjectPressRadius)
		{
			CurrentState = State.ST_DRAG_N_DROP_RESERVE_OBJECT;
			warehouse.ReserveObjectDragNDropBegin(p);
			return;
		}

		GameFieldCell cell = m_Match3.GameField.GetCellByWorldPosition(p);
		// Presses on empty cells, holes or off the board leave the state idle.
		if(cell != null && cell.m_Token != null)
		{
			CurrentState = State.ST_DRAG_N_DROP_TOKEN;
			m_PressedCellIJ = cell.m_IJ;
		}
	}

	private void OnRelease()
	{
		Vector3 p = Camera.main.ScreenToWorldPoint(Input.mousePosition);
		State state = CurrentState;
		// The state is reset before acting, so every release ends the drag, whatever follows.
		CurrentState = State.ST_IDLE;

		if(state == State.ST_DRAG_N_DROP_RESERVE_OBJECT)
		{
			m_Match3.GameFieldWarehouse.ReserveObjectDragNDropEnd(p);
		}
		else if(state == State.ST_DRAG_N_DROP_TOKEN)
		{
			GameFieldCell from = m_Match3.GameField.GetCellAt(m_PressedCellIJ);
			GameFieldCell to = m_Match3.GameField.GetCellByWorldPosition(p);
			// The target must be an empty, non-hole cell at Manhattan distance 1. A move from (2,
			// 2) to (3, 2) passes, while (3, 3) is at distance 2 and fails.
			if(to != null && to.m_Token == null && to.m_Hole == false
					&& Mathf.Abs(to.m_IJ.x - from.m_IJ.x) + Mathf.Abs(to.m_IJ.y - from.m_IJ.y) == 1)
			{
				MoveToken(from, to);
			}
		}
	}

	private void MoveToken(GameFieldCell from, GameFieldCell to)
	{
		PlayerStats playerStats = PlayerStats.Instance;
		// Moves are refused only when energy is at or below 0 and unlimited energy is 0. The
		// energy is spent later, in GameFieldLogic.FinishTurn.
		if(playerStats.Energy <= 0 && playerStats.UnlimitedEnergy == 0)
		{
			GameEventDispatcher.Instance.OutOfEnergy();
			return;
		}

		to.m_Token = from.m_Token;
		to.m_TokenGroup = from.m_TokenGroup;
		// This stamp is how GetActionCell finds the moved token.
		to.m_LastActivityTurnId = m_Match3.GameFieldLogic.TurnId;
		to.m_Token.transform.position = m_Match3.GameField.GetCellPosition(to.m_IJ);
		// Reset keeps m_IJ, so the event below can still use from's position.
		from.Reset();

		GameEventDispatcher.Instance.TokensMoved(from.m_IJ, new Vec2Int(to.m_IJ.x - from.m_IJ.x, to.m_IJ.y - from.m_IJ.y));
		// Runs the whole turn, with merges, spawning and saving, before returning.
		m_Match3.GameFieldLogic.DeactivateCurrentState();
	}
}
