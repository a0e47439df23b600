/*
 * Builds the whole game scene in code. Every root is made inactive by Root and gets its components
 * and fields, and only the listed roots are switched on at the end, so no component is enabled
 * while its references are still being filled. Wire uses reflection to fill each still-null public
 * Unity object field with a child named after the field, placing it under a matching window and
 * hiding windows, so anything assigned earlier is kept. Child reuses an existing child of the same
 * name at each step of a slash path, which lets later calls and Wire find objects made earlier.
 */
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds the scene that the game's scripts look up, as the engine would load it from the scene file:
/// every object is made inside an inactive root, its fields are filled, then the roots are activated.
/// Art is blank: sprites are named placeholders.
/// </summary>
public static class SceneBuilder
{
    /// <summary>
    /// Page count given to the how-to-play scroll snap.
    /// </summary>
    public const int HowToPlayScreens = 4;

    public static void Build()
    {
        GameObject camera = Root("Main Camera");
        // Assigned directly, so the host's WorldToScreenPoint calls use this camera.
        Camera.main = camera.AddComponent<Camera>();

        GameObject game = Root("Game");
        GameObject map = Root("Map");

        GameObject tutorialSystem = Root("TutorialSystem");
        tutorialSystem.AddComponent<TutorialSystem>();
        GameObject mapStateController = Root("MapStateController");
        mapStateController.AddComponent<MapStateController>();
        GameObject match3 = Root("Match3");
        match3.AddComponent<Match3>();

        GameObject app = Root("AppStateController");
        AppStateController appState = app.AddComponent<AppStateController>();
        // The three controllers are handed over while their roots are still inactive.
        appState.m_TutorialSystemGO = tutorialSystem;
        appState.m_MapStateControllerGO = mapStateController;
        appState.m_Match3GO = match3;
        // Runs after the three fields above are set, so Wire fills only the fields still null.
        Wire(appState, app.transform);

        // The reserve icon stands under the board, in world space.
        GameObject shopButtonDecor = Child(game.transform, "ShopButtonDecor");
        shopButtonDecor.transform.position = new Vector3(0, -3.5f, 0);
        GameObjectScreenAnchor decorAnchor = shopButtonDecor.AddComponent<GameObjectScreenAnchor>();
        decorAnchor.m_AlignVerticaly = false;
        Child(shopButtonDecor.transform, "Icon").AddComponent<SpriteRenderer>();
        // IconAnchor is the point the host's reserve command drags from.
        Child(shopButtonDecor.transform, "IconAnchor");
        // Shadow and FX are among the switched names the host prints while they are active.
        Child(shopButtonDecor.transform, "Shadow");
        Child(shopButtonDecor.transform, "FX");

        GameObject glueObject = Root("Glue");
        Glue glue = glueObject.AddComponent<Glue>();
        glue.m_GameStateObject = game;
        glue.m_MapStateObject = map;
        glue.m_ShopButtonDecor = shopButtonDecor;
        // The two UIs are built before Wire(glue), so fields that Glue shares with them, such as
        // m_ShopButton set in BuildInGameUI, are already filled and Wire skips them.
        BuildInGameUI(game.transform, glue);
        BuildMapUI(map.transform);
        Wire(glue, glueObject.transform);
        // m_UIPopUps exists only once Wire has run, which is why this component is added
        // afterwards.
        glue.m_UIPopUps.AddComponent<GameObjectActiveStateController>();

        GameObject commonUI = Root("CommonUIController");
        Wire(commonUI.AddComponent<CommonUIController>(), commonUI.transform);

        GameObject poolObject = Root("Pool");
        Pool pool = poolObject.AddComponent<Pool>();
        Wire(pool, poolObject.transform);
        // The token prefabs are switched off right after wiring, so they stay inactive when the
        // pool root is activated.
        pool.m_TokenGift.SetActive(false);
        pool.m_TokenFocusEffect.SetActive(false);

        GameObject music = Root("Music");
        music.AddComponent<AudioVolumeController>().m_Type = AudioVolumeController.Type.T_MUSIC;
        GameObject sound = Root("Sound");
        sound.AddComponent<AudioVolumeController>().m_Type = AudioVolumeController.Type.T_SOUND;

        // The scene is loaded: the state objects stay off until AppStateController picks one, and so do the
        // controllers until it activates them; everything else comes alive now.
        foreach (GameObject root in new GameObject[] { camera, app, glueObject, commonUI, poolObject, music, sound })
        {
            root.SetActive(true);
        }
    }

    static void BuildInGameUI(Transform game, Glue glue)
    {
        GameObject uiObject = Child(game, "InGameUIController");
        InGameUIController ui = uiObject.AddComponent<InGameUIController>();

        // One object serves as the shop button for both the in-game UI and Glue.
        ui.m_ShopButton = glue.m_ShopButton = Child(uiObject.transform, "ShopButton");
        Child(ui.m_ShopButton.transform, "Plus");
        Child(ui.m_ShopButton.transform, "Text").AddComponent<Text>();

        GameObject shop = ui.m_ShopWindow = Window(uiObject.transform, "ShopWindow");
        // The nested calls make ObjectsPanel and then ScrollView; the slash path on the next line
        // finds that same ObjectsPanel instead of making a second one.
        GameObject scrollView = Child(Child(shop.transform, "ObjectsPanel").transform, "ScrollView");
        ui.m_ShopWindowScrollRect = scrollView.AddComponent<ScrollRect>();
        Child(shop.transform, "ObjectsPanel/Scrollbar").AddComponent<Scrollbar>();
        foreach (string icon in new string[] { "_ScienceIcon", "_CultureIcon", "_MoneyIcon", "_VideoIcon" })
        {
            // The leading underscore is dropped for the sprite name, so _MoneyIcon gets the sprite
            // MoneyIcon.
            Child(shop.transform, icon).AddComponent<Image>().sprite = new Sprite(icon.Substring(1));
        }
        GameObject items = Child(scrollView.transform, "Items");
        // Runs m_MaxAgesCount + 1 times. Item 0 is named Item 1000 and the rest Item 1 to Item
        // m_MaxAgesCount; each icon's sprite is character_(i - 1), starting from character_-1.
        for (int i = 0; i <= PlayerStats.m_MaxAgesCount; ++i)
        {
            GameObject item = Child(items.transform, string.Format("Item {0}", i == 0 ? 1000 : i));
            GameObject buyButton = Child(item.transform, "BuyButton");
            buyButton.AddComponent<Button>();
            Child(buyButton.transform, "Text").AddComponent<Text>();
            Child(buyButton.transform, "MoneyIcon").AddComponent<Image>();
            GameObject icon = Child(item.transform, "Icon");
            icon.AddComponent<RectTransform>();
            icon.AddComponent<Image>().sprite = new Sprite(string.Format("character_{0}", i - 1));
            Child(item.transform, "SurpriseIcon");
        }

        ui.m_RadialMenu = Child(uiObject.transform, "RadialMenu");
        RadialMenu radialMenu = ui.m_RadialMenu.AddComponent<RadialMenu>();
        // Wire makes the four sound and music buttons here as GameObjects with a Button, since
        // their names end in Button; the loop below depends on that component.
        Wire(radialMenu, ui.m_RadialMenu.transform);
        // A tap on either button of a pair flips its setting, then the pair shows the setting as it now stands.
        foreach (GameObject button in new GameObject[] { radialMenu.m_SoundOnButton, radialMenu.m_SoundOffButton, radialMenu.m_MusicOnButton, radialMenu.m_MusicOffButton })
        {
            // The pair is chosen by name prefix; sound, on and off are declared inside the loop,
            // so each lambda captures its own pair.
            bool sound = button.name.StartsWith("Sound");
            GameObject on = sound ? radialMenu.m_SoundOnButton : radialMenu.m_MusicOnButton, off = sound ? radialMenu.m_SoundOffButton : radialMenu.m_MusicOffButton;
            button.GetComponent<Button>().onClick.AddListener(sound ? ui.ToggleSound : ui.ToggleMusic);
            button.GetComponent<Button>().onClick.AddListener(() =>
            {
                bool enabled = sound ? PlayerStats.Instance.SoundEnabled : PlayerStats.Instance.MusicEnabled;
                on.SetActive(enabled);
                off.SetActive(!enabled);
            });
        }

        ui.m_ConfirmRestartWindow = Window(uiObject.transform, "ConfirmRestartWindow");
        BackButton(ui.m_ConfirmRestartWindow.transform, ui.HideConfirmRestartWindow);

        // The energy reward is shown with the combo popup.
        ui.m_ComboEnergyReward = Child(uiObject.transform, "ComboPopup/ComboEnergyReward");
        ui.m_ComboEnergyRewardText = Child(ui.m_ComboEnergyReward.transform, "ComboEnergyRewardText").AddComponent<Text>();

        // Everything not assigned above is created now, including the objects the following lines
        // use.
        Wire(ui, uiObject.transform);
        ui.m_OutOfEnergyWindowNotEnoughCrystalsColor = new Color(1, 0, 0, 1);
        foreach (GameObject label in new GameObject[] { ui.m_BestScoresObject, ui.m_ResultsWindowBestScoresValue, ui.m_ResultsWindowScoresValue })
        {
            // These three are GameObject fields, so Wire gave them no Text, and one is added here.
            label.AddComponent<Text>();
        }
        Ages(ui.m_ResultsWindowIcon.transform);
        Ages(ui.m_NewAgeAchievedWindowIcon.transform);
        ui.m_HUD.AddComponent<RectTransform>();
        ui.m_HUD.AddComponent<SafeAreaAnchor>();
    }

    static void BuildMapUI(Transform map)
    {
        GameObject uiObject = Child(map, "MapUIController");
        MapUIController ui = uiObject.AddComponent<MapUIController>();

        // The toggles stand in the options window.
        ui.m_OptionsWindow = Window(uiObject.transform, "OptionsWindow");
        // Each toggle gets its Button and listener before Wire runs, and the two fields are then
        // set from the window, so Wire keeps these objects.
        foreach (string name in new string[] { "OptionsWindowSoundButton", "OptionsWindowMusicButton" })
        {
            GameObject button = Child(ui.m_OptionsWindow.transform, name);
            button.AddComponent<Button>().onClick.AddListener(name.Contains("Sound") ? ui.ToggleSound : ui.ToggleMusic);
            button.AddComponent<ToggleButton>();
            Child(button.transform, "On");
            Child(button.transform, "Off");
        }
        // Looked up again by name, since the loop does not keep the objects it made.
        ui.m_OptionsWindowSoundButton = ui.m_OptionsWindow.transform.FindChild("OptionsWindowSoundButton").gameObject;
        ui.m_OptionsWindowMusicButton = ui.m_OptionsWindow.transform.FindChild("OptionsWindowMusicButton").gameObject;

        ui.m_HowToPlayWindow = Window(uiObject.transform, "HowToPlayWindow");
        Child(ui.m_HowToPlayWindow.transform, "ScrollView").AddComponent<ScrollRectSnap>().Screens = HowToPlayScreens;

        ui.m_BuildingUpgradeWindow = Window(uiObject.transform, "BuildingUpgradeWindow");
        foreach (string name in new string[] { "_CapacityValue", "_ProductionRateValue", "_CultureValue", "_ScienceValue", "_MoneyValue", "_UpgradeTime" })
        {
            Child(ui.m_BuildingUpgradeWindow.transform, name).AddComponent<Text>();
        }

        ui.m_QuitWindow = Window(uiObject.transform, "QuitWindow");
        BackButton(ui.m_QuitWindow.transform, ui.HideQuitWindow);

        // Fills the remaining fields, including the construct-window price texts and the icon
        // holders used below.
        Wire(ui, uiObject.transform);
        foreach (Text price in new Text[] { ui.m_BuildingConstructWindowCultureText, ui.m_BuildingConstructWindowScienceText, ui.m_BuildingConstructWindowMoneyText })
        {
            // The three price labels pulse their text.
            price.gameObject.AddComponent<PulseAnimator>().m_Target = PulseAnimator.Target.Text;
        }
        foreach (GameObject icons in new GameObject[] { ui.m_BuildingInfoWindowIcons, ui.m_BuildingConstructWindowIcons, ui.m_BuildingConstructForCrystalsWindowIcons, ui.m_BuildingCompleteWindowIcons, ui.m_BuildingBoostWindowIcons })
        {
            Ages(icons.transform);
        }
    }

    /// <summary>
    /// Fills each empty public object field with a child named after the field: a plain object for a GameObject
    /// field, else an object holding the field's component, inside the window, popup or building menu whose name
    /// begins the field's name. Windows, popups and building menus start hidden.
    /// </summary>
    static void Wire(Component owner, Transform parent)
    {
        // Only public instance fields are seen, and only those typed as a Unity object and still
        // null are filled.
        foreach (FieldInfo field in owner.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
        {
            // The cast makes the null test use UnityEngine.Object's equality rather than a plain
            // reference comparison.
            if (!typeof(UnityEngine.Object).IsAssignableFrom(field.FieldType) || (UnityEngine.Object)field.GetValue(owner) != null)
            {
                continue;
            }
            // m_ is stripped, so m_QuitWindow names the object QuitWindow.
            string name = field.Name.StartsWith("m_") ? field.Name.Substring(2) : field.Name;
            // An existing direct child of that name is reused. Otherwise the new object goes under
            // the first window whose name begins the field's name, so QuitWindowText lands under
            // QuitWindow; with no such window it goes directly under parent.
            GameObject go = parent.FindChild(name) != null ? parent.FindChild(name).gameObject : Child(WindowOf(parent, name), name);
            // Windows are hidden even when the object already existed.
            if (IsWindow(name))
            {
                go.SetActive(false);
            }
            if (field.FieldType == typeof(GameObject))
            {
                // Names ending in Button or containing CollectButton get a Button component.
                if (name.EndsWith("Button") || name.Contains("CollectButton"))
                {
                    go.AddComponent<Button>();
                }
                field.SetValue(owner, go);
            }
            else
            {
                // For component fields, a component of that type already on the object is reused
                // before a new one is added.
                field.SetValue(owner, go.GetComponent(field.FieldType) ?? go.AddComponent(field.FieldType));
            }
        }
    }

    static bool IsWindow(string name)
    {
        // ComboPopup matches because popup is tested in lower case; BuildingMenuTypeA (17
        // characters) matches, but BuildingMenuType alone does not.
        return name.EndsWith("Window") || name.ToLower().EndsWith("popup") || (name.StartsWith("BuildingMenuType") && name.Length == 17);
    }

    static Transform WindowOf(Transform parent, string name)
    {
        // Only direct children are checked, in child order, and the first matching window wins.
        for (int i = 0; i < parent.childCount; ++i)
        {
            string window = parent.GetChild(i).gameObject.name;
            if (IsWindow(window) && name.StartsWith(window))
            {
                return parent.GetChild(i);
            }
        }
        return parent;
    }

    static GameObject Root(string name)
    {
        GameObject go = new GameObject(name);
        // Made inactive, so components added to it don't get Awake or OnEnable until the root is
        // activated.
        go.SetActive(false);
        return go;
    }

    static GameObject Child(Transform parent, string path)
    {
        GameObject go = null;
        // Each name of the path is looked up under the current parent and made only if missing, so
        // calling Child(a, "X/Y") twice returns the same Y.
        foreach (string name in path.Split('/'))
        {
            Transform found = parent.FindChild(name);
            go = found != null ? found.gameObject : new GameObject(name);
            // Passing false keeps local position, rotation and scale; a child that was found is
            // simply set again under its own parent.
            go.transform.SetParent(parent, false);
            parent = go.transform;
        }
        return go;
    }

    static GameObject Window(Transform parent, string name)
    {
        GameObject window = Child(parent, name);
        // Hidden even when a window of that name already existed.
        window.SetActive(false);
        return window;
    }

    static void BackButton(Transform window, UnityEngine.Events.UnityAction onClick)
    {
        GameObject go = Child(window, "BackButton");
        Button button = go.AddComponent<Button>();
        button.onClick.AddListener(onClick);
        go.AddComponent<BackButtonHandler>().button = button;
    }

    /// <summary>
    /// One child per age, named by its number, with a blank picture.
    /// </summary>
    static void Ages(Transform parent)
    {
        // Makes m_MaxAgesCount children named 0 to m_MaxAgesCount - 1, with sprites age_0 onward.
        for (int i = 0; i < PlayerStats.m_MaxAgesCount; ++i)
        {
            Child(parent, i.ToString()).AddComponent<Image>().sprite = new Sprite(string.Format("age_{0}", i));
        }
    }
}
