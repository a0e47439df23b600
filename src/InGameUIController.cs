/*
 * Drives the match-3 screen's HUD and its modal windows: the shop, results, new age, out of
 * energy, restart confirmation, rate game and the combo popup. A nested listener is registered
 * with GameEventDispatcher when the controller is constructed, and it turns game events into calls
 * to the Show methods here. Update copies PlayerStats values into animated labels and progress
 * bars every frame and polls the Escape key. Each window opens with SetActive(true) plus
 * WindowManager.OnModalWindowShow and closes with the matching SetActive(false) and
 * OnModalWindowHide pair. Shop purchases either spend a resource or run an incentivized ad whose
 * result reaches one of two ad listener callbacks, and m_GiveNextUfoForFree links the shop
 * opening, its refresh and the purchase.
 */
using UnityEngine;
using SmartLocalization;

using UnityEngine.UI;

public class InGameUIController : MonoBehaviour 
{
	/// <summary>
	/// Forwards dispatcher events to the owning controller; only NewAgeAchieved checks the parent
	/// for null before using it.
	/// </summary>
	class Listener : IGameEventListener
	{
		private InGameUIController m_Parent;
		
		public Listener(InGameUIController parent)
		{
			m_Parent = parent;
		}

		public override void GameOver()
		{
			m_Parent.ShowResultsWindow();
		}

		public override void NewAgeAchieved()
		{
			if (m_Parent !=  null)
			{
				m_Parent.ShowNewAgeAchievedWindow();
			}
		}

		public override void OutOfEnergy()
		{
			m_Parent.ShowOutOfEnergyWindow();
		}

		public override void ComboHappened(int count)
		{
			m_Parent.ShowComboPopup(count);
		}

		public override void NewGameStarted()
		{
			// The rate prompt fires only when the game counter is exactly 4, so no other game
			// number shows it from here.
			if (PlayerStats.Instance.GameNum == 4)
			{
				m_Parent.ShowRateGameWindow();
			}
		}
    }
	
	private static InGameUIController m_Instance;
	
	/// <summary>
	/// Lazily finds the scene's controller and caches it. Unity's overloaded null check makes a
	/// destroyed cached instance compare as null, so the next access searches again; the result
	/// stays null if no controller exists in the scene.
	/// </summary>
	public static InGameUIController Instance
	{
		get
		{
			if (m_Instance == null)
			{
				m_Instance = FindObjectOfType<InGameUIController>();
			}

			return m_Instance;
		}
	}
	
	/// <summary>
	/// Kept so OnDestroy detaches exactly the instance attached in the constructor, which stops the
	/// dispatcher calling into a destroyed controller.
	/// </summary>
	private Listener m_Listener;
	
	/// <summary>
	/// Subscribes at construction, before Start runs, and unsubscribes at destroy; the listener keeps
	/// a reference to this instance.
	/// </summary>
	private InGameUIController()
	{
		m_Listener = new Listener(this);
		GameEventDispatcher.Instance.AttachListener(m_Listener);
	}

	void OnDestroy()
	{
		GameEventDispatcher.Instance.DetachListener(m_Listener);
	}
	
	public GameObject m_HUD;
	
	public GameObject m_ShopWindow;
    public ScrollRect m_ShopWindowScrollRect;
    public GameObject m_ShopButton;
	
	public GameObject m_ResultsWindow;
	public GameObject m_ResultsWindowBestScoresValue;
	public GameObject m_ResultsWindowScoresValue;
	public GameObject m_ResultsWindowIcon;
	
	public GameObject m_WIPWindow;
	
	public GameObject m_ConfirmRestartWindow;
	public GameObject m_RadialMenu;
	
	public GameObject m_RateGameWindow;
	
	[Header("New Age Achieved Window")]
	public GameObject m_NewAgeAchievedWindow;
	public GameObject m_NewAgeAchievedWindowIcon;
	public Text m_NewAgeAchievedWindowCharacterTitle;
	public Text m_NewAgeAchievedWindowCharacterDesc;
	public Text m_NewAgeAchievedWindowCrystalsReward;
	
	[Header("Out of Energy Window")]
	public GameObject m_OutOfEnergyWindow;
	public Text m_OutOfEnergyWindowCrystalsAmount0;
	public Text m_OutOfEnergyWindowCrystalsAmount1;
	public Text m_OutOfEnergyWindowRefillPrice;
	public Color m_OutOfEnergyWindowNotEnoughCrystalsColor;
	/// <summary>
	/// Captured in Start from the price label so ShowOutOfEnergyWindow can restore it after
	/// painting the price in the not-enough color.
	/// </summary>
	private Color m_OutOfEnergyWindowRefillPriceTextInitialColor;
	public Button m_OutOfEnergyWindowRefillByAdButton;
	public Image m_OutOfEnergyWindowRefillByAdButtonIcon;
	
	[Header("Resource Panel A")]
	public Animator m_ResourcePanelAAnim;
    public GameObject m_BestScoresObject;
    public InertIntLabel m_ScoresObject;
    public InertIntLabel m_MoneyObject;
    public InertProgressBar m_MoneyProgressBarObject;
    public Text m_MoneyGlobalLimitText;
    public InertIntLabel m_EnergyObject;
    public Text m_EnergyAltText;
    public InertProgressBar m_EnergyProgressBarObject;
    public Text m_EnergyGlobalLimitText;
    public InertIntLabel m_CrystalsObject;
	public InertIntLabel m_CultureObject;
	public InertProgressBar m_CultureProgressBarObject;
	public Text m_CultureGlobalLimitText;
	public InertIntLabel m_ScienceObject;
	public InertProgressBar m_ScienceProgressBarObject;
	public Text m_ScienceGlobalLimitText;

	[Header("Resource Panel B")]
	public Animator m_ResourcePanelBAnim;

	public InertIntLabel m_CultureValue;
    public InertProgressBar m_CultureProgressBar;
    public Text m_CultureGlobalLimit;
    public InertIntLabel m_ScienceValue;
    public InertProgressBar m_ScienceProgressBar;
    public Text m_ScienceGlobalLimit;
    public InertIntLabel m_MoneyValue;
    public InertProgressBar m_MoneyProgressBar;
    public Text m_MoneyGlobalLimit;
	
	[Header("Combo Popup")]
	public GameObject m_ComboPopup;
	public GameObject m_ComboPopupCaptionGood;
	public GameObject m_ComboPopupCaptionExcellent;
	public GameObject m_ComboPopupCaptionSuper;
	public GameObject m_ComboEnergyReward;
	public Text m_ComboEnergyRewardText;
	
	void Start()
	{
		// Start runs once per component, so click handlers are added a single time; OnEnable
		// repeats only the radial menu setup, which avoids duplicate handlers on re-enable.
		SetupShopActions();
		SetupRadialMenu();
		
		if (m_OutOfEnergyWindowRefillPrice != null)
		{
			m_OutOfEnergyWindowRefillPriceTextInitialColor = m_OutOfEnergyWindowRefillPrice.color;
		}
		
		// Ad results default to the out-of-energy handler; buying a Ufo swaps the listener, and
		// the Watch Ad button sets it back.
		AdManager.Instance.SetAdListener(OutOfEnergyAdListener);
	}

	void OnEnable()
	{
		// Radial menu visibility follows GamePlayTutorialFinished and is re-read each time the
		// controller is enabled.
		SetupRadialMenu();
		
		if (m_HUD != null)
		{
			m_HUD.SetActive(true);
		}
    }

	void Update() {

        PlayerStats playerStats = Match3.Instance.PlayerStats;
		string max = LanguageManager.Instance.GetTextValue("MAX");
		string best = LanguageManager.Instance.GetTextValue("BEST");

        // first resources panel
        m_ScoresObject.TargetValue = (int)playerStats.Scores;
        m_BestScoresObject.GetComponent<Text>().text = string.Format("{0}: {1}", best, playerStats.BestScores);

	    m_MoneyObject.TargetValue = (int)playerStats.Money;
		// Values are cast to float before dividing so the bar gets a fraction, e.g. Money 50 with
		// a limit of 200 gives 0.25 instead of integer 0.
		m_MoneyProgressBarObject.TargetValue = ((float)(int)playerStats.Money) / (int)playerStats.MoneyGlobalLimit;
		m_MoneyGlobalLimitText.text = string.Format("{0}: {1}", max, playerStats.MoneyGlobalLimit);
        
        // While UnlimitedEnergy is above zero the numeric energy label is hidden and the infinity
        // sign shows instead; the bar and limit text keep updating either way.
        m_EnergyAltText.gameObject.SetActive(PlayerStats.Instance.UnlimitedEnergy > 0);
        m_EnergyObject.gameObject.SetActive(PlayerStats.Instance.UnlimitedEnergy == 0);
		m_EnergyAltText.text = "\u221E";
        m_EnergyObject.TargetValue = (int)playerStats.Energy;
		m_EnergyProgressBarObject.TargetValue = ((float)(int)playerStats.Energy) / (int)playerStats.EnergyGlobalLimit;
		m_EnergyGlobalLimitText.text = string.Format("{0}: {1}", max, playerStats.EnergyGlobalLimit);

        m_CrystalsObject.TargetValue = (int)playerStats.Crystals;
        
        m_CultureObject.TargetValue = (int)playerStats.Culture;
        m_CultureProgressBarObject.TargetValue = ((float)(int)playerStats.Culture) / (int)playerStats.CultureGlobalLimit;
        m_CultureGlobalLimitText.GetComponent<Text>().text = string.Format("{0}: {1}", max, playerStats.CultureGlobalLimit);

        m_ScienceObject.TargetValue = (int)playerStats.Science;
        m_ScienceProgressBarObject.TargetValue = ((float)(int)playerStats.Science) / (int)playerStats.ScienceGlobalLimit;
        m_ScienceGlobalLimitText.GetComponent<Text>().text = string.Format("{0}: {1}", max, playerStats.ScienceGlobalLimit);

		// The shop button appears once tutorial 3 is active and stays visible after it finishes.
		m_ShopButton.SetActive (TutorialSystem.Instance.IsTutorialActive (3) || TutorialSystem.Instance.IsTutorialFinished (3));

        // controls
        UpdateControls();
	}
	
	public void OpenMap()
	{	
		// Leaving for the map is allowed only while the field waits for player input, and stats
		// are serialized before the state switch.
		if (Match3.Instance.GameFieldLogic.CurrentState == GameFieldLogic.LogicState.ST_WAIT_PLAYER_ACTION)
		{
			PlayerStats.Instance.SerializeData();
			AppStateController.Instance.ActivateMapState();
		}
	}
	
	public void OpenCharactersShop()
	{
		// Opening the shop completes tutorial 3; if that call and starting tutorial 13 both report
		// true, the next Ufo in the shop is flagged free.
		if (TutorialSystem.Instance.FinishTutorial(3))
		{
			if (TutorialSystem.Instance.StartTutorial(13))
			{
				m_GiveNextUfoForFree = true;
			}
		}
		
		// The shop opens only when the field is idle and the warehouse is empty, since a bought
		// object is stored in the warehouse.
		if (Match3.Instance.GameFieldLogic.CurrentState == GameFieldLogic.LogicState.ST_WAIT_PLAYER_ACTION && Match3.Instance.GameFieldWarehouse.IsWarehouseEmpty())
		{
            m_ShopWindow.SetActive(true);

            // Scrolling is locked while any tutorial is active, i.e. the active index is anything
            // other than -1.
            m_ShopWindowScrollRect.enabled = (TutorialSystem.Instance.GetActiveTutorialIdx() == -1);

            WindowManager.Instance.OnModalWindowShow(m_ShopWindow, true);
			
			UpdateShopData();
			
			AnalyticsHelper.Instance.CharactersShopOpened();
		}
	}
	
	void SetupShopActions()
	{
		// Wires one click handler per shop slot. Slot i maps to child "Item i", except slot 0,
		// which maps to "Item 1000"; ShopBuyObjectButtonPressed later reads that number back from
		// the name.
		GameObject shopItems = m_ShopWindow.transform.FindChild("ObjectsPanel/ScrollView/Items").gameObject;
		var lastItemIdx = PlayerStats.m_MaxAgesCount;

		// Inclusive bound: m_MaxAgesCount + 1 slots, slot 0 for the Ufo plus one per character.
		for (int i = 0; i <= lastItemIdx; i++)
		{
			var j = getRealItemIdx(i);

			string itemName = string.Format("Item {0}", j);
			
			GameObject item = shopItems.transform.FindChild(itemName).gameObject;
			GameObject buyButtonObject = item.transform.FindChild("BuyButton").gameObject;
			
			Button buyButton = buyButtonObject.GetComponent<Button>();
			
			// item is declared inside the loop body, so each lambda captures its own slot's object
			// rather than the last one.
			buyButton.onClick.AddListener(()=>
			                              {	
				ShopBuyObjectButtonPressed(item);
			});
		}
	}
	
	void UpdateShopData()
	{
		Debug.Log("UpdateShopData");
		
		GameConfiguration config = GameConfiguration.Instance;
		GameObject shopScrollbar = m_ShopWindow.transform.FindChild("ObjectsPanel/Scrollbar").gameObject;
		// Resets the scrollbar to value 1 on every refresh.
		shopScrollbar.GetComponent<Scrollbar>().value = 1;

		GameObject shopItems = m_ShopWindow.transform.FindChild("ObjectsPanel/ScrollView/Items").gameObject;
		var lastItemIdx = PlayerStats.m_MaxAgesCount;
		
		bool isWarehouseEmpty = Match3.Instance.GameFieldWarehouse.IsWarehouseEmpty();
		
		Image scienceIcon = m_ShopWindow.transform.FindChild("_ScienceIcon").GetComponent<Image>();
		Image cultureIcon = m_ShopWindow.transform.FindChild("_CultureIcon").GetComponent<Image>();
		Image moneyIcon = m_ShopWindow.transform.FindChild("_MoneyIcon").GetComponent<Image>();
		Image ufoIcon = m_ShopWindow.transform.FindChild("_VideoIcon").GetComponent<Image>();

		for (int i = 0; i <= lastItemIdx; i++)
		{
			var j = getRealItemIdx(i);

			// Price tables are indexed by i - 1, so slot 3 reads price entry 2; slot 0 asks for
			// entry -1, and its price text is only overwritten when that lookup returns non-zero.
			int characterPrice = config.GetCharacterPrice(i - 1);
			PlayerStats.ResourceType priceResource = config.GetCharacterPriceResourceType(i - 1);
			
			string itemName = string.Format("Item {0}", j);
			
			GameObject item = shopItems.transform.FindChild(itemName).gameObject;
			GameObject priceText = item.transform.FindChild("BuyButton/Text").gameObject;
			Button buyButton = item.transform.FindChild("BuyButton").gameObject.GetComponent<Button>();
			GameObject buyButtonIcon = item.transform.FindChild("Icon").gameObject;
			GameObject buyButtonPriceIcon = item.transform.FindChild("BuyButton/MoneyIcon").gameObject;
			GameObject buyButtonSurpriseIcon = item.transform.FindChild("SurpriseIcon").gameObject;
			
			bool shouldActivateButton;
			bool shouldShowIcon;
			bool shouldShowCharacter;
			bool shouldShowButton;
			
			Image priceIcon = null;
			
			if (i != 0)
			{
				// For character slots, the button is enabled when the player can afford the price.
				// The icon and button show once i - 1 is at or below LargeGroupId, the character
				// art shows once i - 1 is at or below AgeId, and the button is hidden whenever the
				// warehouse is occupied.
				shouldActivateButton = PlayerStats.Instance.GetResourceAmount(priceResource) >= characterPrice;
                shouldShowIcon = i - 1 <= (int)PlayerStats.Instance.LargeGroupId;
                shouldShowCharacter = i - 1 <= (int)PlayerStats.Instance.AgeId;
				shouldShowButton = shouldShowIcon && isWarehouseEmpty;
				
				switch (priceResource)
				{
				case PlayerStats.ResourceType.RT_CULTURE:
					{
						priceIcon = cultureIcon;
						break;
					}
				case PlayerStats.ResourceType.RT_SCIENCE:
					{
						priceIcon = scienceIcon;
						break;
					}
				case PlayerStats.ResourceType.RT_MONEY:
					{
						priceIcon = moneyIcon;
						break;
					}
				default:
					{
						break;
					}
				}
			}
			else
			{
				bool incentivisedAdAvailable = AdManager.Instance.IsIncentivizedAdAvailable();

				// && binds tighter than ||, so the Ufo button is enabled either when the player
				// has Ufos and an ad is ready, or unconditionally when the next Ufo is free.
				shouldActivateButton = ((int)PlayerStats.Instance.Ufo > 0 && incentivisedAdAvailable || m_GiveNextUfoForFree);
				shouldShowIcon = true;
				shouldShowCharacter = true;
				shouldShowButton = shouldShowIcon && isWarehouseEmpty;
				
				priceIcon = ufoIcon;
				
				Debug.LogFormat("PlayerStats.Instance.Ufo = {0}, AdManager.Instance.IsIncentivizedAdAvailable = {1}",
				                PlayerStats.Instance.Ufo,
				                incentivisedAdAvailable);
			}
			
			buyButton.interactable = shouldActivateButton;
			buyButton.gameObject.SetActive(shouldShowButton);
			// When the buy button is hidden, the icon is drawn at half opacity and placed at y 0;
			// when the button is shown, the icon is raised to y 91 to make room.
			buyButtonIcon.GetComponent<Image>().color = new Color(1, 1, 1, shouldShowButton ? 1 : 0.5f);
			buyButtonIcon.SetActive(shouldShowCharacter);
			buyButtonIcon.GetComponent<RectTransform>().anchoredPosition = new Vector3(-14, shouldShowButton ? 91 : 0, 0);
			
			buyButtonPriceIcon.GetComponent<Image>().sprite = priceIcon.sprite;
			
			buyButtonSurpriseIcon.SetActive(!shouldShowCharacter);
			
			if (characterPrice != 0)
				priceText.GetComponent<Text>().text = characterPrice.ToString();
		}
	}
	
	public void ShopBuyObjectButtonPressed(GameObject item)
	{
		TutorialSystem.Instance.FinishTutorial(13);
		
		int id = -1;
		
		// Split() with no arguments splits on whitespace, so "Item 3" yields "Item" and "3". The
		// loop stops at the first token that parses, giving id 3, and each failed TryParse writes
		// 0 into id.
		string[] slots = item.name.Split();
		
		foreach (string s in slots)
		{
			if (int.TryParse(s, out id))
			{
				break;
			}
		}

		// objectId is zero-based: "Item 3" gives 2, and the Ufo slot "Item 1000" gives 999, which
		// selects the ad branch below.
		int objectId = id-1;

        GameConfiguration config = GameConfiguration.Instance;
        PlayerStats playerStats = PlayerStats.Instance;

        if (objectId != 999)
        {
            PlayerStats.ResourceType priceResource = config.GetCharacterPriceResourceType(id - 1);
            int characterPrice = config.GetCharacterPrice(id - 1);

            // Affordability and an empty warehouse are checked again at press time, before the
            // price is subtracted and the object is stored.
            if (Match3.Instance.GameFieldWarehouse.IsWarehouseEmpty() && playerStats.GetResourceAmount(priceResource) >= characterPrice)
            {
                playerStats.SetResourceAmount(priceResource, playerStats.GetResourceAmount(priceResource) - characterPrice);
                Match3.Instance.GameFieldWarehouse.StoreObject(objectId);
                CloseCharactersShop();
                AnalyticsHelper.Instance.CharacterBought(objectId);
            }
        }
        else if ((int)playerStats.Ufo > 0 || m_GiveNextUfoForFree)
        {
            Debug.Log("Start watching video-ad to get free Ufo");

            // A paid Ufo is granted only through FreeUfoAdListener once the ad completes. A free
            // Ufo calls that listener directly with a completed result, which still decrements Ufo
            // clamped at zero, and then clears the flag so only one is given.
            if (!m_GiveNextUfoForFree)
            {
                AdManager.Instance.SetAdListener(FreeUfoAdListener);
                AdManager.Instance.ShowIncentivizedAd();
            }
            else {
                FreeUfoAdListener(AdManager.AdState.AD_INCENTIVIZED_RESULT_COMPLETE);
                m_GiveNextUfoForFree = false;
            }
        }

        Debug.LogFormat("ShopBuyObjectButtonPressed name = {0} id = {1}", item.name, id);
        
	}

	public void ShowResultsWindow()
	{
		m_HUD.SetActive(true);
		m_ResultsWindow.SetActive(true);
		WindowManager.Instance.OnModalWindowShow(m_ResultsWindow, false);
		m_ResultsWindowBestScoresValue.GetComponent<Text>().text = PlayerStats.Instance.BestScores.ToString();
		m_ResultsWindowScoresValue.GetComponent<Text>().text = PlayerStats.Instance.Scores.ToString();

		// Only the results icon child whose name equals the string form of LargeGroupId stays
		// active; all others are hidden.
		for (int i = 0; i < m_ResultsWindowIcon.transform.childCount; ++i)
		{
			GameObject item = m_ResultsWindowIcon.transform.GetChild(i).gameObject;
			item.SetActive(item.name.Equals(PlayerStats.Instance.LargeGroupId.ToString()));
		}
	}
	
	public void CloseCharactersShop()
	{
		m_ShopWindow.SetActive(false);
		WindowManager.Instance.OnModalWindowHide(m_ShopWindow);
		
		// Closing the shop always saves stats, including after a purchase.
		PlayerStats.Instance.SerializeData();
	}
	
	public void ResultsWindowOnCloseButtonPressed()
	{
		// Close behaves like Continue: it hides the results and then tries to open the map.
		ResultWindowOnContinueButtonPressed();
	}
	
	public void ResultsWindowOnRestartButtonPressed()
	{
		m_HUD.SetActive(true);
		m_ResultsWindow.SetActive(false);
		WindowManager.Instance.OnModalWindowHide(m_ResultsWindow);
		// Restart hides the results and starts a new level directly, without the confirmation
		// window used by ShowConfirmRestartWindow.
		Match3.Instance.StartLevel();
	}

	public void ResultWindowOnContinueButtonPressed()
	{
		m_HUD.SetActive(true);
		m_ResultsWindow.SetActive(false);
		WindowManager.Instance.OnModalWindowHide(m_ResultsWindow);

		OpenMap ();
	}
	
	public void ResultsWindowOnLeaderboardsButtonPressed()
	{
		SocialUtils.Instance.ShowLeaderboard();
	}
	
	void WriteExternalStoragePermissionRequestCallback(bool gotPermission)
	{
		if (gotPermission)
		{
			SocialUtils.Instance.ShareResult((int)PlayerStats.Instance.Scores);
		}
	}
	
	public void ResultsWindowOnShareButtonPressed()
	{
		// Removing the handler before adding it keeps exactly one subscription even when Share is
		// pressed repeatedly. The callback shares the score only when permission is granted.
		NoodlePermissionGranter.PermissionRequestCallback -= WriteExternalStoragePermissionRequestCallback;
		NoodlePermissionGranter.PermissionRequestCallback += WriteExternalStoragePermissionRequestCallback;
		NoodlePermissionGranter.GrantPermission(NoodlePermissionGranter.NoodleAndroidPermission.WRITE_EXTERNAL_STORAGE);
	}
	
	public void ResultsWindowOnAchievementsButtonPressed()
	{
		SocialUtils.Instance.ShowAchievementsUI();
	}

	public void OpenWIPWindow()
	{
		m_WIPWindow.SetActive(true);
		WindowManager.Instance.OnModalWindowShow(m_WIPWindow, true);
	}

	public void HideWIPWindow()
	{
		m_WIPWindow.SetActive(false);
		WindowManager.Instance.OnModalWindowHide(m_WIPWindow);
	}

	public void ShowNewAgeAchievedWindow()
	{
		// Events that arrive while the controller is inactive in the hierarchy are dropped instead
		// of opening the window.
		if (!transform.gameObject.activeInHierarchy)
		{
			return;
		}
		
		m_NewAgeAchievedWindow.SetActive(true);
		WindowManager.Instance.OnModalWindowShow(m_NewAgeAchievedWindow, false);

		// The same age number selects the icon child by name and the localization keys, e.g. age 2
		// reads CHARACTER_TITLE_2 and CHARACTER_DESC_2; the crystal reward is looked up by AgeId
		// instead.
		int age = (int)PlayerStats.Instance.LargeGroupId;
		
		for (int i = 0; i < m_NewAgeAchievedWindowIcon.transform.childCount; ++i)
		{
			GameObject item = m_NewAgeAchievedWindowIcon.transform.GetChild(i).gameObject;
			item.SetActive(item.name.Equals(age.ToString()));
		}
        
		if (m_NewAgeAchievedWindowCharacterTitle != null)
		{
			string characterTitleLocKey = string.Format("CHARACTER_TITLE_{0}", age);
			m_NewAgeAchievedWindowCharacterTitle.text = LanguageManager.Instance.GetTextValue(characterTitleLocKey);
		}
		
		if (m_NewAgeAchievedWindowCharacterDesc != null)
		{
			string characterDescLocKey = string.Format("CHARACTER_DESC_{0}", age);
			m_NewAgeAchievedWindowCharacterDesc.text = LanguageManager.Instance.GetTextValue(characterDescLocKey);
		}

		if (m_NewAgeAchievedWindowCrystalsReward != null)
		{
			string text = string.Format("+{0}", PlayerStats.Instance.GetCrystalsRewardForAge((int)PlayerStats.Instance.AgeId));
			m_NewAgeAchievedWindowCrystalsReward.text = text;
		}
	}
	
	public void NewAgeAchievedWindowOnCloseButtonPressed()
	{
		m_NewAgeAchievedWindow.SetActive(false);
		WindowManager.Instance.OnModalWindowHide(m_NewAgeAchievedWindow);

		// Closing the window starts tutorial 1 and then saves stats.
		TutorialSystem.Instance.StartTutorial(1);

		PlayerStats.Instance.SerializeData();
	}
	
	public void ShowOutOfEnergyWindow()
	{
		m_OutOfEnergyWindow.SetActive(true);
		WindowManager.Instance.OnModalWindowShow(m_OutOfEnergyWindow, true);
        // When tutorial 11 starts here, the player is credited crystals equal to the refill price,
        // so a non-negative balance becomes enough to pay for the refill.
        if (TutorialSystem.Instance.StartTutorial(11))
        {
			PlayerStats.Instance.Crystals += (SInt)GameConfiguration.Instance.GetEnergyRefillPriceCrystals();
        }
		
		if (m_OutOfEnergyWindowCrystalsAmount0 != null)
		{
			// The two labels show the refill amounts: the full energy limit for the crystal refill
			// and half of it for the ad refill. These match
			// OutOfEnergyWindowOnRefillEnergyButtonPressed and OutOfEnergyAdListener.
			m_OutOfEnergyWindowCrystalsAmount0.text = PlayerStats.Instance.EnergyGlobalLimit.ToString();
		}
		
		if (m_OutOfEnergyWindowCrystalsAmount1 != null)
		{
			m_OutOfEnergyWindowCrystalsAmount1.text = (PlayerStats.Instance.EnergyGlobalLimit / 2).ToString();
		}
		
        if (m_OutOfEnergyWindowRefillPrice != null)
        {
            int price = GameConfiguration.Instance.GetEnergyRefillPriceCrystals();

            m_OutOfEnergyWindowRefillPrice.text = price.ToString();
            // The price keeps its original color when affordable and switches to
            // m_OutOfEnergyWindowNotEnoughCrystalsColor otherwise.
            m_OutOfEnergyWindowRefillPrice.color = (int)PlayerStats.Instance.Crystals >= price ?
                                                    m_OutOfEnergyWindowRefillPriceTextInitialColor :
                                                    m_OutOfEnergyWindowNotEnoughCrystalsColor;
        }
		
		if (m_OutOfEnergyWindowRefillByAdButton != null)
		{
			bool incentivisedAdAvailable = AdManager.Instance.IsIncentivizedAdAvailable();
			
			m_OutOfEnergyWindowRefillByAdButton.interactable = incentivisedAdAvailable;
			m_OutOfEnergyWindowRefillByAdButtonIcon.color = new Color(1, 1, 1, incentivisedAdAvailable ? 1 : 0.5f);
		}
	}
	
	public void ShowComboPopup(int tokensCount)
	{
		// Counts of 1 or less do nothing; 2 shows Good, 3 Excellent, and 4 or more Super. The
		// energy reward badge is hidden at zero, and its text is written only when the reward is
		// positive.
		if (m_ComboPopup != null && tokensCount > 1)
		{
			int energyReward = PlayerStats.Instance.GetEnergyRewardForSequence(tokensCount);
			
			m_ComboPopup.SetActive(true);
			
			if (m_ComboPopupCaptionGood != null)
			{
				m_ComboPopupCaptionGood.SetActive(tokensCount == 2);
			}
			
			if (m_ComboPopupCaptionExcellent != null)
			{
				m_ComboPopupCaptionExcellent.SetActive(tokensCount == 3);
			}
			
			if (m_ComboPopupCaptionSuper != null)
			{
				m_ComboPopupCaptionSuper.SetActive(tokensCount >= 4);
			}
			
			if (m_ComboEnergyReward != null)
			{
				m_ComboEnergyReward.SetActive(energyReward > 0);
			}
			
			if (m_ComboEnergyRewardText != null && energyReward > 0)
			{
				m_ComboEnergyRewardText.text = string.Format("+{0}", energyReward);
			}
		}
	}
	
	public void CloseOutOfEnergyWindow()
	{
		m_OutOfEnergyWindow.SetActive(false);
		WindowManager.Instance.OnModalWindowHide(m_OutOfEnergyWindow);
	}
	
	public void OutOfEnergyWindowOnCloseButtonPressed()
	{
		// Closing without a refill sends the player to the map, which only happens if the field is
		// waiting for player action.
		CloseOutOfEnergyWindow();
		OpenMap();
	}
	
	public void OutOfEnergyWindowOnRefillEnergyButtonPressed()
	{
		TutorialSystem.Instance.FinishTutorial(11);
		
		// The window closes before the balance check, so a short balance opens the
		// not-enough-crystals window after the out-of-energy window is already gone. A paid refill
		// sets energy to the full limit.
		CloseOutOfEnergyWindow();

		if ((int)PlayerStats.Instance.Crystals >= GameConfiguration.Instance.GetEnergyRefillPriceCrystals())
		{
			PlayerStats.Instance.Crystals -= (SInt)GameConfiguration.Instance.GetEnergyRefillPriceCrystals();
			PlayerStats.Instance.Energy = PlayerStats.Instance.EnergyGlobalLimit;
			AnalyticsHelper.Instance.EnergyRefilledForCrystals();
		}
		else
		{
			CommonUIController.Instance.ShowNotEnoughCrystalsWindow();
		}
	}
	
	public void OutOfEnergyWindowOnWatchAdButtonPressed()
	{
		Debug.Log("Watch Ad button pressed");
		// Re-selects this handler because a Ufo purchase may have left FreeUfoAdListener
		// installed.
		AdManager.Instance.SetAdListener(OutOfEnergyAdListener);
		AdManager.Instance.ShowIncentivizedAd();
	}
	
	public void RestartLevel()
	{
		Match3.Instance.StartLevel();
		AnalyticsHelper.Instance.GameSessionRestarted();
	}
	
	public void ShowConfirmRestartWindow()
	{
		// The confirmation window only opens while the field waits for player action.
		if (Match3.Instance.GameFieldLogic.CurrentState == GameFieldLogic.LogicState.ST_WAIT_PLAYER_ACTION)
		{
			m_ConfirmRestartWindow.SetActive(true);
			WindowManager.Instance.OnModalWindowShow(m_ConfirmRestartWindow, true);
		}
	}
	
	public void HideConfirmRestartWindow()
	{
		m_ConfirmRestartWindow.SetActive(false);
		WindowManager.Instance.OnModalWindowHide(m_ConfirmRestartWindow);
	}
	
	public void ConfirmRestart()
	{
		HideConfirmRestartWindow();
		RestartLevel();
	}
	
	void SetupRadialMenu()
	{
		if (m_RadialMenu != null)
		{
			m_RadialMenu.SetActive(PlayerStats.Instance.GamePlayTutorialFinished);
		}
	}
	
	public void ShowRateGameWindow()
	{
		// The in-game rate window is shown only when ShowNativeReviews returns false.
		if (!SocialUtils.Instance.ShowNativeReviews())
		{
			m_RateGameWindow.SetActive(true);
			WindowManager.Instance.OnModalWindowShow(m_RateGameWindow, true);
		}
	}

	public void HideRateGameWindow()
	{
		m_RateGameWindow.SetActive(false);
		WindowManager.Instance.OnModalWindowHide(m_RateGameWindow);
	}
	
	public void ConfirmRateGame()
	{
		HideRateGameWindow();
		SocialUtils.Instance.RateApp();
	}
	
	void UpdateControls()
	{
		// Escape opens the map only when the radial menu is visible, which requires the gameplay
		// tutorial to be finished, and no modal window is active.
		if (Input.GetKeyUp(KeyCode.Escape) &&
		    m_RadialMenu != null && m_RadialMenu.activeInHierarchy &&
		    WindowManager.Instance.GetActiveModalWindow() == null)
		{
			OpenMap();
		}
	}
	
	public void OutOfEnergyAdListener(AdManager.AdState state)
	{
		Debug.LogFormat("OutOfEnergyAdListener state = {0}", state);
		
		// A completed ad refills half the energy limit, e.g. 15 for a limit of 30. An incomplete
		// ad closes the window with no reward, and any other state changes nothing.
		if (state == AdManager.AdState.AD_INCENTIVIZED_RESULT_COMPLETE)
		{
			PlayerStats.Instance.Energy = PlayerStats.Instance.EnergyGlobalLimit / 2;
			AnalyticsHelper.Instance.EnergyRefilledByRewardedAd();
			HideOutOfEnergyWindowIfVisible();
		}
		else if (state == AdManager.AdState.AD_INCENTIVIZED_RESULT_INCOMPLETE)
		{
			HideOutOfEnergyWindowIfVisible();
		}
	}

    public void FreeUfoAdListener(AdManager.AdState state)
    {
        Debug.LogFormat("FreeUfoAdListener state = {0}", state);

        if (state == AdManager.AdState.AD_INCENTIVIZED_RESULT_COMPLETE)
        {
            // 999 matches the objectId that ShopBuyObjectButtonPressed derives from "Item 1000".
            // The Ufo count is decremented but never drops below zero.
            int ufoId = 999;

            PlayerStats.Instance.Ufo = (SInt)Mathf.Max((int)PlayerStats.Instance.Ufo - 1, 0);
            Match3.Instance.GameFieldWarehouse.StoreObject(ufoId);
            CloseCharactersShop();
            AnalyticsHelper.Instance.CharacterBought(ufoId);
            TutorialSystem.Instance.StartTutorial(12);
        }
        else if (state == AdManager.AdState.AD_INCENTIVIZED_RESULT_INCOMPLETE)
        {
            CloseCharactersShop();
        }
    }
    
	void HideOutOfEnergyWindowIfVisible()
	{
		// The window is closed only when it is the active modal window, so an ad result from
		// another context leaves the window manager untouched.
		if (WindowManager.Instance.GetActiveModalWindow() == m_OutOfEnergyWindow)
		{
			CloseOutOfEnergyWindow();
		}
	}
	
	/// <summary>
	/// Maps shop slot 0 to item number 1000; slots 1 and up keep their own number.
	/// </summary>
	int getRealItemIdx (int i) {
	    return i == 0 ?
	        1000 :
	        i;
	}
	
	/// <summary>
	/// Set when tutorial 13 starts from the shop. It enables the Ufo buy button in UpdateShopData
	/// and is cleared after one free Ufo is granted.
	/// </summary>
	bool m_GiveNextUfoForFree = false;

    public void ToggleSound()
    {
        PlayerStats.Instance.SoundEnabled = !PlayerStats.Instance.SoundEnabled;
    }
    
    public void ToggleMusic()
    {
        PlayerStats.Instance.MusicEnabled = !PlayerStats.Instance.MusicEnabled;
    }
}
