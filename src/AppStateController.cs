/*
 * Boots the app and switches it between a map screen and a gameplay screen. Start picks a UI
 * language, shows the static transition screen, then initializes social services and loads saved
 * player stats; ActivateInitialState runs only once both callbacks have fired. That method wakes
 * the controller objects, picks map or gameplay from the tutorial flag and starts a five-second
 * tick loop. A late sign-in reruns the same choice with reinitialize set when storage holds better
 * data.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SmartLocalization;

public class AppStateController : MonoBehaviour
{
    public enum State { ST_MAP, ST_GAMEPLAY };

    /// <summary>
    /// Cached by the Instance getter, which searches the scene each time it is read while this is
    /// still null.
    /// </summary>
    private static AppStateController m_Instance;
    private State m_CurrentState;

    /// <summary>
    /// Loop condition for LongTick; OnDestroy clears it so the loop exits on its next check.
    /// </summary>
    private bool m_LongTickEnabled = true;
    
    public TransitionScreen m_TransitionScreen;
    public GameObject m_TutorialSystemGO;
    public GameObject m_MapStateControllerGO;
    public GameObject m_Match3GO;

    public static AppStateController Instance
    {
        get
        {
            if (m_Instance == null)
            {
                m_Instance = GameObject.FindObjectOfType<AppStateController>();
            }
            return m_Instance;
        }
    }

    void Awake()
    {

    }

    void Start()
    {
        SetupLanguage();

        m_TransitionScreen.EnableStatic();
    
        SocialUtils.Instance.Initialize((bool unused) => 
        {
            PlayerStats.Instance.DeserializeData((bool unused2) => 
            { 
                ActivateInitialState();
            });
        });
    }

    void OnDestroy()
    {
        m_LongTickEnabled = false;
    }

    public void ActivateMapState()
    {
        ActivateMapState(false);
    }

    /// <summary>
    /// Only this state uses reinitialize, to rerun MapStateController setup after a late sign-in
    /// reload.
    /// </summary>
    public void ActivateMapState(bool reinitialize)
    {
        m_CurrentState = State.ST_MAP;
        WindowManager.Instance.HideAllModalWindows();
        Glue.Instance.m_MapStateObject.SetActive(true);
        Glue.Instance.m_GameStateObject.SetActive(false);
        m_TransitionScreen.Enable();

        if (reinitialize)
        {
            MapStateController.Instance.Initialize();
        }

        GameEventDispatcher.Instance.MapActivated();
    }

    public void ActivateGamePlayState()
    {
        ActivateGamePlayState(false);
    }

    public void ActivateGamePlayState(bool reinitialize)
    {
        m_CurrentState = State.ST_GAMEPLAY;
        WindowManager.Instance.HideAllModalWindows();
        Glue.Instance.m_GameStateObject.SetActive(true);
        Glue.Instance.m_MapStateObject.SetActive(false);
        m_TransitionScreen.Enable();

        GameEventDispatcher.Instance.GameplayActivated();
    }

    public State CurrentState()
    {
        return m_CurrentState;
    }

    public void OnLateSignInInitiated()
    {
        m_TransitionScreen.EnableStatic();
    }

    /// <summary>
    /// The returned data is applied and the states rebuilt only when result is true, but the
    /// transition screen made static at sign-in start is switched back in either case.
    /// </summary>
    public void OnLateSignInFinished()
    {
        PlayerStats.Instance.StorageContainsBetterData((bool result, PlayerStats.Data data) =>
        {
            if (result)
            {
                PlayerStats.Instance.DeserializeData(data);
                AppStateController.Instance.ActivateInitialState(true);
            }
            m_TransitionScreen.Enable();
        });
    }

    private void ActivateInitialState()
    {
        ActivateInitialState(false);
    }

    private void ActivateInitialState(bool reinitialize)
    {
        ActivateControllers();

        if (reinitialize)
        {
            TutorialSystem.Instance.Reinitialize();
            // Cleared on reload so the game field counts as uninitialized again.
            Match3.Instance.GameFieldLogic.Initialized = false;
        }

        // A finished gameplay tutorial sends the player to the map; otherwise gameplay opens and
        // either resumes a saved session or starts a fresh level.
        if (PlayerStats.Instance.GamePlayTutorialFinished)
        {
            ActivateMapState(reinitialize);
        }
        else
        {
            ActivateGamePlayState(reinitialize);

            bool sessionDataLoadingNeeded = PlayerStats.Instance.SessionInProgress;
            if (sessionDataLoadingNeeded)
            {
                Match3.Instance.RestoreLevel();
            }
            else
            {
                Match3.Instance.StartLevel();
            }
        }

        // A reload after a late sign-in keeps the loop that the first activation started.
        if (!reinitialize)
        {
            ActivateLongTick();
        }
    }

    /// <summary>
    /// The null checks let any of the three objects be left unassigned.
    /// </summary>
    private void ActivateControllers()
    {
        if (m_TutorialSystemGO != null)
        {
            m_TutorialSystemGO.SetActive(true);
        }

        if (m_MapStateControllerGO != null)
        {
            m_MapStateControllerGO.SetActive(true);
        }

        if (m_Match3GO != null)
        {
            m_Match3GO.SetActive(true);
        }
    }

    void ActivateLongTick()
    {
        StartCoroutine(LongTick());
    }

    /// <summary>
    /// Reports 5 seconds to GameEventDispatcher after each 5-second wait, for as long as the flag
    /// is true when tested.
    /// </summary>
    IEnumerator LongTick()
    {
        while (m_LongTickEnabled)
        {
            yield return new WaitForSeconds(5);
            GameEventDispatcher.Instance.LongTick(5);
        }
    }

    /// <summary>
    /// A supported device culture wins and ends the method; otherwise the precise language ID is
    /// matched against three special cases, and with no match the language is left unchanged.
    /// </summary>
    private void SetupLanguage()
    {
        SmartCultureInfo deviceCulture = LanguageManager.Instance.GetDeviceCultureIfSupported();
        if (deviceCulture != null)
        {
            Debug.Log(string.Format("Device language: {0} {1}", deviceCulture.languageCode, deviceCulture.englishName));
            LanguageManager.Instance.ChangeLanguage(deviceCulture);
            return;
        }

        string preciseLanguageId = PreciseLocale.GetLanguageID();
        Debug.Log("Precise language: " + preciseLanguageId);
        // Matches the exact ID or any ID with the script prefix, for example "zh_Hans_CN".
        if (preciseLanguageId == "zh_CN" || preciseLanguageId.StartsWith("zh_Hans"))
        {
            LanguageManager.Instance.ChangeLanguage("zh-CN");
        }
        else if (preciseLanguageId == "zh_TW" || preciseLanguageId.StartsWith("zh_Hant"))
        {
            LanguageManager.Instance.ChangeLanguage("zh-TW");
        }
        else if (preciseLanguageId == "pt_BR")
        {
            LanguageManager.Instance.ChangeLanguage("pt-BR");
        }

        Debug.Log("Device language unsupported, using the default one");
    }
}
