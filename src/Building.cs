using UnityEngine;

/// <summary>
/// One building of the map. Its id is its index and the age that unlocks it. MapStateController
/// owns the buildings and advances their timers by the clock.
/// </summary>
public class Building
{
	public enum State
	{
		ST_LOCKED,
		ST_UNLOCKED,
		ST_CONSTRUCTING,
		ST_PRODUCTION,
		ST_UPGRADING
	}

	// Same order as PlayerStats.ResourceType.
	public enum ProductionType
	{
		PT_MONEY,
		PT_CULTURE,
		PT_SCIENCE
	}

	public struct BuildingLevelInfo
	{
		public int Capacity;
		public int ProductionRate;
		public int PriceCulture;
		public int PriceScience;
		public int PriceMoney;
		public int ConstructionTime;
	}

	private const int BOOST_RATE = 2;
	private const float BOOST_TIME = 3600f;
	private const int BOOST_CRYSTALS_PRICE = 3;
	private const int OPERATION_SECONDS_PER_CRYSTAL = 600;
	private const int CONSTRUCTION_RESOURCES_PER_CRYSTAL = 1000;

	public int ID
	{
		get; private set;
	}

	public State CurrentState
	{
		get; private set;
	}

	public int Level
	{
		get; private set;
	}

	public SInt ResourceQuantity
	{
		get; private set;
	}

	public ProductionType Production
	{
		get; private set;
	}

	public bool ProductionBoostActive
	{
		get; private set;
	}

	public BuildingLevelInfo LevelInfo0
	{
		get { return m_LevelInfos[0]; }
	}

	public Building(int id)
	{
		ID = id;
		Production = GameConfiguration.Instance.GetBuildingProductionType(id);
		m_LevelInfos = GameConfiguration.Instance.GetBuildingLevelInfos(id);
		// Building 0 stands from the start, which is why a new game's BestBuildingAgeId is 0.
		CurrentState = id == 0 ? State.ST_PRODUCTION : State.ST_LOCKED;
	}

	public void Restore(PlayerStats.BuildingData data)
	{
		if (!data.m_Valid)
		{
			return;
		}

		CurrentState = data.m_CurrentState;
		Level = data.m_Level;
		ResourceQuantity = data.m_ResourceQuantity;
		m_OperationTimerElapsedTime = data.m_OperationTimerElapsedTime;
		m_ProductionTimerElapsedTime = data.m_ProductionTimerElapsedTime;
		m_BoostTimerElapsedTime = data.m_BoostTimerElapsedTime;
		ProductionBoostActive = data.m_ProductionBoostActive;
	}

	/// <summary>
	/// Advances the building by elapsedTime seconds of the clock: unlocks it by age once the one
	/// before it is constructed, ends the current operation and produces with whatever time is left.
	/// </summary>
	public void UpdateState(float elapsedTime)
	{
		if (CurrentState == State.ST_LOCKED && PlayerStats.Instance.AgeId >= ID && (ID == 0 || MapStateController.Instance.GetBuildingByIdx(ID - 1).IsConstructed()))
		{
			SetState(State.ST_UNLOCKED);
		}

		if (CurrentState == State.ST_CONSTRUCTING || CurrentState == State.ST_UPGRADING)
		{
			m_OperationTimerElapsedTime += elapsedTime;

			float timeLeft = m_OperationTimerElapsedTime - GetOperationTime();
			if (timeLeft < 0f)
			{
				return;
			}

			FinishCurrentOperation();
			elapsedTime = timeLeft;
		}

		if (CurrentState == State.ST_PRODUCTION)
		{
			UpdateProduction(elapsedTime);
		}
	}

	public BuildingLevelInfo GetCurrentLevelInfo()
	{
		return m_LevelInfos[Level];
	}

	public BuildingLevelInfo GetNextLevelInfo()
	{
		return m_LevelInfos[Mathf.Min(Level + 1, m_LevelInfos.Length - 1)];
	}

	public bool IsUpgradingPossible()
	{
		return CurrentState == State.ST_PRODUCTION && Level + 1 < m_LevelInfos.Length && HasResources(GetNextLevelInfo());
	}

	public bool IsConstructed()
	{
		return CurrentState == State.ST_PRODUCTION || CurrentState == State.ST_UPGRADING;
	}

	public bool IsBoostPossible()
	{
		return CurrentState == State.ST_PRODUCTION && !ProductionBoostActive;
	}

	public float GetOperationTimerElapsedTime()
	{
		return m_OperationTimerElapsedTime;
	}

	public float GetProductionTimerElapsedTime()
	{
		return m_ProductionTimerElapsedTime;
	}

	public float GetBoostTimerElapsedTime()
	{
		return m_BoostTimerElapsedTime;
	}

	public float GetBoostTimerRemainingTime()
	{
		return BOOST_TIME - m_BoostTimerElapsedTime;
	}

	public int GetBoostRate()
	{
		return BOOST_RATE;
	}

	/// <summary>
	/// One crystal per started 10 minutes left of the construction or upgrade, at least one.
	/// </summary>
	public int GetCurrentOperationCrystalsPrice()
	{
		int secondsLeft = (int)System.Math.Ceiling(GetOperationTime() - m_OperationTimerElapsedTime);
		return Mathf.Max(1, (secondsLeft + OPERATION_SECONDS_PER_CRYSTAL - 1) / OPERATION_SECONDS_PER_CRYSTAL);
	}

	public int GetBoostCrystalsPrice()
	{
		return BOOST_CRYSTALS_PRICE;
	}

	/// <summary>
	/// One crystal per started 1000 units of the construction's culture, science and money prices, at least one.
	/// </summary>
	public int GetConstructionCrystalsPrice()
	{
		BuildingLevelInfo info = LevelInfo0;
		int resources = info.PriceCulture + info.PriceScience + info.PriceMoney;
		return Mathf.Max(1, (resources + CONSTRUCTION_RESOURCES_PER_CRYSTAL - 1) / CONSTRUCTION_RESOURCES_PER_CRYSTAL);
	}

	/// <summary>
	/// Returns 0 when the construction started, 1 when the player lacks the resources, -1 when the
	/// building is not waiting for construction.
	/// </summary>
	public int Construct()
	{
		if (CurrentState != State.ST_UNLOCKED)
		{
			return -1;
		}
		if (!HasResources(LevelInfo0))
		{
			return 1;
		}

		PayResources(LevelInfo0);
		StartOperation(State.ST_CONSTRUCTING);
		return 0;
	}

	/// <summary>
	/// Returns 0 when the construction started, 1 when the player lacks the crystals, -1 when the
	/// building is not waiting for construction.
	/// </summary>
	public int ConstructForCrystals()
	{
		if (CurrentState != State.ST_UNLOCKED)
		{
			return -1;
		}
		if (!PayCrystals(GetConstructionCrystalsPrice()))
		{
			return 1;
		}

		StartOperation(State.ST_CONSTRUCTING);
		return 0;
	}

	public void Upgrade()
	{
		if (!IsUpgradingPossible())
		{
			return;
		}

		// The upgrade costs the next level's prices, as the upgrade window shows them.
		PayResources(GetNextLevelInfo());
		StartOperation(State.ST_UPGRADING);
	}

	public void CompleteCurrentOperation()
	{
		if (CurrentState != State.ST_CONSTRUCTING && CurrentState != State.ST_UPGRADING)
		{
			return;
		}

		if (PayCrystals(GetCurrentOperationCrystalsPrice()))
		{
			FinishCurrentOperation();
		}
	}

	/// <summary>
	/// Ends the construction or upgrade at once, without pay.
	/// </summary>
	public void FinishCurrentOperation()
	{
		m_OperationTimerElapsedTime = 0f;

		if (CurrentState == State.ST_CONSTRUCTING)
		{
			SetState(State.ST_PRODUCTION);
			GameEventDispatcher.Instance.BuildingConstructed(ID);
		}
		else if (CurrentState == State.ST_UPGRADING)
		{
			Level += 1;
			SetState(State.ST_PRODUCTION);
		}
	}

	public void BoostProductionRate()
	{
		if (!IsBoostPossible())
		{
			return;
		}

		if (PayCrystals(GetBoostCrystalsPrice()))
		{
			ProductionBoostActive = true;
			m_BoostTimerElapsedTime = 0f;
		}
	}

	/// <summary>
	/// Moves the stored resources to the player up to the global limit; the rest stays here.
	/// </summary>
	public void ForceCollectResources()
	{
		PlayerStats playerStats = PlayerStats.Instance;
		PlayerStats.ResourceType resourceType = (PlayerStats.ResourceType)Production;

		int amount = playerStats.GetResourceAmount(resourceType);
		int room = Mathf.Max(0, GetResourceGlobalLimit() - amount);
		int quantity = ResourceQuantity;
		int collected = Mathf.Min(room, quantity);

		playerStats.SetResourceAmount(resourceType, amount + collected);
		ResourceQuantity = quantity - collected;

		if (room < quantity)
		{
			GameEventDispatcher.Instance.BuildingResourceGlobalLimitReached(ID);
		}
		else
		{
			GameEventDispatcher.Instance.BuildingResourceCollected(ID);
		}
	}

	private void UpdateProduction(float elapsedTime)
	{
		float boostedTime = 0f;
		if (ProductionBoostActive)
		{
			boostedTime = Mathf.Min(elapsedTime, GetBoostTimerRemainingTime());
			m_BoostTimerElapsedTime += elapsedTime;
			if (m_BoostTimerElapsedTime >= BOOST_TIME)
			{
				ProductionBoostActive = false;
				m_BoostTimerElapsedTime = 0f;
			}
		}

		BuildingLevelInfo info = GetCurrentLevelInfo();
		int room = info.Capacity - ResourceQuantity;
		if (room <= 0)
		{
			m_ProductionTimerElapsedTime = 0f;
			return;
		}

		// The production timer holds the time worked toward the next unit; boosted time counts BOOST_RATE times.
		m_ProductionTimerElapsedTime += elapsedTime + boostedTime * (BOOST_RATE - 1);

		float unitTime = 3600f / info.ProductionRate;
		int units = (int)Mathf.Min(room, m_ProductionTimerElapsedTime / unitTime);

		ResourceQuantity += units;
		m_ProductionTimerElapsedTime -= units * unitTime;

		if (units == room)
		{
			m_ProductionTimerElapsedTime = 0f;
		}
	}

	private float GetOperationTime()
	{
		if (CurrentState == State.ST_CONSTRUCTING)
		{
			return LevelInfo0.ConstructionTime;
		}
		if (CurrentState == State.ST_UPGRADING)
		{
			return m_LevelInfos[Level + 1].ConstructionTime;
		}
		return 0f;
	}

	private int GetResourceGlobalLimit()
	{
		if (Production == ProductionType.PT_CULTURE)
		{
			return PlayerStats.Instance.CultureGlobalLimit;
		}
		if (Production == ProductionType.PT_SCIENCE)
		{
			return PlayerStats.Instance.ScienceGlobalLimit;
		}
		return PlayerStats.Instance.MoneyGlobalLimit;
	}

	private void StartOperation(State state)
	{
		m_OperationTimerElapsedTime = 0f;
		SetState(state);
	}

	private void SetState(State state)
	{
		CurrentState = state;
		GameEventDispatcher.Instance.BuildingStateChanged(ID);
	}

	public bool HasResources(BuildingLevelInfo info)
	{
		PlayerStats playerStats = PlayerStats.Instance;
		return playerStats.Culture >= info.PriceCulture && playerStats.Science >= info.PriceScience && playerStats.Money >= info.PriceMoney;
	}

	private void PayResources(BuildingLevelInfo info)
	{
		PlayerStats.Instance.Culture -= info.PriceCulture;
		PlayerStats.Instance.Science -= info.PriceScience;
		PlayerStats.Instance.Money -= info.PriceMoney;
	}

	private bool PayCrystals(int price)
	{
		if (PlayerStats.Instance.Crystals < price)
		{
			return false;
		}

		PlayerStats.Instance.Crystals -= price;
		return true;
	}

	private BuildingLevelInfo[] m_LevelInfos;
	private float m_OperationTimerElapsedTime = 0f;
	private float m_ProductionTimerElapsedTime = 0f;
	private float m_BoostTimerElapsedTime = 0f;
}
