using UnityEngine;

/// <summary>
/// Owns the map's buildings: builds them from GameConfiguration, restores them from PlayerStats,
/// advances them by the clock each frame and keeps the current selection.
/// </summary>
public class MapStateController : MonoBehaviour
{
	public static MapStateController Instance
	{
		get
		{
			if (m_Instance == null)
			{
				m_Instance = FindObjectOfType<MapStateController>();
			}
			return m_Instance;
		}
	}
	private static MapStateController m_Instance;

	void Awake()
	{
		Initialize();
	}

	void Update()
	{
		// The time stamp is saved with the buildings, so time spent while the game was closed
		// counts on the first update after loading.
		System.DateTime now = UnbiasedTime.Instance.Now();
		float elapsedTime = Mathf.Max(0f, (float)(now - PlayerStats.Instance.BuildingsLastUpdateTimeStamp).TotalSeconds);
		PlayerStats.Instance.BuildingsLastUpdateTimeStamp = now;

		for (int i = 0; i < m_Buildings.Length; ++i)
		{
			m_Buildings[i].UpdateState(elapsedTime);
		}
	}

	public void Initialize()
	{
		int count = GameConfiguration.Instance.GetBuildingsCount();
		m_Buildings = new Building[count];

		for (int i = 0; i < count; ++i)
		{
			m_Buildings[i] = new Building(i);
			m_Buildings[i].Restore(PlayerStats.Instance.GetBuildingData(i));
		}
	}

	public int GetBuildingsCount()
	{
		return m_Buildings.Length;
	}

	public Building GetBuildingByIdx(int idx)
	{
		return m_Buildings[idx];
	}

	public void SelectBuilding(int id)
	{
		m_CurrentBuildingId = id;
		GameEventDispatcher.Instance.BuildingSelected(id);
	}

	public void DeselectCurrentBuilding()
	{
		m_CurrentBuildingId = -1;
		GameEventDispatcher.Instance.BuildingSelected(-1);
	}

	public Building GetCurrentBuilding()
	{
		return m_CurrentBuildingId != -1 ? m_Buildings[m_CurrentBuildingId] : null;
	}

	public int GetCurrentBuildingId()
	{
		return m_CurrentBuildingId;
	}

	/// <summary>
	/// Every construction and upgrade under way ends at once, without pay.
	/// </summary>
	public void ForceAllBuildingsProduction()
	{
		for (int i = 0; i < m_Buildings.Length; ++i)
		{
			m_Buildings[i].FinishCurrentOperation();
		}
	}

	public void SetupCameraOffsetInstantly(float offset)
	{
		Vector3 position = Camera.main.transform.position;
		position.x = offset;
		Camera.main.transform.position = position;
	}

	/// <summary>
	/// True when the player can pay for the construction of some unlocked building.
	/// </summary>
	public bool IsConstructingPossibly()
	{
		for (int i = 0; i < m_Buildings.Length; ++i)
		{
			if (m_Buildings[i].CurrentState == Building.State.ST_UNLOCKED && m_Buildings[i].HasResources(m_Buildings[i].LevelInfo0))
			{
				return true;
			}
		}
		return false;
	}

	private Building[] m_Buildings;
	private int m_CurrentBuildingId = -1;
}
