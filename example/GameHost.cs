/*
 * Drives the game from text commands. Execute splits each line into words and turns the first word
 * into mouse or key input through Input, a clock advance, a sign-in choice or a text dump of the
 * screen. Every input path ends in Frames, which steps EngineLoop by FrameTime and moves
 * UnbiasedTime's offset forward by the same amount each frame. Start must run before any command,
 * because it builds the scene that Call, Press, CellOnScreen and Show search. Show gathers the app
 * state, the stats, the open windows, the board or the map, and the active objects into one
 * string.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Does the engine's part for the game: builds the scene, runs the player loop at a fixed frame time and turns
/// typed commands into input. Commands: call, press, drag, reserve, key, wait, signin, show (see README).
/// </summary>
public class GameHost
{
    /// <summary>
    /// Sixty frames per game second. wait divides its seconds by this, so wait 0.5 runs
    /// Math.Round(0.5 / (1/60)) = 30 frames.
    /// </summary>
    public const float FrameTime = 1.0f / 60;

    private readonly TextWriter m_Out;

    public GameHost(TextWriter output)
    {
        m_Out = output;
    }

    public void Start()
    {
        SceneBuilder.Build();
        // Two frames run before the first command is read, so the objects Build activated have
        // been stepped twice by then.
        Frames(2);
    }

    public void Execute(string line)
    {
        // Null separators split at any whitespace, and RemoveEmptyEntries drops the gaps, so runs
        // of spaces or tabs never yield empty words.
        string[] words = line.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        // Blank lines and lines whose first word starts with # are skipped.
        if (words.Length == 0 || words[0].StartsWith("#"))
        {
            return;
        }
        switch (words[0])
        {
        case "call":
            // words[1] is the object name and words[2] the method; the remaining words, possibly
            // none, become the arguments.
            Tap(() => Call(words[1], words[2], words[3..]));
            break;
        case "press":
            // The rest of the line is rejoined with single spaces, so an object name that contains
            // spaces survives the split.
            Tap(() => Press(string.Join(" ", words[1..])));
            break;
        case "drag":
            // Each cell is given as column i, then row j, for the start and then the end of the
            // drag; both are projected to screen points.
            Drag(CellOnScreen(Int(words[1]), Int(words[2])), CellOnScreen(Int(words[3]), Int(words[4])));
            break;
        case "reserve":
            // The reserve drag starts at the IconAnchor child of the shop button decor, projected
            // from world to screen, and ends on the given cell.
            Vector3 anchor = Glue.Instance.m_ShopButtonDecor.transform.FindChild("IconAnchor").position;
            Drag(Camera.main.WorldToScreenPoint(anchor), CellOnScreen(Int(words[1]), Int(words[2])));
            break;
        case "key":
            // The word must name a KeyCode member as Enum.Parse reads it. Only a key-up is raised,
            // followed by one frame.
            Input.SetKeyUp((KeyCode)Enum.Parse(typeof(KeyCode), words[1]));
            Frames(1);
            break;
        case "wait":
            // Seconds are parsed with the invariant culture, so the decimal mark is always a dot.
            // wait 1 gives 60 frames, and wait 0.01 gives Math.Round(0.6) = 1 frame.
            Frames((int)Math.Round(float.Parse(words[1], CultureInfo.InvariantCulture) / FrameTime));
            break;
        case "signin":
            // Only exactly two words, with accept or decline second, change the flag; anything
            // else prints the usage and leaves the flag as it was.
            if (words.Length == 2 && (words[1] == "accept" || words[1] == "decline"))
            {
                Social.StandInDeclinesSignIn = words[1] == "decline";
            }
            else
            {
                m_Out.WriteLine("Usage: signin accept|decline");
            }
            break;
        case "show":
            // Show's text already ends in a line break, so Write is used rather than WriteLine.
            m_Out.Write(Show());
            break;
        default:
            m_Out.WriteLine("Unknown command: " + words[0]);
            break;
        }
    }

    /// <summary>
    /// Runs count frames; a zero or negative count runs none.
    /// </summary>
    public void Frames(int count)
    {
        for (int i = 0; i < count; ++i)
        {
            // The frames run faster than the wall clock: the game's clock keeps their pace.
            UnbiasedTime.Instance.StandInOffset += TimeSpan.FromSeconds(FrameTime);
            EngineLoop.Frame(FrameTime);
        }
    }

    /// <summary>
    /// A finger on a button outside the board: pressed in one frame, released (the click) in the next.
    /// </summary>
    private void Tap(Action click)
    {
        // The pointer goes to the screen origin because the click is delivered by calling click
        // directly, not by hit-testing the position.
        Input.mousePosition = Vector3.zero;
        Input.SetMouseButtonDown(0);
        Frames(1);
        Input.SetMouseButtonUp(0);
        // click runs after the release and before the next frame, so the handler sees the button
        // already up, and the following frame steps its effects.
        click();
        Frames(1);
    }

    private void Drag(Vector3 from, Vector3 to)
    {
        // The press lands at from, the pointer moves to to one frame later while still held, and
        // the release comes after one more frame.
        Input.mousePosition = from;
        Input.SetMouseButtonDown(0);
        Frames(1);
        Input.mousePosition = to;
        Frames(1);
        Input.SetMouseButtonUp(0);
        // Two frames follow the release, one more than Tap runs after its click.
        Frames(2);
    }

    private static Vector3 CellOnScreen(int i, int j)
    {
        // Takes the cell's world position from the game field and projects it to the screen
        // coordinates that Input.mousePosition uses.
        return Camera.main.WorldToScreenPoint(Match3.Instance.GameField.GetCellPosition(new Vec2Int(i, j)));
    }

    /// <summary>
    /// A scene button wired to a public method of a component on an active object of that name.
    /// </summary>
    private void Call(string objectName, string method, string[] args)
    {
        // Scans the active MonoBehaviours in the order FindObjectsOfType returns them; the first
        // component whose object name matches and that has a fitting method gets the call.
        foreach (MonoBehaviour component in UnityEngine.Object.FindObjectsOfType<MonoBehaviour>())
        {
            if (component.gameObject.name != objectName)
            {
                continue;
            }
            foreach (MethodInfo info in component.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public))
            {
                ParameterInfo[] parameters = info.GetParameters();
                // Overloads are told apart only by parameter count, so among same-count overloads
                // the first one reflection returns wins.
                if (info.Name == method && parameters.Length == args.Length)
                {
                    object[] values = new object[args.Length];
                    for (int i = 0; i < args.Length; ++i)
                    {
                        // Each word is converted to its parameter's type with the invariant
                        // culture, for example "3" to int 3 or "true" to bool true; a word that
                        // cannot be converted throws before any call is made.
                        values[i] = Convert.ChangeType(args[i], parameters[i].ParameterType, CultureInfo.InvariantCulture);
                    }
                    try
                    {
                        info.Invoke(component, values);
                    }
                    catch (TargetInvocationException e)
                    {
                        // As in the engine, an exception thrown by the tap's handler is logged and the game goes on.
                        Debug.LogException(e.InnerException);
                    }
                    // Stops after the first matching method, whether or not it threw.
                    return;
                }
            }
        }
        // Reached only when no active object of that name has a public method with that name and
        // argument count.
        m_Out.WriteLine(string.Format("No active {0} with {1}", objectName, method));
    }

    /// <summary>
    /// A button wired in code, found by the end of its path among the active objects.
    /// </summary>
    private void Press(string path)
    {
        foreach (Button button in UnityEngine.Object.FindObjectsOfType<Button>())
        {
            // The leading slash makes the suffix start at a name boundary: Menu/Play matches
            // /Canvas/Menu/Play but not /Canvas/MainMenu/Play.
            if (PathOf(button.transform).EndsWith("/" + path))
            {
                // A matching button that is not interactable is found but not clicked, and nothing
                // is printed.
                if (button.interactable)
                {
                    try
                    {
                        button.onClick.Invoke();
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
                return;
            }
        }
        m_Out.WriteLine("No active button " + path);
    }

    private static string PathOf(Transform t)
    {
        // Recurses to the root first, so the result reads from the root down, for example
        // /Game/InGameUIController/ShopButton.
        return t.parent == null ? "/" + t.gameObject.name : PathOf(t.parent) + "/" + t.gameObject.name;
    }

    /// <summary>
    /// What the screen shows, as text: the renderer's stand-in.
    /// </summary>
    public string Show()
    {
        PlayerStats stats = PlayerStats.Instance;
        StringBuilder s = new StringBuilder();
        // Any state other than ST_MAP prints as game, and the transition marker is added while the
        // transition screen object is active.
        s.AppendLine(string.Format("state: {0}{1}", AppStateController.Instance.CurrentState() == AppStateController.State.ST_MAP ? "map" : "game",
            AppStateController.Instance.m_TransitionScreen.gameObject.activeSelf ? " (transition)" : ""));
        s.AppendLine(string.Format("scores {0} best {1} | money {2}/{3} culture {4}/{5} science {6}/{7} | energy {8}/{9}{10} | crystals {11} | ufo {12}",
            stats.Scores, stats.BestScores, stats.Money, stats.MoneyGlobalLimit, stats.Culture, stats.CultureGlobalLimit, stats.Science, stats.ScienceGlobalLimit,
            stats.Energy, stats.EnergyGlobalLimit, stats.UnlimitedEnergy > 0 ? " unlimited" : "", stats.Crystals, stats.Ufo));
        s.AppendLine(string.Format("age {0} group {1} building age {2} | games {3} | played {4}s | tutorial {5}",
            stats.AgeId, stats.LargeGroupId, stats.BestBuildingAgeId, stats.GameNum, stats.PlayedTime, TutorialSystem.Instance.GetActiveTutorialIdx()));
        StringBuilder windows = new StringBuilder();
        // FindObjectsOfType returns only active objects, so a window appears in this list only
        // while it is shown.
        foreach (Transform t in UnityEngine.Object.FindObjectsOfType<Transform>())
        {
            string name = t.gameObject.name;
            // Uses the same name rule as SceneBuilder.IsWindow: names ending in Window, names
            // ending in popup in any letter case, or BuildingMenuType plus exactly one more
            // character (17 in all).
            if (name.EndsWith("Window") || name.ToLower().EndsWith("popup") || (name.StartsWith("BuildingMenuType") && name.Length == 17))
            {
                windows.Append(" " + name);
            }
        }
        s.AppendLine("windows:" + windows);
        // The board is shown only in ST_GAMEPLAY; every other state lists the map.
        if (AppStateController.Instance.CurrentState() == AppStateController.State.ST_GAMEPLAY)
        {
            ShowBoard(s);
        }
        else
        {
            ShowMap(s);
        }
        ShowScreen(s);
        return s.ToString();
    }

    private static void ShowBoard(StringBuilder s)
    {
        Match3 match3 = Match3.Instance;
        int reserve = match3.GameFieldWarehouse.GetReserveObjectIdx();
        // EMPTY_OBJECT marks an empty reserve slot and prints as a dash.
        s.AppendLine(string.Format("turn {0} | reserve {1}", match3.GameFieldLogic.TurnId, reserve == GameFieldWarehouse.EMPTY_OBJECT ? "-" : reserve.ToString()));
        // Rows j are outer and columns i inner, so each printed line is one row. Every cell takes
        // three characters: # for a hole, a dot when there is no token, otherwise the token group
        // right-aligned, so group 5 prints as two spaces and 5.
        for (int j = 0; j < GameField.Height; ++j)
        {
            for (int i = 0; i < GameField.Width; ++i)
            {
                GameFieldCell cell = match3.GameField.GetCellAt(i, j);
                s.Append(cell.m_Hole ? "  #" : cell.m_Token != null ? string.Format("{0,3}", cell.m_TokenGroup) : "  .");
            }
            s.AppendLine();
        }
    }

    private static void ShowMap(StringBuilder s)
    {
        MapStateController map = MapStateController.Instance;
        s.AppendLine("selected: " + map.GetCurrentBuildingId());
        // Locked buildings are skipped, but the printed index is the building's map index, so gaps
        // in the numbering mark locked buildings.
        for (int i = 0; i < map.GetBuildingsCount(); ++i)
        {
            Building building = map.GetBuildingByIdx(i);
            if (building.CurrentState != Building.State.ST_LOCKED)
            {
                s.AppendLine(string.Format("building {0}: {1} level {2} {3} {4}", i, building.CurrentState, building.Level, building.Production, building.ResourceQuantity));
            }
        }
    }

    /// <summary>
    /// The objects that the game shows only by switching them on and off.
    /// </summary>
    private static readonly string[] Switched = { "PlayButtonEffect", "ComboPopupCaptionGood", "ComboPopupCaptionExcellent", "ComboPopupCaptionSuper",
        "ComboEnergyReward", "BuildingConstructWindowProductionIconMoney", "BuildingConstructWindowProductionIconCulture",
        "BuildingConstructWindowProductionIconScience", "BuildingInfoWindowProductionIconMoney", "BuildingInfoWindowProductionIconCulture",
        "BuildingInfoWindowProductionIconScience", "BuildingInfoWindowProductionRateBoostGroup", "BuildingMenuTypeBCrystalsPanel",
        "SoundOnButton", "SoundOffButton", "MusicOnButton", "MusicOffButton", "Shadow", "FX" };

    /// <summary>
    /// What the active objects show, in scene order: switched objects by name, texts (bold, pulsing), pulses,
    /// toggles, bars and locked scrolling; then the volumes and the camera.
    /// </summary>
    private static void ShowScreen(StringBuilder s)
    {
        s.AppendLine("screen:");
        // One pass writes every line an object earns, so a single object can yield several lines:
        // its switched name, its text or pulse, its toggle state, its bar fill and its scroll
        // state.
        foreach (Transform t in UnityEngine.Object.FindObjectsOfType<Transform>())
        {
            GameObject go = t.gameObject;
            if (Array.IndexOf(Switched, go.name) >= 0)
            {
                s.AppendLine(go.name);
            }
            Text text = go.GetComponent<Text>();
            PulseAnimator pulse = go.GetComponent<PulseAnimator>();
            // A pulse counts only when the component is enabled and m_Play is set; the marker
            // joins the text line if there is text, otherwise it gets a line of its own.
            string pulsing = pulse != null && pulse.enabled && pulse.m_Play ? " (pulsing)" : "";
            if (text != null && !string.IsNullOrEmpty(text.text))
            {
                s.AppendLine(string.Format("{0}: {1}{2}{3}", go.name, text.text, text.fontStyle == FontStyle.Bold ? " (bold)" : "", pulsing));
            }
            else if (pulsing != "")
            {
                s.AppendLine(go.name + pulsing);
            }
            if (go.GetComponent<ToggleButton>() != null)
            {
                s.AppendLine(go.name + (go.GetComponent<ToggleButton>().m_Toggled ? ": on" : ": off"));
            }
            if (go.GetComponent<InertProgressBar>() != null)
            {
                // The fill is read from the Image on the same object, to three decimals, so half
                // full prints 0.500.
                s.AppendLine(go.name + ": " + Decimals(go.GetComponent<Image>().fillAmount, 3));
            }
            if (go.GetComponent<ScrollRect>() != null && !go.GetComponent<ScrollRect>().enabled)
            {
                s.AppendLine(go.name + ": scrolling off");
            }
        }
        float sound = 0, music = 0;
        // If several controllers share a type, the last one found sets the volume; a type with
        // none found prints 0.000.
        foreach (AudioVolumeController audio in UnityEngine.Object.FindObjectsOfType<AudioVolumeController>())
        {
            if (audio.m_Type == AudioVolumeController.Type.T_SOUND)
            {
                sound = audio.GetComponent<AudioSource>().volume;
            }
            else
            {
                music = audio.GetComponent<AudioSource>().volume;
            }
        }
        s.AppendLine(string.Format("sound {0} music {1}", Decimals(sound, 3), Decimals(music, 3)));
        // Only the camera's x position is reported, to two decimals.
        s.AppendLine("camera x: " + Decimals(Camera.main.transform.position.x, 2));
    }

    private static string Decimals(float value, int count)
    {
        // Fixed-point text in the invariant culture, so 0.1234 with count 3 gives 0.123 whatever
        // the system locale.
        return value.ToString("F" + count, CultureInfo.InvariantCulture);
    }

    private static int Int(string word)
    {
        // An invariant-culture parse; a word that is not an integer throws FormatException, and
        // Execute does not catch it.
        return int.Parse(word, CultureInfo.InvariantCulture);
    }
}
