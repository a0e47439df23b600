/*
 * Sends every game event to all attached listeners. It is a singleton created on first use, and it
 * derives from IGameEventListener, so it takes the same calls it forwards. Each method loops over
 * a snapshot of the list, so a listener may attach or detach during dispatch. A listener added
 * mid-dispatch misses the current event, and one removed mid-dispatch still gets it.
 */
using System.Collections.Generic;

public class GameEventDispatcher : IGameEventListener
{
	private static GameEventDispatcher m_Instance = null;

	private List<IGameEventListener> m_Listeners = new List<IGameEventListener>();

	public static GameEventDispatcher Instance
	{
		get
		{
			if(m_Instance == null)
			{
				m_Instance = new GameEventDispatcher();
			}
			return m_Instance;
		}
	}

	public void AttachListener(IGameEventListener listener)
	{
		// Duplicates are kept, so a listener attached twice gets each event twice.
		m_Listeners.Add(listener);
	}

	public void DetachListener(IGameEventListener listener)
	{
		// Only the first occurrence is removed, and removing an absent listener does nothing.
		m_Listeners.Remove(listener);
	}

	/// <summary>
	/// GameFieldLogic raises this once per merged group, after a TokenDestroyed for each of its
	/// tokens. originIJ is the cell the merge started from.
	/// </summary>
	public override void TokensGroupDestroyed(int group, Vec2Int originIJ, int tokensInGroup)
	{
		foreach(IGameEventListener listener in m_Listeners.ToArray())
		{
			// Listeners run in attach order; one that throws stops the rest from getting this
			// event.
			listener.TokensGroupDestroyed(group, originIJ, tokensInGroup);
		}
	}

	public override void TokenDestroyed(int group, Vec2Int ij)
	{
		foreach(IGameEventListener listener in m_Listeners.ToArray())
		{
			listener.TokenDestroyed(group, ij);
		}
	}

	/// <summary>
	/// direction is the unit step from ij to the target cell, such as (1, 0) for a move to the
	/// right.
	/// </summary>
	public override void TokensMoved(Vec2Int ij, Vec2Int direction)
	{
		foreach(IGameEventListener listener in m_Listeners.ToArray())
		{
			listener.TokensMoved(ij, direction);
		}
	}

	/// <summary>
	/// group is one above the merged group, placed at the merge's origin cell.
	/// </summary>
	public override void TokenSpawnedAfterMatch(int group, Vec2Int ij)
	{
		foreach(IGameEventListener listener in m_Listeners.ToArray())
		{
			listener.TokenSpawnedAfterMatch(group, ij);
		}
	}

	/// <summary>
	/// Raised in the same turn end, right after NewTurnStarted, when no empty non-hole cell is
	/// left.
	/// </summary>
	public override void GameOver()
	{
		foreach(IGameEventListener listener in m_Listeners.ToArray())
		{
			listener.GameOver();
		}
	}

	public override void NewAgeAchieved()
	{
		foreach(IGameEventListener listener in m_Listeners.ToArray())
		{
			listener.NewAgeAchieved();
		}
	}

	/// <summary>
	/// Raised instead of a move when energy is 0 and unlimited energy is off; the token stays put.
	/// </summary>
	public override void OutOfEnergy()
	{
		foreach(IGameEventListener listener in m_Listeners.ToArray())
		{
			listener.OutOfEnergy();
		}
	}

	/// <summary>
	/// id is -1 when the selection is cleared.
	/// </summary>
	public override void BuildingSelected(int id)
	{
		foreach(IGameEventListener listener in m_Listeners.ToArray())
		{
			listener.BuildingSelected(id);
		}
	}

	public override void BuildingStateChanged(int id)
	{
		foreach(IGameEventListener listener in m_Listeners.ToArray())
		{
			listener.BuildingStateChanged(id);
		}
	}

	public override void BuildingConstructed(int id)
	{
		foreach(IGameEventListener listener in m_Listeners.ToArray())
		{
			listener.BuildingConstructed(id);
		}
	}

	public override void BuildingResourceGlobalLimitReached(int id)
	{
		foreach(IGameEventListener listener in m_Listeners.ToArray())
		{
			listener.BuildingResourceGlobalLimitReached(id);
		}
	}

	public override void BuildingResourceCollected(int id)
	{
		foreach(IGameEventListener listener in m_Listeners.ToArray())
		{
			listener.BuildingResourceCollected(id);
		}
	}

	/// <summary>
	/// count is the number of merges chained on one cell in a single turn, so it is at least 1.
	/// </summary>
	public override void ComboHappened(int count)
	{
		foreach(IGameEventListener listener in m_Listeners.ToArray())
		{
			listener.ComboHappened(count);
		}
	}

	public override void TokenDestroyerActivated(Vec2Int ij)
	{
		foreach(IGameEventListener listener in m_Listeners.ToArray())
		{
			listener.TokenDestroyerActivated(ij);
		}
	}

	/// <summary>
	/// Raised by Match3.StartLevel before GameNum is incremented and before the board is saved.
	/// </summary>
	public override void NewGameStarted()
	{
		foreach(IGameEventListener listener in m_Listeners.ToArray())
		{
			listener.NewGameStarted();
		}
	}

	public override void GameRestored()
	{
		foreach(IGameEventListener listener in m_Listeners.ToArray())
		{
			listener.GameRestored();
		}
	}

	/// <summary>
	/// Raised at the end of every turn, once the state is back to waiting for the player.
	/// </summary>
	public override void NewTurnStarted()
	{
		foreach(IGameEventListener listener in m_Listeners.ToArray())
		{
			listener.NewTurnStarted();
		}
	}

	public override void AppResumed()
	{
		foreach(IGameEventListener listener in m_Listeners.ToArray())
		{
			listener.AppResumed();
		}
	}

	public override void MapActivated()
	{
		foreach(IGameEventListener listener in m_Listeners.ToArray())
		{
			listener.MapActivated();
		}
	}

	public override void GameplayActivated()
	{
		foreach(IGameEventListener listener in m_Listeners.ToArray())
		{
			listener.GameplayActivated();
		}
	}

	public override void LongTick(int seconds)
	{
		foreach(IGameEventListener listener in m_Listeners.ToArray())
		{
			listener.LongTick(seconds);
		}
	}
}
