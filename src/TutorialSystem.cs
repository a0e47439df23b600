using UnityEngine;

public class TutorialSystem : MonoBehaviour
{
	public class TutorialDef
	{
		public enum State { ST_NOT_STARTED, ST_ACTIVE, ST_FINISHED };

		public State m_State = State.ST_NOT_STARTED;
	}

	/// <summary>
	/// Tutorial indices that the code refers to by name.
	/// </summary>
	public enum TutorialCategory
	{
		GAMEPLAY_PRIMARY = 0,
		GAMEPLAY = 1,
		GAMEPLAY_SEC = 3
	}

	class Listener : IGameEventListener
	{
		private TutorialSystem m_Parent;

		public Listener(TutorialSystem parent)
		{
			m_Parent = parent;
		}

		public override void NewGameStarted()
		{
			// The primary tutorial runs in the first level; once the gameplay tutorial is done,
			// the next level start opens the shop tutorial.
			if (!PlayerStats.Instance.GamePlayPrimaryTutorialFinished)
			{
				m_Parent.StartTutorial((int)TutorialCategory.GAMEPLAY_PRIMARY);
			}
			else if (PlayerStats.Instance.GamePlayTutorialFinished)
			{
				m_Parent.StartTutorial((int)TutorialCategory.GAMEPLAY_SEC);
			}
		}

		public override void TokensGroupDestroyed(int group, Vec2Int originIJ, int tokensInGroup)
		{
			// The first merge ends the primary tutorial.
			if (m_Parent.FinishTutorial((int)TutorialCategory.GAMEPLAY_PRIMARY))
			{
				PlayerStats.Instance.GamePlayPrimaryTutorialFinished = true;
			}
		}

		public override void BuildingSelected(int id)
		{
			// A tap on an unlocked building, whose menu offers construct, after the map tutorial starts
			// the construct tutorial (BMConstruct ends it).
			if (id != -1 && m_Parent.IsTutorialFinished(4) &&
			    MapStateController.Instance.GetBuildingByIdx(id).CurrentState == Building.State.ST_UNLOCKED)
			{
				m_Parent.StartTutorial(5);
			}
		}
	}

	private static TutorialSystem m_Instance;

	public static TutorialSystem Instance
	{
		get
		{
			if (m_Instance == null)
			{
				m_Instance = FindObjectOfType<TutorialSystem>();
			}

			return m_Instance;
		}
	}

	private const int m_TutorialsCount = 14;

	/// <summary>
	/// Tutorials that no code finishes; they end at the player's next tap.
	/// </summary>
	private static readonly int[] m_FinishedByTap = { 1, 2, 4, 7, 10, 12 };

	private TutorialDef[] m_Tutorials;
	private int m_ActiveTutorialIdx = -1;
	private int m_ActiveTutorialStartFrame = 0;
	private Listener m_Listener;

	private TutorialSystem()
	{
		m_Listener = new Listener(this);
		GameEventDispatcher.Instance.AttachListener(m_Listener);
	}

	void Awake()
	{
		Reinitialize();
	}

	void Update()
	{
		// A tap ends such a tutorial, but not the tap of the frame it started in.
		if (System.Array.IndexOf(m_FinishedByTap, m_ActiveTutorialIdx) >= 0 &&
		    Time.frameCount > m_ActiveTutorialStartFrame &&
		    Input.GetMouseButtonDown(0))
		{
			FinishTutorial(m_ActiveTutorialIdx);
		}
	}

	/// <summary>
	/// Reloads the states from PlayerStats: processed tutorials are finished, the rest not started.
	/// A finished gameplay tutorial counts as such, as FinishTutorial would have set it.
	/// </summary>
	public void Reinitialize()
	{
		m_Tutorials = new TutorialDef[m_TutorialsCount];
		m_ActiveTutorialIdx = -1;

		for (int i = 0; i < m_TutorialsCount; ++i)
		{
			m_Tutorials[i] = new TutorialDef();
			m_Tutorials[i].m_State = PlayerStats.Instance.GetTutorialData(i).m_Processed ?
				TutorialDef.State.ST_FINISHED :
				TutorialDef.State.ST_NOT_STARTED;
		}

		if (IsTutorialFinished((int)TutorialCategory.GAMEPLAY))
		{
			PlayerStats.Instance.GamePlayTutorialFinished = true;
		}
	}

	public int GetTutorialsCount()
	{
		return m_TutorialsCount;
	}

	public TutorialDef.State GetTutorialState(int idx)
	{
		return m_Tutorials[idx].m_State;
	}

	public int GetActiveTutorialIdx()
	{
		return m_ActiveTutorialIdx;
	}

	public bool IsTutorialActive(int idx)
	{
		return m_Tutorials[idx].m_State == TutorialDef.State.ST_ACTIVE;
	}

	public bool IsTutorialFinished(int idx)
	{
		return m_Tutorials[idx].m_State == TutorialDef.State.ST_FINISHED;
	}

	/// <summary>
	/// Starts a tutorial that was never started, and only while no other one is active.
	/// </summary>
	public bool StartTutorial(int idx)
	{
		if (m_ActiveTutorialIdx != -1 || m_Tutorials[idx].m_State != TutorialDef.State.ST_NOT_STARTED)
		{
			return false;
		}

		m_Tutorials[idx].m_State = TutorialDef.State.ST_ACTIVE;
		m_ActiveTutorialIdx = idx;
		m_ActiveTutorialStartFrame = Time.frameCount;

		Debug.Log(string.Format("Tutorial {0} started", idx));

		return true;
	}

	/// <summary>
	/// Finishes the tutorial if it is the active one.
	/// </summary>
	public bool FinishTutorial(int idx)
	{
		if (m_ActiveTutorialIdx != idx)
		{
			return false;
		}

		m_Tutorials[idx].m_State = TutorialDef.State.ST_FINISHED;
		m_ActiveTutorialIdx = -1;

		if (idx == (int)TutorialCategory.GAMEPLAY)
		{
			PlayerStats.Instance.GamePlayTutorialFinished = true;
		}

		Debug.Log(string.Format("Tutorial {0} finished", idx));

		return true;
	}
}
