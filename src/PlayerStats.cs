/*
 * Holds the player's progress as one shared PlayerStats object: resources, scores, timestamps,
 * settings, a row-major grid of game field cells, and snapshots of buildings and tutorials. As a
 * game event listener it adds to resources, scores, crystals, energy and played time when groups,
 * tokens, combos, buildings and ages are reported. Resource and energy gains are capped at limits
 * that are recomputed from BestBuildingAgeId. PrepareData copies the state into a Data struct for
 * the storage chain, capping the main fields at group 16 and keeping uncapped copies in ExtraData.
 * ApplyData reverses this on load and prefers ExtraData when it is initialized.
 */
using UnityEngine;
using System;

public class PlayerStats : IGameEventListener
{
    /// <summary>
    /// Per-building snapshot taken by PrepareData in the map controller's index order; a default
    /// value has m_Valid false, which is what GetBuildingData returns for an index it has no entry
    /// for.
    /// </summary>
    [Serializable]
    public struct BuildingData
    {
        public bool             m_Valid;
        public Building.State   m_CurrentState;
        public int              m_Level;
        public SInt             m_ResourceQuantity;
        public float            m_OperationTimerElapsedTime;
        public float            m_ProductionTimerElapsedTime;
        public float            m_BoostTimerElapsedTime;
        public bool             m_ProductionBoostActive;
    }

    /// <summary>
    /// Saved form of the player's state; PrepareData fills it, and ApplyData reads it back only
    /// when m_Version equals the current format number.
    /// </summary>
    [Serializable]
    public struct Data
    {
        public int              m_Version;
        public SInt             m_Scores;
        public SInt             m_BestScores;
        public SInt             m_Money;
        public SInt             m_Energy;
        public SInt             m_Culture;
        public SInt             m_Science;
        public SInt             m_Crystals;
        public SInt             m_Ufo;
        public bool             m_SoundEnabled;
        public bool             m_MusicEnabled;
        public bool             m_SessionInProgress;
        public SInt             m_LargeGroupId;
        public SInt             m_AgeId;
        public SInt             m_BestBuildingAgeId;
        public BuildingData[]   m_BuildingsData;
        public DateTime         m_BuildingsLastUpdateTimeStamp;
        public DateTime         m_EnergyGeneratorLastUpdateTimeStamp;
        public DateTime         m_UfoGeneratorLastUpdateTimeStamp;
        public DateTime         m_InterstitialAdLastShowTimeStamp;
        public GameFieldCellData[]   m_GameFieldData;
        public bool             m_GamePlayTutorialFinished;
        public bool             m_GamePlayPrimaryTutorialFinished;
        public TutorialData[]   m_TutorialsData;
        public SInt             m_WarehouseObjectId;
        public SInt             m_NotifBuildingConstructedId;
        public SInt             m_NotifEnergyRefilledId;
        public SInt             m_NotifReminderId;
        public SInt             m_NotifLastId;
        public SInt             m_GameNum;
        public bool             m_AutoSignInToSocialPlatform;
        public SInt             m_UnlimitedEnergy;
        public long             m_PlayedTime;
        /// <summary>
        /// Marked NonSerialized, so serializers that honour the attribute leave it out, and a Data
        /// read back through them carries a default ExtraData with m_Initialized false, which
        /// ApplyData skips.
        /// </summary>
        [NonSerialized]
        public ExtraData        m_ExtraData;
    }

    /// <summary>
    /// Uncapped copies of the fields that PrepareData caps at group 16; when m_Initialized is true,
    /// ApplyData uses these instead, capped at the last group.
    /// </summary>
    [Serializable]
    public struct ExtraData
    {
        public bool             m_Initialized;
        public SInt             m_Money;
        public SInt             m_Culture;
        public SInt             m_Science;
        public SInt             m_LargeGroupId;
        public SInt             m_AgeId;
        public SInt             m_BestBuildingAgeId;
        public GameFieldCellData[]   m_GameFieldData;
        public SInt             m_WarehouseObjectId;
    }

    /// <summary>
    /// One grid cell: its (i, j) position, whether it is a hole, and the token group it holds; the
    /// constructor and TruncateGameFieldData use -1 for no token.
    /// </summary>
    [Serializable]
    public struct GameFieldCellData
    {
        public SInt             m_TokenGroup;
        public Vec2Int          m_IJ;
        public bool             m_Hole;
    }

    [Serializable]
    public struct TutorialData
    {
        public bool             m_Valid;
        public bool             m_Processed;
    }

    /// <summary>
    /// Format number written into every save; ApplyData ignores saved data whose number differs, so
    /// changing it makes older saves load as nothing.
    /// </summary>
    private static int          m_Version = 1008;

    public enum ResourceType
    {
        RT_MONEY = 0,
        RT_CULTURE,
        RT_SCIENCE
    }

    public SInt Scores
    {
        get; set;
    }

    public SInt BestScores
    {
        get; set;
    }

    public SInt Energy
    {
        get; set;
    }

    public SInt Money
    {
        get; set;
    }

    public SInt Culture
    {
        get; set;
    }

    public SInt Science
    {
        get; set;
    }

    public SInt Crystals
    {
        get; set;
    }

    public SInt Ufo
    {
        get; set;
    }

    public bool SoundEnabled
    {
        get; set;
    }

    public bool MusicEnabled
    {
        get; set;
    }

    public SInt LargeGroupId
    {
        get; set;
    }

    public SInt AgeId
    {
        get; set;
    }

    public bool SessionInProgress
    {
        get; set;
    }

    public SInt BestBuildingAgeId
    {
        get; set;
    }

    /// <summary>
    /// Group count; the last group, m_MaxAgesCount - 1 (19 here), pays crystals instead of money,
    /// culture or science, and ApplyData uses it as the cap for ExtraData values.
    /// </summary>
    public static int m_MaxAgesCount = 20;

    public SInt MoneyGlobalLimit
    {
        get; set;
    }

    public SInt CultureGlobalLimit
    {
        get; set;
    }

    public SInt ScienceGlobalLimit
    {
        get; set;
    }

    public SInt EnergyGlobalLimit
    {
        get; set;
    }

    public SInt UfoGlobalLimit
    {
        get; set;
    }

    public DateTime BuildingsLastUpdateTimeStamp
    {
        get; set;
    }

    public DateTime EnergyGeneratorLastUpdateTimeStamp
    {
        get; set;
    }

    public DateTime UfoGeneratorLastUpdateTimeStamp
    {
        get; set;
    }

    public DateTime InterstitialAdLastShowTimeStamp
    {
        get; set;
    }

    public bool GamePlayTutorialFinished
    {
        get; set;
    }

    public bool GamePlayPrimaryTutorialFinished
    {
        get; set;
    }

    public SInt WarehouseObjectId
    {
        get; set;
    }

    public SInt NotifBuildingConstructedId
    {
        get; set;
    }

    public SInt NotifEnergyRefilledId
    {
        get; set;
    }

    public SInt NotifReminderId
    {
        get; set;
    }

    public SInt NotifLastId
    {
        get; set;
    }

    public SInt GameNum
    {
        get; set;
    }

    public bool AutoSignInToSocialPlatform
    {
        get; set;
    }

    public SInt UnlimitedEnergy
    {
        get; set;
    }

    public long PlayedTime
    {
        get; set;
    }

    /// <summary>
    /// Lazily creates the shared object on first access; the constructor also stores itself in
    /// m_Instance, so constructing another instance directly replaces the one returned here.
    /// </summary>
    public static PlayerStats Instance
    {
        get
        {
            if (m_Instance == null) {
                m_Instance = new PlayerStats();
            }
    
            return m_Instance;
        }
    }

    /// <summary>
    /// True once any instance exists, whether it was made through Instance or by calling the
    /// constructor; this check never creates one.
    /// </summary>
    public static bool IsInitialized()
    {
        return m_Instance != null;
    }

    /// <summary>
    /// Storage is set up before anything can save, and the object registers for game events before
    /// the starting values are set. These starting values stand until a load with a matching
    /// version and a finished primary tutorial replaces them.
    /// </summary>
    public PlayerStats()
    {
        SetupStorage();

        GameEventDispatcher.Instance.AttachListener( this );

        m_Instance = this;

        Energy = 150;

        BuildingsLastUpdateTimeStamp = UnbiasedTime.Instance.Now();
        EnergyGeneratorLastUpdateTimeStamp = UnbiasedTime.Instance.Now();
        UfoGeneratorLastUpdateTimeStamp = UnbiasedTime.Instance.Now();
        InterstitialAdLastShowTimeStamp = UnbiasedTime.Instance.Now();

        WarehouseObjectId = GameFieldWarehouse.EMPTY_OBJECT;

        NotifBuildingConstructedId = -1;
        NotifEnergyRefilledId = -1;
        NotifReminderId = -1;
        NotifLastId = 0;

        SoundEnabled = true;
        MusicEnabled = true;

        Money = 250;
        Ufo = 4;

        GameNum = 0;

        AutoSignInToSocialPlatform = true;

        UnlimitedEnergy = 0;

        PlayedTime = 0;

        // The grid is row-major: cell (i, j) sits at i + j*Width, so for a width of 8, cell (2, 1)
        // is at index 10. Every cell starts with no hole and token group -1.
        m_GameFieldData = new GameFieldCellData[GameField.Width*GameField.Height];

        for (int j = 0; j < GameField.Height; ++j) {
            for (int i = 0; i < GameField.Width; ++i) {
                int idx = i + j*GameField.Width;

                m_GameFieldData[idx].m_IJ = new Vec2Int( i, j );
                m_GameFieldData[idx].m_Hole = false;
                m_GameFieldData[idx].m_TokenGroup = -1;
            }
        }

        // Runs last, so the caps reflect BestBuildingAgeId as it stands once construction is done.
        DetermineResourcesGlobalLimits();
    }

    /// <summary>
    /// The configured price resource type picks one of money, culture or science, so at most one of
    /// the first three lines adds anything; crystals are added only for the last group.
    /// </summary>
    public override void TokensGroupDestroyed(int group,  Vec2Int originIJ, int tokensInGroup)
    {
        Money += GetMoneyRewardForGroup( group, tokensInGroup );
        Culture += GetCultureRewardForGroup( group, tokensInGroup );
        Science += GetScienceRewardForGroup( group, tokensInGroup );

        Crystals += GetCrystalsRewardForGroup( group, tokensInGroup );
    }

    /// <summary>
    /// Each single destroyed token adds (group + 1) * 10 points.
    /// </summary>
    public override void TokenDestroyed(int group, Vec2Int ij)
    {
        Scores += GetScoresRewardForToken( group );
    }

    /// <summary>
    /// Sum of the three resource rewards; since each is nonzero only for its configured type, this
    /// equals the one reward the group would pay, and it is 0 for the last group.
    /// </summary>
    public int GetResourceRewardForGroup(int group, int tokensInGroup)
    {
        int count = 0;

        count += GetMoneyRewardForGroup( group, tokensInGroup );
        count += GetCultureRewardForGroup( group, tokensInGroup );
        count += GetScienceRewardForGroup( group, tokensInGroup );

        return count;
    }

    /// <summary>
    /// Pays only when the group's configured price resource is money, capped by the room left under
    /// MoneyGlobalLimit; the culture and science versions below follow the same pattern.
    /// </summary>
    public int GetMoneyRewardForGroup(int group, int tokensInGroup)
    {
        return GameConfiguration.Instance.GetCharacterPriceResourceType( group ) == ResourceType.RT_MONEY ? GetResourceRewardForGroup( group, tokensInGroup, MoneyGlobalLimit, Money ) : 0;
    }

    public int GetCultureRewardForGroup(int group, int tokensInGroup)
    {
        return GameConfiguration.Instance.GetCharacterPriceResourceType( group ) == ResourceType.RT_CULTURE ? GetResourceRewardForGroup( group, tokensInGroup, CultureGlobalLimit, Culture ) : 0;
    }

    public int GetScienceRewardForGroup(int group, int tokensInGroup)
    {
        return GameConfiguration.Instance.GetCharacterPriceResourceType( group ) == ResourceType.RT_SCIENCE ? GetResourceRewardForGroup( group, tokensInGroup, ScienceGlobalLimit, Science ) : 0;
    }


    /// <summary>
    /// The first three tokens pay nothing; each further token pays a tenth of the group's character
    /// price using integer division. The total is cut to the room left below the limit and never
    /// goes negative. Example: 5 tokens at price 40 give 2*40/10 = 8; with limit 100 and 95 held,
    /// only 5 is paid; at price 4 the same tokens give 8/10 = 0.
    /// </summary>
    public int GetResourceRewardForGroup(int group, int tokensInGroup, int resourceGlobalLimit, int resourceCount)
    {
        if (group != m_MaxAgesCount - 1) {
            int characterPrice = GameConfiguration.Instance.GetCharacterPrice( group );

            int extraTokensCount = Mathf.Max( 0 , tokensInGroup - 3 );

            int count = Mathf.Max( 0 , Mathf.Min( resourceGlobalLimit - resourceCount, extraTokensCount*characterPrice/10  ) );

            return count;
        }

        return 0;
    }

    /// <summary>
    /// Only the last group pays crystals: 25 plus 5 for each token past the third, so 6 tokens give
    /// 25 + 3*5 = 40; no limit applies.
    /// </summary>
    public int GetCrystalsRewardForGroup( int group, int tokensInGroup )
    {
        if (group == m_MaxAgesCount - 1) {
            int extraTokensCount = Mathf.Max( 0 , tokensInGroup - 3 );

            int basePrice = 25;

            int count = basePrice + extraTokensCount*5;

            return count;
        }

        return 0;
    }

    /// <summary>
    /// Longer combos pay more energy: 2 tokens give 5, 3 give 10, 4 give 15, and 5 or more give 20;
    /// fewer than 2 give 0.
    /// </summary>
    public int GetEnergyRewardForSequence(int tokensCount)
    {
        int energy = 0;

        if (tokensCount == 2) {
            energy = 5;
        }
        else if (tokensCount == 3) {
            energy = 10;
        }
        else if (tokensCount == 4) {
            energy = 15;
        }
        else if (tokensCount >= 5) {
            energy = 20;
        }

        // Cut to the room left below EnergyGlobalLimit and floored at 0: with limit 100 and 92
        // held, a 4-token combo pays 8 instead of 15, and energy already at or over the limit gets
        // nothing.
        energy = Mathf.Max( 0, Mathf.Min( energy, (int)(EnergyGlobalLimit - Energy) ) );

        return energy;
    }

    /// <summary>
    /// Group 0 scores 10 per token, and the last group (19) scores 200.
    /// </summary>
    public int GetScoresRewardForToken(int group)
    {
        int scores = (group +1) *10;

        return scores;
    }

    /// <summary>
    /// Builds the snapshot and hands it to the storage chain; the callback ignores the result, so
    /// this method neither waits for the outcome nor reacts to it.
    /// </summary>
    public void SerializeData()
    {
        Data data = PrepareData();

        storage.SaveAsync(data, ( bool result ) => {
        });
    }

    private Data PrepareData()
    {
        // Reading the current sign-in state here means every save or comparison also updates this
        // property, so a user who is signed out at save time is stored with auto sign-in off.
        AutoSignInToSocialPlatform = SocialUtils.Instance.IsUserAuthenticatedInSocialPlatform();

        // Main saved fields are capped at group 16 and at the resource limits for that group; the
        // uncapped values go into ExtraData below.
        const int allowedMaxGroupId = 16;

        int moneyGlobalLimit = GameConfiguration.Instance.GetMoneyGlobalLimit( allowedMaxGroupId );
        int scienceGlobalLimit = GameConfiguration.Instance.GetScienceGlobalLimit( allowedMaxGroupId );
        int cultureGlobalLimit = GameConfiguration.Instance.GetCultureGlobalLimit( allowedMaxGroupId );

        Data data = new Data();

        data.m_Version = m_Version;
        data.m_Scores = Scores;
        data.m_BestScores = BestScores;
        // Example: if the money limit for group 16 were 5000, holding 7000 would save 5000 here
        // and 7000 in ExtraData.
        data.m_Money = Math.Min((int)Money,moneyGlobalLimit);
        data.m_Energy = Energy;
        data.m_Culture = Math.Min( (int)Culture, cultureGlobalLimit );
        data.m_Science = Math.Min( (int)Science, scienceGlobalLimit );
        data.m_Crystals = Crystals;
        data.m_Ufo = Ufo;
        data.m_SoundEnabled = SoundEnabled;
        data.m_MusicEnabled = MusicEnabled;
        data.m_SessionInProgress = SessionInProgress;
        data.m_LargeGroupId = Math.Min( (int)LargeGroupId, allowedMaxGroupId );
        data.m_AgeId = Math.Min( (int)AgeId, allowedMaxGroupId );
        data.m_BestBuildingAgeId = Math.Min( (int)BestBuildingAgeId, allowedMaxGroupId );
        data.m_BuildingsLastUpdateTimeStamp = BuildingsLastUpdateTimeStamp;
        data.m_EnergyGeneratorLastUpdateTimeStamp = EnergyGeneratorLastUpdateTimeStamp;
        data.m_UfoGeneratorLastUpdateTimeStamp = UfoGeneratorLastUpdateTimeStamp;
        data.m_InterstitialAdLastShowTimeStamp = InterstitialAdLastShowTimeStamp;
        // A fresh array in which any cell holding a group above 16 is stored as empty (-1).
        data.m_GameFieldData = TruncateGameFieldData(m_GameFieldData, allowedMaxGroupId);
        data.m_GamePlayTutorialFinished = GamePlayTutorialFinished;
        data.m_GamePlayPrimaryTutorialFinished = GamePlayPrimaryTutorialFinished;
        // The warehouse's empty marker passes through unchanged; any other object id is capped at
        // 16.
        data.m_WarehouseObjectId =  WarehouseObjectId == GameFieldWarehouse.EMPTY_OBJECT ? WarehouseObjectId : new SInt( Math.Min( (int)WarehouseObjectId, allowedMaxGroupId ) );
        data.m_NotifBuildingConstructedId = NotifBuildingConstructedId;
        data.m_NotifEnergyRefilledId = NotifEnergyRefilledId;
        data.m_NotifReminderId = NotifReminderId;
        data.m_NotifLastId = NotifLastId;
        data.m_GameNum = GameNum;
        data.m_AutoSignInToSocialPlatform = AutoSignInToSocialPlatform;
        data.m_UnlimitedEnergy = UnlimitedEnergy;
        data.m_PlayedTime = PlayedTime;

        {
            // One entry per building in the map controller's index order, each marked valid;
            // ApplyData stores the array, and GetBuildingData serves entries back by the same
            // index.
            MapStateController mapController = MapStateController.Instance;

            int count = mapController.GetBuildingsCount();

            data.m_BuildingsData = new BuildingData[ count ];

            for (int i = 0; i < count; ++i) {
                Building building = mapController.GetBuildingByIdx( i );

                data.m_BuildingsData[i].m_Valid = true;
                data.m_BuildingsData[i].m_CurrentState = building.CurrentState;
                data.m_BuildingsData[i].m_Level = building.Level;
                data.m_BuildingsData[i].m_ResourceQuantity = building.ResourceQuantity;
                data.m_BuildingsData[i].m_OperationTimerElapsedTime = building.GetOperationTimerElapsedTime();
                data.m_BuildingsData[i].m_ProductionTimerElapsedTime = building.GetProductionTimerElapsedTime();
                data.m_BuildingsData[i].m_BoostTimerElapsedTime = building.GetBoostTimerElapsedTime();
                data.m_BuildingsData[i].m_ProductionBoostActive = building.ProductionBoostActive;
            }
        }

        {
            // A tutorial counts as processed once its state is anything other than not started.
            int tutorialsCount = TutorialSystem.Instance.GetTutorialsCount();

            data.m_TutorialsData = new TutorialData[tutorialsCount];

            for (int i = 0; i < tutorialsCount; ++i) {
                bool tutorialProcessed =
                    TutorialSystem.Instance.GetTutorialState( i ) !=
                    TutorialSystem.TutorialDef.State.ST_NOT_STARTED;

                data.m_TutorialsData[i].m_Valid = true;
                data.m_TutorialsData[i].m_Processed = tutorialProcessed;
            }
        }

        {
            data.m_ExtraData = new ExtraData();

            data.m_ExtraData.m_Initialized = true;

            data.m_ExtraData.m_Money = Money;
            data.m_ExtraData.m_Culture = Culture;
            data.m_ExtraData.m_Science = Science;

            data.m_ExtraData.m_LargeGroupId = LargeGroupId;
            data.m_ExtraData.m_AgeId = AgeId;
            data.m_ExtraData.m_BestBuildingAgeId = BestBuildingAgeId;

            // Assigns the grid array itself rather than a copy, so the snapshot shares that array
            // with this object.
            data.m_ExtraData.m_GameFieldData = m_GameFieldData;

            data.m_ExtraData.m_WarehouseObjectId = WarehouseObjectId;
        }

        return data;
    }

    /// <summary>
    /// Loads through the storage chain and applies the data only when the load reports success. The
    /// callback always receives the load result, even when ApplyData then ignores the data for a
    /// version mismatch or an unfinished primary tutorial.
    /// </summary>
    public void DeserializeData( System.Action<bool> callback)
    {
        storage.LoadAsync( (bool result, Data data) => {

            if (result) {
                DeserializeData( data );
            }

            callback( result );
        });
    }

    /// <summary>
    /// Limits are recomputed after applying because the loaded BestBuildingAgeId decides them.
    /// </summary>
    public void DeserializeData(Data data)
    {
        ApplyData( data );
        DetermineResourcesGlobalLimits();
    }

    /// <summary>
    /// Same steps as DeserializeData(Data), for data that arrives through this entry point.
    /// </summary>
    public void OnSavedGameLoaded(PlayerStats.Data data)
    {
        ApplyData( data );
        DetermineResourcesGlobalLimits();
    }

    /// <summary>
    /// Compares a fresh snapshot of the current state with what the storage chain holds; building
    /// that snapshot also refreshes AutoSignInToSocialPlatform.
    /// </summary>
    public void StorageContainsBetterData(System.Action<bool, Data> callback)
    {
        Data localData = PrepareData();

        storage.ContainsBetterData( localData, callback );
    }

    /// <summary>
    /// Nothing is applied unless the version matches. Crystals load whenever it does; every other
    /// field loads only if the saved primary tutorial was finished, and otherwise the current
    /// values are kept.
    /// </summary>
    private void ApplyData(Data data)
    {
        if (data.m_Version == m_Version) {

            Crystals = data.m_Crystals;
            
            if (data.m_GamePlayPrimaryTutorialFinished) {
            
                Scores = data.m_Scores;
                BestScores = data.m_BestScores;
                Money = data.m_Money;
                Energy = data.m_Energy;
                Culture = data.m_Culture;
                Science = data.m_Science;
                Ufo = data.m_Ufo;
                SoundEnabled = data.m_SoundEnabled;
                MusicEnabled = data.m_MusicEnabled;
                SessionInProgress = data.m_SessionInProgress;
                LargeGroupId = data.m_LargeGroupId;
                AgeId = data.m_AgeId;
                BestBuildingAgeId = data.m_BestBuildingAgeId;
                m_BuildingsData = data.m_BuildingsData;
                BuildingsLastUpdateTimeStamp = data.m_BuildingsLastUpdateTimeStamp;
                EnergyGeneratorLastUpdateTimeStamp = data.m_EnergyGeneratorLastUpdateTimeStamp;
                UfoGeneratorLastUpdateTimeStamp = data.m_UfoGeneratorLastUpdateTimeStamp;
                InterstitialAdLastShowTimeStamp = data.m_InterstitialAdLastShowTimeStamp;
                m_GameFieldData = data.m_GameFieldData;
                GamePlayTutorialFinished = data.m_GamePlayTutorialFinished;
                GamePlayPrimaryTutorialFinished = data.m_GamePlayPrimaryTutorialFinished;
                m_TutorialsData = data.m_TutorialsData;
                WarehouseObjectId = data.m_WarehouseObjectId;
                NotifBuildingConstructedId = data.m_NotifBuildingConstructedId;
                NotifEnergyRefilledId = data.m_NotifEnergyRefilledId;
                NotifReminderId = data.m_NotifReminderId;
                NotifLastId =  data.m_NotifLastId;
                GameNum = data.m_GameNum;
                AutoSignInToSocialPlatform = data.m_AutoSignInToSocialPlatform;
                UnlimitedEnergy = data.m_UnlimitedEnergy;
                PlayedTime = data.m_PlayedTime;

                // When present, ExtraData overrides the fields clamped to 16 above, this time
                // clamped to group 19 and its limits (the warehouse's empty marker and the token
                // destroyer, 999, are not groups and pass unchanged).
                if (data.m_ExtraData.m_Initialized) {
                    
                    // With m_MaxAgesCount at 20 this is 19, so these values keep the range that
                    // the main fields lost to the cap of 16.
                    int allowedMaxGroupId = m_MaxAgesCount - 1;

                    int moneyGlobalLimit = GameConfiguration.Instance.GetMoneyGlobalLimit( allowedMaxGroupId );
                    int scienceGlobalLimit = GameConfiguration.Instance.GetScienceGlobalLimit( allowedMaxGroupId );
                    int cultureGlobalLimit = GameConfiguration.Instance.GetCultureGlobalLimit( allowedMaxGroupId );

                    Money = Math.Min( (int)data.m_ExtraData.m_Money, moneyGlobalLimit);
                    Culture = Math.Min( (int)data.m_ExtraData.m_Culture, cultureGlobalLimit);
                    Science = Math.Min( (int)data.m_ExtraData.m_Science, scienceGlobalLimit );

                    LargeGroupId = Math.Min( (int)data.m_ExtraData.m_LargeGroupId, allowedMaxGroupId );
                    AgeId = Math.Min( (int)data.m_ExtraData.m_AgeId, allowedMaxGroupId );
                    BestBuildingAgeId = Math.Min( (int)data.m_ExtraData.m_BestBuildingAgeId, allowedMaxGroupId );

                    m_GameFieldData = TruncateGameFieldData(data.m_ExtraData.m_GameFieldData, allowedMaxGroupId);

                    WarehouseObjectId = data.m_ExtraData.m_WarehouseObjectId == GameFieldWarehouse.EMPTY_OBJECT || data.m_ExtraData.m_WarehouseObjectId == 999 ? data.m_ExtraData.m_WarehouseObjectId : new SInt( Mathf.Min( (int)data.m_ExtraData.m_WarehouseObjectId, allowedMaxGroupId ) );
                }
            }
        }
    }

    /// <summary>
    /// Chain built by SetupStorage in the constructor; all saves, loads and comparisons go through
    /// it.
    /// </summary>
    private PlayerStatsStorageChain storage;


    /// <summary>
    /// Returns a default entry with m_Valid false when nothing has been loaded or the index is out
    /// of range; m_BuildingsData is filled only by ApplyData.
    /// </summary>
    public BuildingData GetBuildingData(int idx)
    {
        BuildingData data = new BuildingData();

        if (m_BuildingsData != null && idx >= 0 && idx < m_BuildingsData.GetLength(0)) {

            data = m_BuildingsData[idx];
        }

        return data;
    }

    /// <summary>
    /// Same bounds rule as GetBuildingData; m_TutorialsData stays null until a load applies it, so
    /// until then every index returns a default entry with m_Valid false.
    /// </summary>
    public TutorialData GetTutorialData(int idx)
    {
        TutorialData data = new TutorialData();

        if (m_TutorialsData != null && idx >= 0 && idx < m_TutorialsData.GetLength( 0 )) {

            data = m_TutorialsData[idx];
        }

        return data;
    }

    /// <summary>
    /// Writes at the row-major index; coordinates outside the field are ignored without error.
    /// </summary>
    public void SetGameFieldCellData(int i, int j, GameFieldCellData celldata)
    {
        if (i >= 0 && i < GameField.Width && j >= 0 && j < GameField.Height) {

            m_GameFieldData[i + j * GameField.Width] = celldata;
        }
    }

    /// <summary>
    /// Outside the field it returns a default cell rather than throwing.
    /// </summary>
    public GameFieldCellData GetGameFieldCellData(int i, int j)
    {
        GameFieldCellData data = new GameFieldCellData();

        if (i >= 0 && i < GameField.Width && j >= 0 && j < GameField.Height) {

            data = m_GameFieldData[i + j * GameField.Width];
        }

        return data;
    }


    /// <summary>
    /// Any type other than the three listed returns 0.
    /// </summary>
    public int GetResourceAmount(ResourceType resource)
    {
        if( resource == ResourceType.RT_CULTURE)
        {
            return Culture;
        }
        else if(resource == ResourceType.RT_MONEY)
        {
            return Money;
        }
        else if( resource == ResourceType.RT_SCIENCE)
        {
            return Science;
        }

        return 0;
    }

    /// <summary>
    /// Overwrites the total without checking it against the global limits; other types are ignored.
    /// </summary>
    public void SetResourceAmount( ResourceType resource, int amount )
    {
        if (resource == ResourceType.RT_CULTURE) {
            Culture = amount;
        }
        else if (resource == ResourceType.RT_MONEY) {
            Money = amount;
        }
        else if (resource == ResourceType.RT_SCIENCE ) {
            Science = amount;
        }
    }

    /// <summary>
    /// Records the constructed id as BestBuildingAgeId, recomputes the caps from it and saves
    /// immediately.
    /// </summary>
    public override void BuildingConstructed(int id)
    {
        BestBuildingAgeId = id;

        DetermineResourcesGlobalLimits();

        SerializeData();
    }

    /// <summary>
    /// All caps follow BestBuildingAgeId, so this must run whenever that value changes; the
    /// constructor, every load and every construction call it. The UFO cap is fixed at 4.
    /// </summary>
    private void DetermineResourcesGlobalLimits()
    {
        CultureGlobalLimit = GameConfiguration.Instance.GetCultureGlobalLimit( BestBuildingAgeId );
        MoneyGlobalLimit = GameConfiguration.Instance.GetMoneyGlobalLimit( BestBuildingAgeId );
        ScienceGlobalLimit = GameConfiguration.Instance.GetScienceGlobalLimit( BestBuildingAgeId );
        EnergyGlobalLimit = GameConfiguration.Instance.GetEnergyGlobalLimit( BestBuildingAgeId );

        UfoGlobalLimit = 4;
    }

    /// <summary>
    /// The energy added here is already cut to the room left under EnergyGlobalLimit.
    /// </summary>
    public override void ComboHappened(int tokensCount)
    {
        Energy += GetEnergyRewardForSequence( tokensCount );
    }

    /// <summary>
    /// Subtracts one only while UnlimitedEnergy is 0; any other value leaves energy unchanged.
    /// </summary>
    public void DecrementEnergy()
    {
        Energy -= UnlimitedEnergy == 0 ? 1 : 0;
    }

    /// <summary>
    /// One crystal per age up to five: age 3 gives 3, and any age from 5 upward gives 5.
    /// </summary>
    public int GetCrystalsRewardForAge(int age)
    {
        return Mathf.Min( 5, age );
    }

    /// <summary>
    /// Uses AgeId as it stands when the event arrives.
    /// </summary>
    public override void NewAgeAchieved()
    {
        Crystals += GetCrystalsRewardForAge( AgeId );
    }

    /// <summary>
    /// Accumulates the reported seconds into the total that each snapshot saves.
    /// </summary>
    public override void LongTick(int seconds)
    {
        PlayedTime += seconds;
    }

    /// <summary>
    /// Local storage is added before the GPG one, so the chain holds them in that order.
    /// </summary>
    private void SetupStorage()
    {
        PlayerStatsStorageChain storageChain = new PlayerStatsStorageChain();

        storage = storageChain;

        storageChain.Add(new PlayerStatsLocalStorage());
        storageChain.Add(new PlayerStatsGPGStorage());
    }

    /// <summary>
    /// Copies holes and positions and clears any token group above maxAgeId to -1; with maxAgeId
    /// 16, a cell holding group 18 becomes empty while 16 and -1 stay. The source must hold at
    /// least Width*Height cells.
    /// </summary>
    private GameFieldCellData[] TruncateGameFieldData(GameFieldCellData[] gameFieldData, int maxAgeId)
    {
        GameFieldCellData[] truncData = new GameFieldCellData[GameField.Width * GameField.Height];

        for (int j = 0; j < GameField.Height; ++j) {
            for (int i = 0; i < GameField.Width; ++i) {
                
                int idx  = i + j*GameField.Width;

                truncData[ idx ].m_Hole = gameFieldData[idx].m_Hole;
                truncData[ idx ].m_IJ = gameFieldData[idx].m_IJ;

                truncData[ idx ].m_TokenGroup = gameFieldData[idx].m_TokenGroup > maxAgeId ? new SInt( -1 ) : gameFieldData[idx].m_TokenGroup;
            }
        }

        return truncData;
    }

    /// <summary>
    /// Set by the constructor, so the most recently constructed instance becomes the shared one.
    /// </summary>
    private static PlayerStats   m_Instance = null;

    private BuildingData[]       m_BuildingsData = null;

    /// <summary>
    /// Row-major grid of Width*Height cells, created by the constructor and replaced by loads.
    /// </summary>
    private GameFieldCellData[]  m_GameFieldData;

    private TutorialData[]       m_TutorialsData;
}
