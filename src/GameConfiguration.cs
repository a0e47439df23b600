/*
 * Holds the game's balance tables as a lazily created singleton: character prices by token group,
 * resource and energy caps by age, spawn group ranges, and one building per age with three levels.
 * The building table is computed once in the private constructor from the resource limits, so
 * changing m_ResourceLimits also changes building prices. Age lookups clamp to the table, while
 * building lookups index directly and expect an id below GetBuildingsCount.
 */
using UnityEngine;

public class GameConfiguration
{
	/// <summary>
	/// Created on the first read of Instance; the private constructor means no second instance can
	/// exist.
	/// </summary>
	private static GameConfiguration m_Instance = null;

	public static GameConfiguration Instance
	{
		get
		{
			if(m_Instance == null)
			{
				m_Instance = new GameConfiguration();
			}
			return m_Instance;
		}
	}

	// by group 0..19; the price resource cycles money, culture, science
	private int[] m_CharacterPrices = { 50, 100, 150, 250, 400, 600, 900, 1300, 1800, 2500,
			3500, 5000, 7000, 10000, 14000, 20000, 28000, 40000, 55000, 75000 };

	// by age 0..19
	private int[] m_ResourceLimits = { 500, 750, 1000, 1500, 2000, 3000, 4000, 5500, 7500, 10000,
			13000, 17000, 22000, 28000, 36000, 46000, 60000, 80000, 100000, 130000 };

	private const int m_EnergyRefillPriceCrystals = 10;
	private const int m_BuildingLevelsCount = 3;

	private Building.BuildingLevelInfo[][] m_BuildingLevelInfos = null;

	private GameConfiguration()
	{
		// building id = age; level 0 is the construction, the next levels are upgrades
		m_BuildingLevelInfos = new Building.BuildingLevelInfo[PlayerStats.m_MaxAgesCount][];
		for(int id = 0; id < PlayerStats.m_MaxAgesCount; ++id)
		{
			// Building 0 has a base price of 50, and every later building costs half of the
			// previous age's resource limit. For example, id 3 gives 1000 / 2 = 500.
			int basePrice = id == 0 ? 50 : m_ResourceLimits[id - 1] / 2;
			m_BuildingLevelInfos[id] = new Building.BuildingLevelInfo[m_BuildingLevelsCount];
			for(int level = 0; level < m_BuildingLevelsCount; ++level)
			{
				// Level 0 costs the base price, level 1 costs 1.5 times it and level 2 twice it.
				// For id 3 this gives 500, 750 and 1000.
				int price = basePrice * (level + 2) / 2;
				Building.BuildingLevelInfo info = new Building.BuildingLevelInfo();
				info.ProductionRate = 60 * (id + 1) * (level + 1);
				info.Capacity = 2 * info.ProductionRate;
				info.PriceMoney = price;
				// Culture is charged from building 2 on and science from building 3 on, each at
				// half the money price. Id 3 at level 0 therefore costs 500 money, 250 culture and
				// 250 science.
				info.PriceCulture = id >= 2 ? price / 2 : 0;
				info.PriceScience = id >= 3 ? price / 2 : 0;
				// Time grows with the cube of id + 1. Id 3 at level 0 takes 60 * 64 = 3840.
				info.ConstructionTime = 60 * (id + 1) * (id + 1) * (id + 1) * (level + 1);
				m_BuildingLevelInfos[id][level] = info;
			}
		}
	}

	public int GetCharacterPrice(int group)
	{
		// A negative group is free and priced in money. Groups past the table use the last price,
		// so group 25 costs 75000.
		if(group < 0)
		{
			return 0;
		}
		return m_CharacterPrices[Mathf.Min(group, m_CharacterPrices.Length - 1)];
	}

	public PlayerStats.ResourceType GetCharacterPriceResourceType(int group)
	{
		if(group < 0)
		{
			return PlayerStats.ResourceType.RT_MONEY;
		}
		// Cycles through the first three enum values; for example, group 4 maps to value 1.
		return (PlayerStats.ResourceType)(group % 3);
	}

	public int GetMoneyGlobalLimit(int age)
	{
		return m_ResourceLimits[ClampAge(age)];
	}

	public int GetCultureGlobalLimit(int age)
	{
		return m_ResourceLimits[ClampAge(age)];
	}

	public int GetScienceGlobalLimit(int age)
	{
		return m_ResourceLimits[ClampAge(age)];
	}

	public int GetEnergyGlobalLimit(int age)
	{
		// Starts at 150 and grows by 5 per clamped age, so any age of 19 or more gives 245.
		return 150 + 5 * ClampAge(age);
	}

	public int GetSpawnMinTokenGroup(int largeGroupId)
	{
		// With largeGroupId 6, tokens spawn from group 2 up to group 5. At 0 or 1, both bounds are
		// 0.
		return Mathf.Max(0, largeGroupId - 4);
	}

	public int GetSpawnMaxTokenGroup(int largeGroupId)
	{
		return Mathf.Max(0, Mathf.Min(largeGroupId - 1, 16));
	}

	public int GetEnergyRefillPriceCrystals()
	{
		return m_EnergyRefillPriceCrystals;
	}

	public int GetBuildingsCount()
	{
		return m_BuildingLevelInfos.Length;
	}

	public Building.ProductionType GetBuildingProductionType(int id)
	{
		// Buildings take turns by id modulo 3, so ids 0, 3, 6 and so on share a production type.
		return (Building.ProductionType)(id % 3);
	}

	public Building.BuildingLevelInfo[] GetBuildingLevelInfos(int id)
	{
		// Returns the stored array itself, so a caller's edits are seen by every later caller.
		return m_BuildingLevelInfos[id];
	}

	public int GetBuildingsMaxCapacity(Building.ProductionType type)
	{
		return GetBuildingsMax(type, info => info.Capacity);
	}

	public int GetBuildingsMaxProductionRate(Building.ProductionType type)
	{
		return GetBuildingsMax(type, info => info.ProductionRate);
	}

	// the largest value over every level of the buildings of that type
	private int GetBuildingsMax(Building.ProductionType type, System.Func<Building.BuildingLevelInfo, int> value)
	{
		int max = 0;
		// Gives 0 when no building has this type. Rate and capacity both grow with id and level,
		// so the top level of the highest matching id sets the maximum.
		for(int id = 0; id < GetBuildingsCount(); ++id)
		{
			if(GetBuildingProductionType(id) == type)
			{
				foreach(Building.BuildingLevelInfo info in m_BuildingLevelInfos[id])
				{
					max = Mathf.Max(max, value(info));
				}
			}
		}
		return max;
	}

	private int ClampAge(int age)
	{
		return Mathf.Clamp(age, 0, m_ResourceLimits.Length - 1);
	}
}
