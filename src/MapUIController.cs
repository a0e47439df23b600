/*
 * Drives the map screen's UI. It turns the selected building's state into one of four building
 * menus, opens and fills modal windows for info, construction, upgrade, completion and boosts, and
 * forwards confirmations to the selected Building. Game events arrive through the nested Listener,
 * which the constructor registers with GameEventDispatcher and OnDestroy removes; it calls private
 * handlers that show or hide menus and resource-limit popups. Each frame, Update re-reads
 * PlayerStats and the current building to refresh counters, crystal prices, collect buttons, the
 * info window and the play-button effect, and checks Escape. Modal windows open and close through
 * helpers that notify WindowManager, and tutorial steps gate several actions and sometimes grant
 * resources.
 */
using UnityEngine;
using UnityEngine.UI;
using SmartLocalization;

public class MapUIController : MonoBehaviour
{
	/// <summary>
	/// Adapter that receives dispatcher callbacks and forwards each of the four overridden events
	/// to the matching private handler on the owning controller.
	/// </summary>
	private class Listener : IGameEventListener
	{
		private MapUIController m_Parent;

		public Listener(MapUIController parent)
		{
			m_Parent = parent;
		}

		public override void BuildingSelected(int id)
		{
			m_Parent.BuildingSelected(id);
		}

		public override void BuildingStateChanged(int id)
		{
			m_Parent.BuildingStateChanged(id);
		}
		
		public override void BuildingConstructed(int id)
		{
			m_Parent.BuildingConstructed(id);
		}

		public override void BuildingResourceGlobalLimitReached(int id)
		{
			m_Parent.BuildingResourceGlobalLimitReached(id);
		}
	}

	/// <summary>
	/// Lazily finds the controller in the scene on first access and caches it in the static field.
	/// If the scene has none, it returns null and searches again on the next access.
	/// </summary>
	public static MapUIController Instance
	{
		get {
			if (m_Instance == null)
			{
				m_Instance = Object.FindObjectOfType<MapUIController>();
			}
			return m_Instance;
		}
	}
	private static MapUIController m_Instance;

	private MapUIController()
	{
		// The listener is created and attached here, and OnDestroy detaches this same instance.
		// Event handlers can therefore fire for as long as the object exists, even while it is
		// disabled.
		m_Listener = new Listener(this);
		GameEventDispatcher.Instance.AttachListener(m_Listener);
	}

	void OnDestroy()
	{
		GameEventDispatcher.Instance.DetachListener(m_Listener);
	}
	
	void Start()
	{
	}
	
	void Awake()
	{
		OnActive();
	}
	
	void OnEnable()
	{
		OnActive();

		// StartTutorial returns a bool, and the camera offset is applied only when that call
		// reports true. Both checks run on every enable, so each tutorial can react whenever the
		// map comes back.
		if (TutorialSystem.Instance.StartTutorial(4))
		{
			MapStateController.Instance.SetupCameraOffsetInstantly(-2.09f);
		}
		if (TutorialSystem.Instance.StartTutorial(10))
		{
			MapStateController.Instance.ForceAllBuildingsProduction();
			MapStateController.Instance.SetupCameraOffsetInstantly(-2.09f);
		}
	}
	
	void OnDisable()
	{
		// Leaving the map UI clears any building selection, so a menu does not stay bound to a
		// building while the screen is inactive. Both the controller and a current building are
		// checked first.
		if (MapStateController.Instance != null && MapStateController.Instance.GetCurrentBuilding() != null)
		{
			MapStateController.Instance.DeselectCurrentBuilding();
		}
	}
	
	void OnActive()
	{
	}
	
	void Update()
	{
		// Runs every frame in this order. Each refresher checks its own window's visibility or the
		// current building, so the calls are cheap when nothing is open.
		UpdateBuildingInfoWindowValues();

		UpdateBuildingMenuState();
		UpdateUIResourceValues();

		UpdateUICrystalsPrices();
		
		UpdateControls();

		UpdatePlayButtonEffect();
	}
	
	public void PlayGame()
	{
		TutorialSystem.Instance.FinishTutorial(9);

		// Player data is saved before the state switch, so progress made on the map persists when
		// the match-3 game begins.
		PlayerStats.Instance.SerializeData();

		bool sessionInProgress = PlayerStats.Instance != null ? PlayerStats.Instance.SessionInProgress : false;
		// Both branches switch to gameplay. A session already in progress restores its level only
		// if the field logic is not yet initialized; otherwise a fresh level starts.
		if (sessionInProgress == true)
		{
			AppStateController.Instance.ActivateGamePlayState();

			if (!Match3.Instance.GameFieldLogic.Initialized)
			{
				Match3.Instance.RestoreLevel();
			}
		}
		else
		{
			AppStateController.Instance.ActivateGamePlayState();
			Match3.Instance.StartLevel();
		}
	}
	
	public void ShowOptionsWindow()
	{
		// The window is activated first, then both toggles are synced to the stored settings, so
		// they match even if the settings changed while the window was closed.
		ShowModalWindow(m_OptionsWindow);

		m_OptionsWindowSoundButton.GetComponent<ToggleButton>().SetToggled(PlayerStats.Instance.SoundEnabled);
		m_OptionsWindowMusicButton.GetComponent<ToggleButton>().SetToggled(PlayerStats.Instance.MusicEnabled);
	}
	
	public void ShowQuitWindow()
	{
		ShowModalWindow(m_QuitWindow);
	}

	public void ShowHowToPlayWindow()
	{
		string SupportId = NoodleNewsClient.GetSupportIdentifier();

		// A null or empty identifier, or the literal text "null", is treated as absent and clears
		// the label. Only a real identifier triggers the pending-response loop below.
		if(SupportId == null || SupportId.Equals(string.Empty) || SupportId.Equals("null"))
		{
			m_SupportID.text = string.Empty;
		} else
		{
			m_SupportID.text = SupportId;

			int supportResponseId = -1;
			// Drains every pending support response: it loops until GetSupportResponseId returns a
			// negative id and acknowledges each response after processing it.
			do
			{
				supportResponseId = NoodleNewsClient.GetSupportResponseId();
				if (supportResponseId >= 0)
				{
					string content = NoodleNewsClient.GetSupportResponseContent(supportResponseId);
					// The content is a comma-separated list of product ids. For "a,,b", the empty
					// middle entry is skipped. Each remaining id adds the currency amount of every
					// IAP_ALL product with that id, so a repeated id such as "a,a" credits twice.
					string [] ids = content.Split(',');
					
					foreach(string id in ids)
					{
						if(id.Length > 0)
						{
							foreach(IAPProduct iapproduct in ConfigurationProperties.IAP_ALL)
							{
								if(id == iapproduct.GetProductId())
								{
									PlayerStats.Instance.Crystals += iapproduct.GetCurrencyAmount();
								}
							}
						}
					}


					NoodleNewsClient.AcknowledgeSupportResponse(supportResponseId);
				}
			}
			while (supportResponseId >= 0);
		}

		ShowModalWindow(m_HowToPlayWindow);
		// The manual always reopens at page 0, whatever page was showing last time.
		m_HowToPlayWindow.transform.FindChild("ScrollView").gameObject.GetComponent<ScrollRectSnap>().OpenAtPage(0);

		// The mediation test-suite object is shown only while this window is open;
		// HideHowToPlayWindow turns it off again.
		m_HZShowMediationTestSuite.SetActive(true);
	}
	
	public void HideOptionsWindow()
	{
		HideModalWindow(m_OptionsWindow);
	}
	
	public void HideQuitWindow()
	{
		HideModalWindow(m_QuitWindow);
	}
	
	public void HideHowToPlayWindow()
	{
		m_HZShowMediationTestSuite.SetActive(false);

		// Does the same work as HideModalWindow but inline, and also handles the deferred game
		// start.
		m_HowToPlayWindow.SetActive(false);
		WindowManager.Instance.OnModalWindowHide(m_HowToPlayWindow);

		if (m_StartGameAfterReadingHowToPlayManual)
		{
			// The flag is cleared before PlayGame runs, so a single setting starts the game at
			// most once.
			m_StartGameAfterReadingHowToPlayManual = false;
			PlayGame();
		}
	}

	public void OpenHowToPlayPrevPage()
	{
		ScrollRectSnap scrollRect = m_HowToPlayWindow.transform.FindChild("ScrollView").gameObject.GetComponent<ScrollRectSnap>();
		// Converts the scroll view's current page by adding one, steps back, and clamps at 1. For
		// example, CurrentPage() returning 2 gives page 3 and opens page 2; returning 0 gives page
		// 1, and Max(1, 0) keeps it at 1.
		int page = scrollRect.CurrentPage() + 1;

		int newPage = Mathf.Max(1, page - 1);
		scrollRect.OpenAtPageWithLerp(newPage);
	}
	
	public void OpenHowToPlayNextPage()
	{
		ScrollRectSnap scrollRect = m_HowToPlayWindow.transform.FindChild("ScrollView").gameObject.GetComponent<ScrollRectSnap>();
		// Same conversion as the previous-page method, but stepping forward and clamping at
		// Screens. For example, with 5 screens and CurrentPage() returning 4, page is 5 and Min(5,
		// 6) stays at 5.
		int page = scrollRect.CurrentPage() + 1;

		int newPage = Mathf.Min(scrollRect.Screens, page + 1);
		scrollRect.OpenAtPageWithLerp(newPage);
	}

	public void ToggleSound()
	{
		PlayerStats.Instance.SoundEnabled = !PlayerStats.Instance.SoundEnabled;
	}
	
	public void ToggleMusic()
	{
		PlayerStats.Instance.MusicEnabled = !PlayerStats.Instance.MusicEnabled;
	}
	
	public void RateApp()
	{
		SocialUtils.Instance.RateApp();
	}
	
	public void ShowLeaderboard()
	{
		SocialUtils.Instance.ShowLeaderboard();
	}
	
	public void ShareResults()
	{
		SocialUtils.Instance.ShareResult(1000);
	}
	
	public void ShowMoreGames()
	{
		NoodleNewsClient.ShowMoreGames();
	}

	public void ShowAchievements()
	{
		SocialUtils.Instance.ShowAchievementsUI();
	}
	
	public void ShowBuildingMenu()
	{
		// Hides all four variants first, so at most one menu is visible after this call. With no
		// selection, none is shown.
		HideBuildingMenu();
		Building building = MapStateController.Instance.GetCurrentBuilding();
		if (building == null)
		{
			return;
		}

		// The title is looked up by the localization key formed from the building ID, such as
		// BUILDING_TITLE_3 for ID 3.
		string buildingTitle = LanguageManager.Instance.GetTextValue(string.Format("BUILDING_TITLE_{0}", building.ID));

		switch (building.CurrentState)
		{
		case Building.State.ST_LOCKED:
			// A locked building shows no menu at all.
			break;

		case Building.State.ST_UNLOCKED:
			{
				if (m_BuildingMenuTypeA != null)
				{
					m_BuildingMenuTypeA.SetActive(true);
				}
				if (m_BuildingMenuTypeATitle != null)
				{
					m_BuildingMenuTypeATitle.text = buildingTitle;
				}
			}
			break;
		
		case Building.State.ST_CONSTRUCTING:
			{
				if (m_BuildingMenuTypeD != null)
				{
					m_BuildingMenuTypeD.SetActive(true);
				}
				if (m_BuildingMenuTypeDTitle != null)
				{
					m_BuildingMenuTypeDTitle.text = buildingTitle;
				}

				// Menu D has just become active. The crystal price is filled in now instead of
				// waiting for the next Update, which only refreshes it while the menu is active.
				UpdateUICrystalsPrices();
			}
			break;
		
		case Building.State.ST_PRODUCTION:
			{
				// A producing building shows menu C when it can be upgraded. Otherwise it shows
				// menu B with the collect button that matches its production type.
				if (building.IsUpgradingPossible())
				{
					if (m_BuildingMenuTypeC != null)
					{
						m_BuildingMenuTypeC.SetActive(true);
					}
					if (m_BuildingMenuTypeCTitle != null)
					{
						m_BuildingMenuTypeCTitle.text = buildingTitle;
					}
				}
				else
				{
					if (m_BuildingMenuTypeB != null)
					{
						m_BuildingMenuTypeB.SetActive(true);
					}
					if (m_BuildingMenuTypeBTitle != null)
					{
						m_BuildingMenuTypeBTitle.text = buildingTitle;
					}

					UpdateBuildingMenuTypeBCollectButton();
				}
			}
			break;
		
		// Upgrading reuses menu D, like constructing, but its price text is filled by the next
		// Update call to UpdateUICrystalsPrices.
		case Building.State.ST_UPGRADING:
			{
				if (m_BuildingMenuTypeD != null)
				{
					m_BuildingMenuTypeD.SetActive(true);
				}
				if (m_BuildingMenuTypeDTitle != null)
				{
					m_BuildingMenuTypeDTitle.text = buildingTitle;
				}
			}
			break;
		}
	}
	
	public void HideBuildingMenu()
	{
		if (m_BuildingMenuTypeA != null)
		{
			m_BuildingMenuTypeA.SetActive(false);
		}
		if (m_BuildingMenuTypeB != null)
		{
			m_BuildingMenuTypeB.SetActive(false);
		}
		if (m_BuildingMenuTypeC != null)
		{
			m_BuildingMenuTypeC.SetActive(false);
		}
		if (m_BuildingMenuTypeD != null)
		{
			m_BuildingMenuTypeD.SetActive(false);
		}
	}

	public void BMConstruct()
	{
		// Pressing construct completes tutorial step 5 before the construct window opens.
		TutorialSystem.Instance.FinishTutorial(5);
		ShowBuildingConstructWindow();
	}

	public void BMShowInfo()
	{
		ShowBuildingInfoWindow();
	}

	public void BMCollectResources()
	{
		Building building = MapStateController.Instance.GetCurrentBuilding();
		if (building == null)
		{
			return;
		}

		// Collection happens immediately with no window or confirmation. The collect buttons are
		// disabled by UpdateBuildingMenuState when the building holds nothing.
		building.ForceCollectResources();
	}

	public void BMUpgrade()
	{
		ShowBuildingUpgradeWindow();
	}

	public void BMComplete()
	{
		// While tutorial 8 is active, completion skips both the price check and the confirmation
		// window. Otherwise, a price above the crystal balance opens the shortage window, and an
		// equal price is allowed. With no building selected, the complete window opens.
		if (TutorialSystem.Instance.GetActiveTutorialIdx() != 8)
		{
			Building building = MapStateController.Instance.GetCurrentBuilding();
			if (building != null && building.GetCurrentOperationCrystalsPrice() > PlayerStats.Instance.Crystals)
			{
				CommonUIController.Instance.ShowNotEnoughCrystalsWindow();
			}
			else
			{
				ShowBuildingCompleteWindow();
			}
		}
		else
		{
			ConfirmCompleteCurrentOperation();
		}
	}

	public void BMBoost()
	{
		Building building = MapStateController.Instance.GetCurrentBuilding();
		// A boost is refused only when a building is selected and its boost price exceeds the
		// crystal balance. A price equal to the balance opens the boost window.
		if (building != null && building.GetBoostCrystalsPrice() > PlayerStats.Instance.Crystals)
		{
			CommonUIController.Instance.ShowNotEnoughCrystalsWindow();
		}
		else
		{
			ShowBuildingBoostWindow();
		}
	}
	
	public void ShowBuildingInfoWindow()
	{
		ShowModalWindow(m_BuildingInfoWindow);

		Building building = MapStateController.Instance.GetCurrentBuilding();

		// Fields are filled only when the window actually became visible, which needs both an
		// assigned window and an active parent hierarchy.
		if (m_BuildingInfoWindow != null && m_BuildingInfoWindow.activeInHierarchy)
		{
			string perHourTxt = LanguageManager.Instance.GetTextValue("PER_HOUR");

			if (m_BuildingInfoWindowProductionRateText != null)
			{
				m_BuildingInfoWindowProductionRateText.text = string.Format("{0} {1}", building.GetCurrentLevelInfo().ProductionRate, perHourTxt);
			}

			if (m_BuildingInfoWindowProductionIconCulture != null)
			{
				m_BuildingInfoWindowProductionIconCulture.SetActive(building.Production == Building.ProductionType.PT_CULTURE);
			}
			if (m_BuildingInfoWindowProductionIconScience != null)
			{
				m_BuildingInfoWindowProductionIconScience.SetActive(building.Production == Building.ProductionType.PT_SCIENCE);
			}
			if (m_BuildingInfoWindowProductionIconMoney != null)
			{
				m_BuildingInfoWindowProductionIconMoney.SetActive(building.Production == Building.ProductionType.PT_MONEY);
			}


			if (m_BuildingInfoWindowIcons != null)
			{
				SetupBuildingIcons(m_BuildingInfoWindowIcons, building);
			}

			if (m_BuildingInfoWindowTitle != null)
			{
				string txt = LanguageManager.Instance.GetTextValue(string.Format("BUILDING_TITLE_{0}", building.ID));
				m_BuildingInfoWindowTitle.text = txt;
			}
			if (m_BuildingInfoWindowDesc != null)
			{
				string txt = LanguageManager.Instance.GetTextValue(string.Format("BUILDING_DESC_{0}", building.ID));
				m_BuildingInfoWindowDesc.text = txt;
			}
			if (m_BuildingInfoWindowProduction != null)
			{
				m_BuildingInfoWindowProduction.text = GetProductionTypeLocalizedText(building.Production);
			}
		}

		// The live values, such as stored quantity and boost timer, come from the same method
		// Update calls each frame, so they are correct on the first frame too.
		UpdateBuildingInfoWindowValues();
	}
	
	public void HideBuildingInfoWindow()
	{
		HideModalWindow(m_BuildingInfoWindow);
	}
	
	
	public void ShowBuildingConstructWindow()
	{
		ShowModalWindow(m_BuildingConstructWindow);
		
		if (m_BuildingInfoWindow == null)
		{
			return;
		}
		
		Building building = MapStateController.Instance.GetCurrentBuilding();
		if (building == null)
		{
			return;
		}
		
		// The construct window always shows level-0 data, because construction creates the first
		// level.
		Building.BuildingLevelInfo info = building.LevelInfo0;

		// When tutorial 6 starts, the player is credited exactly the three construction prices.
		// This happens before the affordability flags below, so those flags see the credited
		// totals.
		if (TutorialSystem.Instance.StartTutorial(6))
		{
			PlayerStats.Instance.Culture += info.PriceCulture;
			PlayerStats.Instance.Science += info.PriceScience;
			PlayerStats.Instance.Money += info.PriceMoney;
		}

		bool isBuildingCultureAvailable = PlayerStats.Instance.Culture >= info.PriceCulture;
		bool isBuildingScienceAvailable = PlayerStats.Instance.Science >= info.PriceScience;
		bool isBuildingMoneyAvailable = PlayerStats.Instance.Money >= info.PriceMoney;
		
		string perHourTxt = LanguageManager.Instance.GetTextValue("PER_HOUR");
		
		if (m_BuildingConstructWindowCapacityText != null)
		{
			m_BuildingConstructWindowCapacityText.text = string.Format("{0}", info.Capacity);
		}
		if (m_BuildingConstructWindowProductionRateText != null)
		{
			m_BuildingConstructWindowProductionRateText.text = string.Format("{0} {1}", info.ProductionRate, perHourTxt);
		}
		if (m_BuildingConstructWindowCultureText != null)
		{
			m_BuildingConstructWindowCultureText.text = string.Format("{0}", info.PriceCulture);
			// An unaffordable price is drawn bold and its PulseAnimator plays. An affordable one
			// is normal and still. Each of these text objects needs a PulseAnimator component.
			m_BuildingConstructWindowCultureText.fontStyle = isBuildingCultureAvailable ? FontStyle.Normal : FontStyle.Bold;
			m_BuildingConstructWindowCultureText.GetComponent<PulseAnimator>().SetPlay(!isBuildingCultureAvailable);
		}
		if (m_BuildingConstructWindowScienceText != null)
		{
			m_BuildingConstructWindowScienceText.text = string.Format("{0}", info.PriceScience);
			m_BuildingConstructWindowScienceText.fontStyle = isBuildingScienceAvailable ? FontStyle.Normal : FontStyle.Bold;
			m_BuildingConstructWindowScienceText.GetComponent<PulseAnimator>().SetPlay(!isBuildingScienceAvailable);
		}
		if (m_BuildingConstructWindowMoneyText != null)
		{
			m_BuildingConstructWindowMoneyText.text = string.Format("{0}", info.PriceMoney);
			m_BuildingConstructWindowMoneyText.fontStyle = isBuildingMoneyAvailable ? FontStyle.Normal : FontStyle.Bold;
			m_BuildingConstructWindowMoneyText.GetComponent<PulseAnimator>().SetPlay(!isBuildingMoneyAvailable);
		}
		if (m_BuildingConstructWindowBuildTimeText != null)
		{
			int constructionTimeDayLimit = 60 * 60 * 24;

			int constructionTime = info.ConstructionTime;

			string buildTimeTxt = LanguageManager.Instance.GetTextValue("BUILD_TIME");

			// Times under one day (86400 s) use hours, minutes and seconds. For example, 3725 s
			// gives 1 h, (3725 - 3600) / 60 = 2 min and 5 s, shown as 01:02:05.
			if (constructionTime < constructionTimeDayLimit)
			{
				int hours = constructionTime / (3600);
				int minutes = (constructionTime - 3600 * hours) / 60;
				int seconds = constructionTime - 3600 * hours - 60 * minutes;
				
				m_BuildingConstructWindowBuildTimeText.text = string.Format("{0}: {1:00}:{2:00}:{3:00}", buildTimeTxt, hours, minutes, seconds);
			}
			else
			{
				// Whole days come first and any leftover is shown in whole hours. For example,
				// 90000 s gives 1 day and (90000 - 86400) / 3600 = 1 hour, shown as "1d 1h";
				// 172800 s gives 2 days and 0 hours, shown as "2d".
				int days = constructionTime / constructionTimeDayLimit;
				int hours = (constructionTime - constructionTimeDayLimit * days) / (3600);

				if (hours > 0)
				{
					m_BuildingConstructWindowBuildTimeText.text = string.Format("{0}: {1}d {2}h", buildTimeTxt, days, hours);
				}
				else
				{
					m_BuildingConstructWindowBuildTimeText.text = string.Format("{0}: {1}d", buildTimeTxt, days, hours);
				}
			}
		}

		if (m_BuildingConstructWindowCapacityProgressBar != null)
		{
			// Multiplying by 1f forces float division, so a capacity of 50 against a maximum of
			// 200 for that production type fills the bar to 0.25 rather than truncating to 0.
			float capacityProgress = 1f * info.Capacity / GameConfiguration.Instance.GetBuildingsMaxCapacity(building.Production);
			m_BuildingConstructWindowCapacityProgressBar.fillAmount = capacityProgress;
		}
		if (m_BuildingConstructWindowProductionProgressBar != null)
		{
			float productionProgress = 1f * info.ProductionRate / GameConfiguration.Instance.GetBuildingsMaxProductionRate(building.Production);
			m_BuildingConstructWindowProductionProgressBar.fillAmount = productionProgress;
		}

		if (m_BuildingConstructWindowProductionIconCulture != null)
		{
			m_BuildingConstructWindowProductionIconCulture.SetActive(building.Production == Building.ProductionType.PT_CULTURE);
		}
		if (m_BuildingConstructWindowProductionIconScience != null)
		{
			m_BuildingConstructWindowProductionIconScience.SetActive(building.Production == Building.ProductionType.PT_SCIENCE);
		}
		if (m_BuildingConstructWindowProductionIconMoney != null)
		{
			m_BuildingConstructWindowProductionIconMoney.SetActive(building.Production == Building.ProductionType.PT_MONEY);
		}
		
		
		if (m_BuildingConstructWindowIcons != null)
		{
			SetupBuildingIcons(m_BuildingConstructWindowIcons, building);
		}

		if (m_BuildingConstructWindowTitle != null)
		{
			string txt = LanguageManager.Instance.GetTextValue(string.Format("BUILDING_TITLE_{0}", building.ID));
			m_BuildingConstructWindowTitle.text = txt;
		}
		if (m_BuildingConstructWindowDesc != null)
		{
			string txt = LanguageManager.Instance.GetTextValue(string.Format("BUILDING_DESC_{0}", building.ID));
			m_BuildingConstructWindowDesc.text = txt;
		}
		if (m_BuildingConstructWindowProduction != null)
		{
			m_BuildingConstructWindowProduction.text = GetProductionTypeLocalizedText(building.Production);
		}
	}

	public void HideBuildingConstructWindow()
	{
		HideModalWindow(m_BuildingConstructWindow);
	}

	public void ShowBuildingUpgradeWindow()
	{
		ShowModalWindow(m_BuildingUpgradeWindow);
		
		if (m_BuildingInfoWindow == null)
		{
			return;
		}
		
		Building building = MapStateController.Instance.GetCurrentBuilding();
		if (building == null)
		{
			return;
		}
		
		Building.BuildingLevelInfo currentInfo = building.GetCurrentLevelInfo();
		Building.BuildingLevelInfo nextInfo = building.GetNextLevelInfo();
		
		// The upgrade window needs children with exactly these names. Each value is found by name
		// on every open.
		GameObject capacityValue = m_BuildingUpgradeWindow.transform.FindChild("_CapacityValue").gameObject;
		GameObject productionRateValue = m_BuildingUpgradeWindow.transform.FindChild("_ProductionRateValue").gameObject;
		GameObject cultureValue = m_BuildingUpgradeWindow.transform.FindChild("_CultureValue").gameObject;
		GameObject scienceValue = m_BuildingUpgradeWindow.transform.FindChild("_ScienceValue").gameObject;
		GameObject moneyValue = m_BuildingUpgradeWindow.transform.FindChild("_MoneyValue").gameObject;
		GameObject upgradeTime = m_BuildingUpgradeWindow.transform.FindChild("_UpgradeTime").gameObject;
		
		if (capacityValue != null)
		{
			// Shown as the current value plus the gain at the next level. For example, a current
			// capacity of 100 and a next capacity of 150 display "100 + 50". The three prices
			// shown are those of the next level.
			int capacityUpgradeValue = nextInfo.Capacity - currentInfo.Capacity;
			capacityValue.GetComponent<Text>().text = string.Format("{0} + {1}", building.GetCurrentLevelInfo().Capacity, capacityUpgradeValue);
		}
		if (productionRateValue != null)
		{
			int productionUpgradeValue = nextInfo.ProductionRate - currentInfo.ProductionRate;
			productionRateValue.GetComponent<Text>().text = string.Format("{0} + {1} {2}", building.GetCurrentLevelInfo().ProductionRate, productionUpgradeValue, LanguageManager.Instance.GetTextValue("PER_HOUR"));
		}
		if (cultureValue != null)
		{
			cultureValue.GetComponent<Text>().text = string.Format("{0}", nextInfo.PriceCulture);
		}
		if (scienceValue != null)
		{
			scienceValue.GetComponent<Text>().text = string.Format("{0}", nextInfo.PriceScience);
		}
		if (moneyValue != null)
		{
			moneyValue.GetComponent<Text>().text = string.Format("{0}", nextInfo.PriceMoney);
		}
		if (upgradeTime != null)
		{
			upgradeTime.GetComponent<Text>().text = string.Format("Upgrade time: <ERROR>");
		}
	}
	
	public void HideBuildingUpgradeWindow()
	{
		HideModalWindow(m_BuildingUpgradeWindow);
	}

	public void ShowBuildingCompleteWindow()
	{
		ShowModalWindow(m_BuildingCompleteWindow);
		// The window is active by this point, so the price refresh writes its crystal count
		// immediately.
		UpdateUICrystalsPrices();

		if (m_BuildingCompleteWindowIcons != null)
		{
			Building building = MapStateController.Instance.GetCurrentBuilding();
			if (building != null)
			{
				SetupBuildingIcons(m_BuildingCompleteWindowIcons, building);
			}
		}
	}
	
	public void HideBuildingCompleteWindow()
	{
		HideModalWindow(m_BuildingCompleteWindow);
	}

	public void ShowBuildingConstructForCrystalsWindow()
	{
		ShowModalWindow(m_BuildingConstructForCrystalsWindow);

		if (m_BuildingConstructForCrystalsWindowIcons != null)
		{
			Building building = MapStateController.Instance.GetCurrentBuilding();
			if (building != null)
			{
				SetupBuildingIcons(m_BuildingConstructForCrystalsWindowIcons, building);

				// The crystal count is set only when the icon container is assigned and a building
				// is selected; otherwise the label keeps its previous text.
				int constructPrice = building.GetConstructionCrystalsPrice();
				m_BuildingConstructForCrystalsWindowCrystalsCount.text = string.Format("{0}", constructPrice);
			}
		}
	}
	
	public void HideBuildingConstructForCrystalsWindow()
	{
		HideModalWindow(m_BuildingConstructForCrystalsWindow);
	}

	public void ShowBuildingBoostWindow()
	{
		ShowModalWindow(m_BuildingBoostWindow);
		UpdateUICrystalsPrices();

		if (m_BuildingBoostWindowIcons != null)
		{
			Building building = MapStateController.Instance.GetCurrentBuilding();
			if (building != null)
			{
				SetupBuildingIcons(m_BuildingBoostWindowIcons, building);
			}
		}
	}
	
	public void HideBuildingBoostWindow()
	{
		HideModalWindow(m_BuildingBoostWindow);
	}

	public void ConfirmConstruct()
	{
		Debug.Log("ConfirmConstruct");
		// Tutorial 6 is finished and the window is hidden before construction is attempted, so
		// both happen even when no building is selected.
		TutorialSystem.Instance.FinishTutorial(6);

		HideBuildingConstructWindow();
		
		// Starting tutorial 8 grants one crystal, and this happens before Construct is called.
		if (TutorialSystem.Instance.StartTutorial(8))
		{
			PlayerStats.Instance.Crystals += 1;
		}

		Building building = MapStateController.Instance.GetCurrentBuilding();
		int ret = -1;
		if (building != null)
		{
			ret = building.Construct();
		}
		// A return of 1 from Construct opens the construct-for-crystals window. Any other value
		// does nothing more, including the -1 used when nothing is selected.
		if (ret == 1)
		{
			ShowBuildingConstructForCrystalsWindow();
		}
	}
	
	public void ConfirmUpgrade()
	{
		Debug.Log("ConfirmUpgrade");
		
		Building building = MapStateController.Instance.GetCurrentBuilding();
		if (building != null)
		{
			building.Upgrade();
		}
		
		HideBuildingUpgradeWindow();
	}
	
	public void ConfirmCompleteCurrentOperation()
	{
		Debug.Log("ConfirmCompleteCurrentOperation");
		
		Building building = MapStateController.Instance.GetCurrentBuilding();
		if (building != null)
		{
			building.CompleteCurrentOperation();
			// Analytics record the building ID only after the operation has been completed.
			AnalyticsHelper.Instance.BuildingConstructedForCrystals(building.ID);
		}
		
		HideBuildingCompleteWindow();
	}

	public void ConfirmConstructForCrystals()
	{
		Debug.Log("ConfirmConstructForCrystals");
		HideBuildingConstructForCrystalsWindow();

		Building building = MapStateController.Instance.GetCurrentBuilding();
		int ret = -1;
		if (building != null)
		{
			ret = building.ConstructForCrystals();
		}

		// A return of 1 from ConstructForCrystals opens the shortage window. The confirmation
		// window was already hidden before the attempt.
		if (ret == 1)
		{
			CommonUIController.Instance.ShowNotEnoughCrystalsWindow();
		}
	}

	public void ConfirmBoostProduction()
	{
		Debug.Log("ConfirmBoostProduction");

		Building building = MapStateController.Instance.GetCurrentBuilding();
		if (building != null)
		{
			building.BoostProductionRate();
			AnalyticsHelper.Instance.BuildingProductionBoostedForCrystals(building.ID);
		}

		HideBuildingBoostWindow();
	}
	
	public void ConfirmQuitGame()
	{
		Application.Quit();	
	}
	
	public void HideQuitGameWindow()
	{
		HideModalWindow(m_QuitWindow);
	}

	public void ShowMediationTestSuite()
	{
		AdManager.Instance.ShowMediationTestSuite();
	}

	private void UpdateUIResourceValues()
	{
		// Counters read the PlayerStats held by Match3.Instance, not PlayerStats.Instance used
		// elsewhere in this class. These labels, bars and texts are used without null checks, so
		// all of them must be assigned.
		PlayerStats playerStats = Match3.Instance.PlayerStats;

		string maxTxt = LanguageManager.Instance.GetTextValue("MAX");
		
		m_MoneyValue.TargetValue = (int)playerStats.Money;
		m_MoneyMaxValue.text = string.Format("{0}: {1}", maxTxt, playerStats.MoneyGlobalLimit);
		// The fill is the amount over the limit, or 0 when the limit is 0, which avoids dividing
		// by zero. For example, 30 money with a limit of 120 targets 0.25.
		m_MoneyProgressBar.TargetValue = playerStats.MoneyGlobalLimit != 0 ? (1f * (int)playerStats.Money / (int)playerStats.MoneyGlobalLimit) : 0f;
		
		m_ScienceValue.TargetValue = (int)playerStats.Science;
		m_ScienceMaxValue.text = string.Format("{0}: {1}", maxTxt, playerStats.ScienceGlobalLimit);
		m_ScienceProgressBar.TargetValue = playerStats.ScienceGlobalLimit != 0 ? (1f * (int)playerStats.Science / (int)playerStats.ScienceGlobalLimit) : 0f;
		
		m_CultureValue.TargetValue = (int)playerStats.Culture;
		m_CultureMaxValue.text = string.Format("{0}: {1}", maxTxt, playerStats.CultureGlobalLimit);
		m_CultureProgressBar.TargetValue = playerStats.CultureGlobalLimit != 0 ? (1f * (int)playerStats.Culture / (int)playerStats.CultureGlobalLimit) : 0f;
		
		// Crystals only get a counter; there is no limit or progress bar for them.
		m_CrystalsValue.TargetValue = (int)playerStats.Crystals;
	}

	private void UpdateUICrystalsPrices()
	{
		Building building = MapStateController.Instance.GetCurrentBuilding();
		// Each price label is rewritten only while its own window or menu is active and a building
		// is selected, so a hidden window keeps its last text.
		if (m_BuildingCompleteWindow != null)
		{
			if (m_BuildingCompleteWindowCrystalsCount != null)
			{
				if (building != null)
				{
					if (m_BuildingCompleteWindow.activeInHierarchy)
					{
						m_BuildingCompleteWindowCrystalsCount.text = string.Format("{0}", building.GetCurrentOperationCrystalsPrice());
					}
				}
			}
		}

		if (m_BuildingMenuTypeD != null)
		{
			if (m_BuildingMenuTypeDCrystalsCountText != null)
			{
				if (building != null)
				{
					if (m_BuildingMenuTypeD.activeInHierarchy)
					{
						m_BuildingMenuTypeDCrystalsCountText.text = string.Format("{0}", building.GetCurrentOperationCrystalsPrice());
					}
				}
			}
		}

		if (m_BuildingBoostWindow != null)
		{
			if (m_BuildingBoostWindowCrystalsCount != null)
			{
				if (building != null)
				{
					if (m_BuildingBoostWindow.activeInHierarchy)
					{
						m_BuildingBoostWindowCrystalsCount.text = string.Format("{0}", building.GetBoostCrystalsPrice());
					}
				}
			}
		}

		if (m_BuildingMenuTypeB != null)
		{
			if (m_BuildingMenuTypeB.activeInHierarchy)
			{
				if (building != null)
				{
					// In menu B, the boost button's interactability and the visibility of the
					// crystal icon, panel and count all follow IsBoostPossible, so the price is
					// shown only when a boost can be bought.
					bool isBoostPossible = building.IsBoostPossible();
					if (m_BuildingMenuTypeBBoostButton != null)
					{
						m_BuildingMenuTypeBBoostButton.interactable = isBoostPossible;
					}
					if (m_BuildingMenuTypeBCrystalsIcon != null)
					{
						m_BuildingMenuTypeBCrystalsIcon.SetActive(isBoostPossible);
					}
					if (m_BuildingMenuTypeBCrystalsPanel != null)
					{
						m_BuildingMenuTypeBCrystalsPanel.SetActive(isBoostPossible);
					}
					if (m_BuildingMenuTypeBCrystalsCountText != null)
					{
						m_BuildingMenuTypeBCrystalsCountText.gameObject.SetActive(isBoostPossible);
					}
					if (m_BuildingMenuTypeBCrystalsCountText != null)
					{
						m_BuildingMenuTypeBCrystalsCountText.text = string.Format("{0}", building.GetBoostCrystalsPrice());
					}
				}
			}
		}
	}

	private void BuildingSelected(int id)
	{
		// An id of -1 means the selection was cleared, so the menu is hidden. Any other id
		// rebuilds the menu for the current building.
		if (id != -1)
		{
			ShowBuildingMenu();
		}
		else
		{
			HideBuildingMenu();
		}
	}

	private void BuildingStateChanged(int id)
	{
		// Only a change to the selected building redraws the menu. Changes to other buildings are
		// ignored.
		if (id == MapStateController.Instance.GetCurrentBuildingId())
		{
			ShowBuildingMenu();
		}
	}
	
	private void BuildingConstructed(int id)
	{
		// Reacts only when tutorial 8 is active and building 1 finished. The selection is cleared
		// only if FinishTutorial reports true, but tutorial 9 starts in either case.
		if (TutorialSystem.Instance.GetActiveTutorialIdx() == 8 && id == 1)
		{
			if (TutorialSystem.Instance.FinishTutorial(8))
			{
				MapStateController.Instance.DeselectCurrentBuilding();
			}
			TutorialSystem.Instance.StartTutorial(9);
		}
	}

	private void BuildingResourceGlobalLimitReached(int id)
	{
		Building building = MapStateController.Instance.GetBuildingByIdx(id);
		if (building == null)
		{
			return;
		}

		// All three popups are hidden first, so only the popup for this building's production type
		// stays visible.
		m_CultureLimitReachedPopup.SetActive(false);
		m_MoneyLimitReachedPopup.SetActive(false);
		m_ScienceLimitReachedPopup.SetActive(false);

		if (building.Production == Building.ProductionType.PT_CULTURE)
		{
			m_CultureLimitReachedPopup.SetActive(true);
			m_CulturePulseAnimator.Play();
		}
		if (building.Production == Building.ProductionType.PT_MONEY)
		{
			m_MoneyLimitReachedPopup.SetActive(true);
			m_MoneyPulseAnimator.Play();
		}
		if (building.Production == Building.ProductionType.PT_SCIENCE)
		{
			m_ScienceLimitReachedPopup.SetActive(true);
			m_SciencePulseAnimator.Play();
		}
	}

	private void ShowModalWindow(GameObject go)
	{
		// A null window is ignored. Otherwise the window is activated and then registered with
		// WindowManager, which UpdateControls later asks for the active modal window.
		if (go != null)
		{
			go.SetActive(true);

			WindowManager.Instance.OnModalWindowShow(go, true);
		}
	}
	
	private void HideModalWindow(GameObject go)
	{
		if (go != null)
		{
			go.SetActive(false);

			WindowManager.Instance.OnModalWindowHide(go);
		}
	}

	private void UpdateBuildingMenuState()
	{
		Building building = MapStateController.Instance.GetCurrentBuilding();
		if (building == null)
		{
			return;
		}

		// Uses the same condition under which ShowBuildingMenu picks menu B. All three collect
		// buttons are enabled only when the building holds at least one unit.
		if (building.CurrentState == Building.State.ST_PRODUCTION && !building.IsUpgradingPossible())
		{
			bool isEnabled = building.ResourceQuantity > 0;
			SetButtonInteractableSafe(m_BuildingMenuTypeBCollectButtonMoney, isEnabled);
			SetButtonInteractableSafe(m_BuildingMenuTypeBCollectButtonCulture, isEnabled);
			SetButtonInteractableSafe(m_BuildingMenuTypeBCollectButtonScience, isEnabled);
		}
	}

	private void UpdateBuildingInfoWindowValues()
	{
		Building building = MapStateController.Instance.GetCurrentBuilding();
		// Runs every frame while the window is visible, so the stored quantity and boost timer
		// stay live.
		if (m_BuildingInfoWindow != null && m_BuildingInfoWindow.activeInHierarchy)
		{
			if (m_BuildingInfoWindowCapacityText != null)
			{
				// Shown as stored quantity over capacity, for example "40/100". The bar below uses
				// the same ratio, 0.4.
				m_BuildingInfoWindowCapacityText.text = string.Format("{0}/{1}", building.ResourceQuantity, building.GetCurrentLevelInfo().Capacity);
			}
			if (m_BuildingInfoWindowCapacityProgressBar != null)
			{
				m_BuildingInfoWindowCapacityProgressBar.fillAmount = 1f * building.ResourceQuantity / building.GetCurrentLevelInfo().Capacity;
			}
			
			if (m_BuildingInfoWindowProductionRateProgressBar != null)
			{
				m_BuildingInfoWindowProductionRateProgressBar.fillAmount = 1f * building.GetCurrentLevelInfo().ProductionRate / GameConfiguration.Instance.GetBuildingsMaxProductionRate(building.Production);
			}

			if (m_BuildingInfoWindowProductionRateBoostGroup != null)
			{
				m_BuildingInfoWindowProductionRateBoostGroup.SetActive(building.ProductionBoostActive);
			}
			// The remaining time and multiplier texts update only during an active boost, and the
			// group holding them is hidden otherwise.
			if (building.ProductionBoostActive)
			{
				m_BuildingInfoWindowProductionRateBoostElapsedTime.text = CommonUtils.formatTime(building.GetBoostTimerRemainingTime());
				m_BuildingInfoWindowProductionRateBoost.text = string.Format("x{0}", building.GetBoostRate());
			}
		}
	}

	private void SetupBuildingIcons(GameObject icons, Building building)
	{
		if (icons == null || building == null)
		{
			return;
		}
		
		// Icon children are matched by name against the building ID. For ID 3, only the child
		// named "3" stays active, and if no child matches, every icon is hidden.
		string targetName = building.ID.ToString();
		
		
		int childCount = icons.transform.childCount;
		
		for (int i = 0, l = childCount; i < l; ++i)
		{
			GameObject child = icons.transform.GetChild(i).gameObject;
			child.SetActive(child.name.Equals(targetName));
		}
	}

	private string GetProductionTypeLocalizedText(Building.ProductionType type)
	{
		if (type == Building.ProductionType.PT_CULTURE)
		{
			return LanguageManager.Instance.GetTextValue("RESOURCE_CULTURE");
		}
		if (type == Building.ProductionType.PT_MONEY)
		{
			return LanguageManager.Instance.GetTextValue("RESOURCE_COINS");
		}
		if (type == Building.ProductionType.PT_SCIENCE)
		{
			return LanguageManager.Instance.GetTextValue("RESOURCE_SCIENCE");
		}

		// A production type other than the three handled ones gets an empty label.
		return string.Empty;
	}

	private void UpdateControls()
	{
		if (Input.GetKeyUp(KeyCode.Escape))
		{
			// Escape opens the quit window only when no modal window is open, so it never stacks
			// on top of another window.
			if (WindowManager.Instance.GetActiveModalWindow() == null)
			{
				ShowQuitWindow();
			}
		}
	}

	private void UpdatePlayButtonEffect()
	{
		// The effect shows only when no construction is possible, energy exceeds 1 (at least 2 for
		// whole numbers), and no tutorial is active, which GetActiveTutorialIdx reports as -1.
		m_PlayButtonEffect.SetActive(!MapStateController.Instance.IsConstructingPossibly() && PlayerStats.Instance.Energy > 1 && TutorialSystem.Instance.GetActiveTutorialIdx() == -1);
	}

	private void UpdateBuildingMenuTypeBCollectButton()
	{
		Building building = MapStateController.Instance.GetCurrentBuilding();
		if (building == null)
		{
			return;
		}

		GameObject culture = m_BuildingMenuTypeBCollectButtonCulture;
		GameObject money = m_BuildingMenuTypeBCollectButtonMoney;
		GameObject science = m_BuildingMenuTypeBCollectButtonScience;

		// Exactly one collect button matching the production type is shown. Any other type leaves
		// all three buttons as they were.
		if (building.Production == Building.ProductionType.PT_CULTURE)
		{
			SetGameObjectActiveSafe(culture, true);
			SetGameObjectActiveSafe(money, false);
			SetGameObjectActiveSafe(science, false);
		}
		else if (building.Production == Building.ProductionType.PT_MONEY)
		{
			SetGameObjectActiveSafe(culture, false);
			SetGameObjectActiveSafe(money, true);
			SetGameObjectActiveSafe(science, false);
		}
		else if (building.Production == Building.ProductionType.PT_SCIENCE)
		{
			SetGameObjectActiveSafe(culture, false);
			SetGameObjectActiveSafe(money, false);
			SetGameObjectActiveSafe(science, true);
		}
	}

	private void SetGameObjectActiveSafe(GameObject gameObject, bool active)
	{
		if (gameObject != null)
		{
			gameObject.SetActive(active);
		}
	}

	private void SetButtonInteractableSafe(GameObject gameObject, bool interactable)
	{
		if (gameObject != null)
		{
			// Does nothing if the object is missing or has no Button component.
			Button button = gameObject.GetComponent<Button>();
			if (button != null)
			{
				button.interactable = interactable;
			}
		}
	}

	/// <summary>
	/// Inspector references. Most uses check them for null first, but the resource counters, limit
	/// popups and pulse animators are used directly, so those must be assigned.
	/// </summary>
	[Header("Common windows")]
	public GameObject m_OptionsWindow = null;
	public GameObject m_OptionsWindowSoundButton = null;
	public GameObject m_OptionsWindowMusicButton = null;
	public GameObject m_QuitWindow = null;
	public GameObject m_HowToPlayWindow = null;


	[Header("Menu buttons")]
	public GameObject m_PlayButton = null;
	public GameObject m_PlayButtonEffect = null;

	[Header("Resources")]
	public InertIntLabel m_MoneyValue = null;
	public Text m_MoneyMaxValue = null;
	public InertProgressBar m_MoneyProgressBar = null;
	public PulseAnimator m_MoneyPulseAnimator = null;

	public InertIntLabel m_ScienceValue = null;
	public Text m_ScienceMaxValue = null;
	public InertProgressBar m_ScienceProgressBar = null;
	public PulseAnimator m_SciencePulseAnimator = null;

	public InertIntLabel m_CultureValue = null;
	public Text m_CultureMaxValue = null;
	public InertProgressBar m_CultureProgressBar = null;
	public PulseAnimator m_CulturePulseAnimator = null;

	public InertIntLabel m_CrystalsValue = null;

	[Header("Building menu")]
	public GameObject m_BuildingMenuTypeA = null;
	public GameObject m_BuildingMenuTypeB = null;
	public GameObject m_BuildingMenuTypeC = null;
	public GameObject m_BuildingMenuTypeD = null;

	public Text m_BuildingMenuTypeATitle = null;
	public Text m_BuildingMenuTypeBTitle = null;
	public Text m_BuildingMenuTypeCTitle = null;
	public Text m_BuildingMenuTypeDTitle = null;
	public Text m_BuildingMenuTypeDCrystalsCountText = null;

	public GameObject m_BuildingMenuTypeBCollectButtonMoney = null;
	public GameObject m_BuildingMenuTypeBCollectButtonCulture = null;
	public GameObject m_BuildingMenuTypeBCollectButtonScience = null;
	public Text m_BuildingMenuTypeBCrystalsCountText = null;
	public Button m_BuildingMenuTypeBBoostButton = null;
	public GameObject m_BuildingMenuTypeBCrystalsIcon = null;
	public GameObject m_BuildingMenuTypeBCrystalsPanel = null;

	[Header("Building Info Window")]
	public GameObject m_BuildingInfoWindow = null;
	public Text m_BuildingInfoWindowCapacityText = null;
	public Text m_BuildingInfoWindowProductionRateText = null;
	public Image m_BuildingInfoWindowCapacityProgressBar = null;
	public Image m_BuildingInfoWindowProductionRateProgressBar = null;
	public GameObject m_BuildingInfoWindowProductionIconCulture = null;
	public GameObject m_BuildingInfoWindowProductionIconMoney = null;
	public GameObject m_BuildingInfoWindowProductionIconScience = null;
	public GameObject m_BuildingInfoWindowIcons = null;
	public Text m_BuildingInfoWindowTitle = null;
	public Text m_BuildingInfoWindowDesc = null;
	public Text m_BuildingInfoWindowProduction = null;
	public GameObject m_BuildingInfoWindowProductionRateBoostGroup = null;
	public Text m_BuildingInfoWindowProductionRateBoost = null;
	public Text m_BuildingInfoWindowProductionRateBoostElapsedTime = null;

	[Header("Building Construct Window")]
	public GameObject m_BuildingConstructWindow = null;
	public Text m_BuildingConstructWindowCapacityText = null;
	public Image m_BuildingConstructWindowCapacityProgressBar = null;
	public Text m_BuildingConstructWindowProductionRateText = null;
	public Image m_BuildingConstructWindowProductionProgressBar = null;
	public Text m_BuildingConstructWindowCultureText = null;
	public Text m_BuildingConstructWindowScienceText = null;
	public Text m_BuildingConstructWindowMoneyText = null;
	public Text m_BuildingConstructWindowBuildTimeText = null;
	public Button m_BuildingConstructWindowConfirmButton = null;
	public GameObject m_BuildingConstructWindowProductionIconCulture = null;
	public GameObject m_BuildingConstructWindowProductionIconMoney = null;
	public GameObject m_BuildingConstructWindowProductionIconScience = null;
	public GameObject m_BuildingConstructWindowIcons = null;
	public Text m_BuildingConstructWindowTitle = null;
	public Text m_BuildingConstructWindowDesc = null;
	public Text m_BuildingConstructWindowProduction = null;

	[Header("Building Construct For Crystals Window")]
	public GameObject m_BuildingConstructForCrystalsWindow = null;
	public Text m_BuildingConstructForCrystalsWindowCrystalsCount = null;
	public GameObject m_BuildingConstructForCrystalsWindowIcons = null;

	[Header("Building Complete Window")]
	public GameObject m_BuildingCompleteWindow = null;
	public Text m_BuildingCompleteWindowCrystalsCount = null;
	public GameObject m_BuildingCompleteWindowIcons = null;

	[Header("Building Boost Window")]
	public GameObject m_BuildingBoostWindow = null;
	public Text m_BuildingBoostWindowCrystalsCount = null;
	public GameObject m_BuildingBoostWindowIcons = null;

	[Header("Other Building windows")]
	public GameObject m_BuildingUpgradeWindow = null;

	[Header("Stuff")]
	public GameObject m_MoneyLimitReachedPopup = null;
	public GameObject m_CultureLimitReachedPopup = null;
	public GameObject m_ScienceLimitReachedPopup = null;
	public GameObject m_HZShowMediationTestSuite = null;
	public Text m_SupportID = null;

	private bool m_StartGameAfterReadingHowToPlayManual = false;

	private int m_CurrentMoneyValue = 0;
	private int m_CurrentEnergyValue = 0;
	private int m_CurrentScienceValue = 0;
	private int m_CurrentCultureValue = 0;
	
	/// <summary>
	/// Held so that OnDestroy can detach the same instance the constructor attached.
	/// </summary>
	private Listener m_Listener;
}
