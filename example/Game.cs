/*
 * Builds the mask shop's whole scene in code and then serves as a text-driven host for it.
 * Construction runs between Engine.BeginLoad and EndLoad, wiring serialized fields with
 * Engine.Set, and then runs one frame. Command parses one line and sends it to the UI, QTE,
 * spawner, progression, Wait or Menu, then prints Screen. Wait steps fixed frames and prints
 * Summary whenever it changes. Summary and Screen both treat a component as visible when the
 * product of the CanvasGroup alphas above it is above zero.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using MaskShop;
using TMPro;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Playables;
using UnityEngine.UI;

/// <summary>
/// Does the Unity host's part: loads the scene (built in code, as the Unity scene holds it), runs
/// frames, delivers input and prints the screen as text.
/// </summary>
public class Game
{
    /// <summary>
    /// The UIManager on the root canvas; the intro director's stopped event also calls into it.
    /// </summary>
    public readonly UIManager UI;
    public readonly OgreSpawner Spawner;
    public readonly RequestGenerator Generator;
    public readonly RequestDisplayUI RequestDisplay;
    public readonly QTESystem QTE;
    public readonly ProgressionSystem Progression;
    public readonly Transform ShopPosition;
    /// <summary>
    /// Kept only so that Screen can print their anchor ranges beside the timing bar.
    /// </summary>
    readonly Image perfectZone, goodZone;
    /// <summary>
    /// Kept so that Summary can list the panel's non-empty texts.
    /// </summary>
    readonly GameObject qtePanel;

    /// <param name="ogrePrefab">The ogre prefab; by default, one with OgreBehavior.</param>
    public Game(GameObject ogrePrefab = null)
    {
        // Objects built between BeginLoad and EndLoad wake only at EndLoad, so every Engine.Set
        // below fills its fields before any Awake reads them. BeginLoad also destroys the root
        // objects of any earlier scene, so a second Game replaces the first.
        Engine.BeginLoad();
        // Gets no fields here; it sets GameManager.Instance itself when it wakes.
        new GameObject("GameManager").AddComponent<GameManager>();

        var canvas = Ui("Canvas", null);
        UI = canvas.AddComponent<UIManager>();
        // Group adds a label child when given text, so a visible screen also prints a line of
        // text.
        var studio = Group("StudioSplash", canvas, "A studio production");
        var ggj = Group("GGJSplash", canvas, "Made at the Global Game Jam");
        var title = Group("TitleScreen", canvas);
        var logo = Text("Logo", title.gameObject, "MASK SHOP").transform;
        var pressAnyKey = Group("PressAnyKey", title.gameObject, "Press any key");
        var menu = Group("MainMenu", canvas, "[Start]");
        var intro = Group("IntroSequence", canvas, "Deep in the swamp, a mask shop opens its doors...");
        var hud = Group("HUD", canvas, "Mask Shop - open");
        var transition = Group("TransitionPanel", canvas);
        var introDirector = Director("IntroDirector", 3);
        // Once the intro's 3 s director stops, the UI moves from the intro into the game.
        introDirector.stopped += _ => UI.FinishIntroAndStartGame();
        // Engine.Set takes name and value pairs; a misspelled field name throws ArgumentException
        // here, during construction.
        Engine.Set(UI, "globalTransitionPanel", transition, "dorteDexSplashScreen", studio, "ggjSplashScreen", ggj,
            "initialScreen", title, "mainMenuCanvas", menu, "inGameHUD", hud, "introSequenceCanvas", intro,
            "introDirector", introDirector, "menuDirector", Director("MenuDirector", 10),
            "mainScreenDirector", Director("TitleDirector", 10), "logoTransform", logo, "pressAnyKeyText", pressAnyKey,
            "introCamera", VirtualCamera("IntroCamera"), "mainMenuCamera", VirtualCamera("MenuCamera"), "gameCamera", VirtualCamera("GameCamera"));

        // The spawn point is at x = -3; Screen prints each ogre's position, so its place relative
        // to this point can be read off.
        var spawnPosition = new GameObject("SpawnPosition").transform;
        spawnPosition.position = new Vector3(-3, 0, 0);
        ShopPosition = new GameObject("ShopPosition").transform;
        Generator = ScriptableObject.CreateInstance<RequestGenerator>();
        // The option names go unchanged into RequestGenerator's sentence, e.g. "que exprese
        // furia".
        Engine.Set(Generator, "moods", Options("furia", "alegría", "tristeza"), "palettes", Options("atardecer", "océano", "bosque"),
            "textures", Options("madera", "piedra", "metal"), "gimmicks", Options("cuernos", "colmillos", "plumas"));
        // A caller's prefab is used as given, with no OgreBehavior added and no generator set;
        // only the default prefab gets both.
        if (ogrePrefab == null)
        {
            // Prefab keeps it out of the scene, so it never updates and FindObjectsOfType never
            // finds it; only spawned copies show up as ogres.
            ogrePrefab = Engine.Prefab("Ogre");
            Engine.Set(ogrePrefab.AddComponent<OgreBehavior>(), "requestGenerator", Generator);
        }
        Spawner = Engine.Set(new GameObject("OgreSpawner").AddComponent<OgreSpawner>(), "ogrePrefab", ogrePrefab,
            "spawnPosition", spawnPosition, "shopPosition", ShopPosition, "requestGenerator", Generator);

        var gameUi = Ui("GameUI", null);
        var requests = Ui("RequestUI", gameUi);
        var panel = Ui("RequestPanel", requests);
        // Set returns its target, so the component is wired and stored in one step.
        RequestDisplay = Engine.Set(requests.AddComponent<RequestDisplayUI>(), "requestPanel", panel,
            "ogreNameText", Text("OgreName", panel), "requestText", Text("RequestText", panel),
            "continueIndicator", Text("Continue", panel, "[continue]").gameObject);

        qtePanel = Ui("QTEPanel", gameUi);
        var prompt = Ui("ReactionPrompt", qtePanel);
        perfectZone = Ui("PerfectZone", qtePanel).AddComponent<Image>();
        goodZone = Ui("GoodZone", qtePanel).AddComponent<Image>();
        // The QTEConfiguration is a fresh instance with none of its fields set.
        QTE = Engine.Set(new GameObject("QTESystem").AddComponent<QTESystem>(), "qtePanel", qtePanel,
            "timingBar", Ui("TimingBar", qtePanel).AddComponent<Slider>(), "perfectZone", perfectZone,
            "goodZone", goodZone, "barFill", Ui("BarFill", qtePanel).AddComponent<Image>(),
            "instructionText", Text("Instruction", qtePanel), "resultText", Text("Result", qtePanel),
            "reactionPrompt", prompt, "reactionText", Text("ReactionText", prompt),
            "qteConfig", ScriptableObject.CreateInstance<QTEConfiguration>());
        // PlayerInput's part: the QTE action's performed event calls OnQTEAction.
        var qteAction = new InputAction("QTEAction", "<Keyboard>/space");
        // The three bindings are the controls that Engine.Press maps from "space", "click" and
        // "south".
        qteAction.AddBinding("<Mouse>/leftButton");
        qteAction.AddBinding("<Gamepad>/buttonSouth");
        qteAction.performed += QTE.OnQTEAction;
        // Engine.Frame fires only enabled actions, so without this line no press would reach the
        // QTE.
        qteAction.Enable();

        // The same list instances go to ProgressionSystem and to the selectors, so a mold unlocked
        // through Progression also appears in its selector's list.
        var molds = new List<MaskMold> { Mold("Round", 1), Mold("Horned", 2), Mold("Tusked", 3) };
        var decorations = new List<DecorationItem> { Decoration("Feathers", 1), Decoration("War paint", 2), Decoration("Bones", 3) };
        Progression = Engine.Set(new GameObject("ProgressionSystem").AddComponent<ProgressionSystem>(),
            "allMolds", molds, "allDecorations", decorations,
            "moldSelector", Engine.Set(Ui("MoldSelector", gameUi).AddComponent<MaskMoldSelector>(),
                "molds", molds, "moldListText", Text("MoldList", gameUi)),
            "decorationSelector", Engine.Set(Ui("DecorationSelector", gameUi).AddComponent<DecorationSelector>(),
                "decorations", decorations, "decorationListText", Text("DecorationList", gameUi)));

        // EndLoad wakes everything; this first Frame then runs every Start.
        Engine.EndLoad();
        // The first frame runs Start, so the first screen is the studio splash.
        Engine.Frame();
    }

    static GameObject Ui(string name, GameObject parent)
    {
        var go = new GameObject(name, typeof(RectTransform));
        // With a null parent, parent?.transform is null and the object stays a root.
        go.transform.SetParent(parent?.transform);
        return go;
    }

    /// <summary>
    /// The default text is empty, so Summary leaves such labels out until the game writes to them.
    /// </summary>
    static TextMeshProUGUI Text(string name, GameObject parent, string text = "")
    {
        var label = Ui(name, parent).AddComponent<TextMeshProUGUI>();
        label.text = text;
        return label;
    }

    static CanvasGroup Group(string name, GameObject parent, string text = null)
    {
        var go = Ui(name, parent);
        if (text != null) Text(name + "Text", go, text);
        return go.AddComponent<CanvasGroup>();
    }

    /// <summary>
    /// The director is only created here; it counts toward its duration only after something calls
    /// Play.
    /// </summary>
    static PlayableDirector Director(string name, double duration)
    {
        var director = new GameObject(name).AddComponent<PlayableDirector>();
        director.duration = duration;
        return director;
    }

    static CinemachineCamera VirtualCamera(string name) => new GameObject(name).AddComponent<CinemachineCamera>();

    static List<MaskParameter> Options(params string[] names) =>
        names.Select(n => Engine.Set(new MaskParameter(), "parameterName", n)).ToList();

    static MaskMold Mold(string name, int level) =>
        Engine.Set(ScriptableObject.CreateInstance<MaskMold>(), "moldName", name, "requiredLevel", level);

    static DecorationItem Decoration(string name, int level) =>
        Engine.Set(ScriptableObject.CreateInstance<DecorationItem>(), "decorationName", name, "requiredLevel", level);

    /// <summary>Runs one command (see README) and prints the screen.</summary>
    public void Command(string line)
    {
        // Empty entries are dropped, so extra spaces are harmless and a blank line does nothing,
        // not even print.
        var args = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (args.Length == 0) return;
        try
        {
            switch (args[0])
            {
                // Invariant culture makes "." the decimal point; "wait 1.5" runs 90 frames.
                case "wait": Wait(float.Parse(args[1], CultureInfo.InvariantCulture)); break;
                // The first frame delivers the press and clears it; the second lets whatever the
                // press started run one more frame, such as a coroutine resuming after a plain
                // yield.
                case "press": Engine.Press(args[1]); Engine.Frame(); Engine.Frame(); break;
                case "start": UI.StartGame(); break;
                case "menu": Menu(string.Join(' ', args.Skip(1))); break;
                case "qte":
                    // "qte timing 2" starts a timing bar at difficulty 2; with no number the
                    // difficulty is 1; any other type throws FormatException, handled below.
                    QTE.StartQTE(args[1] == "timing" ? QTEType.TimingBar : args[1] == "reaction" ? QTEType.ReactionTime : throw new FormatException(),
                        args.Length > 2 ? float.Parse(args[2], CultureInfo.InvariantCulture) : 1f);
                    break;
                case "deliver":
                    var ogre = Spawner.GetCurrentOgre();
                    // The Unity truth test is false for a missing or destroyed ogre; the screen is
                    // still printed afterwards.
                    if (ogre) ogre.GetComponent<OgreBehavior>().CompleteRequest();
                    else Console.WriteLine("no ogre in the shop");
                    break;
                case "award":
                    // The rank is parsed ignoring case, so "award s all" grants rank S with the
                    // all-parameters bonus; an unknown rank throws ArgumentException.
                    Progression.AwardXP(new MaskEvaluation
                    {
                        rank = Enum.Parse<MaskRank>(args[1], true),
                        earnedAllParametersBonus = args.Contains("all"),
                        earnedAllPerfectBonus = args.Contains("perfect")
                    });
                    break;
                default: throw new FormatException();
            }
        }
        catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException)
        {
            // A missing argument surfaces as IndexOutOfRangeException. This return skips the
            // screen print; exceptions of other types propagate out of Command.
            Console.WriteLine($"not understood: {line} (commands: wait SECONDS, press KEY, start, menu NAME, qte timing|reaction [DIFF], deliver, award RANK [all] [perfect], quit)");
            return;
        }
        Console.Write(Screen());
    }

    /// <summary>Runs that much game time, telling each change of the visible screens on the way.</summary>
    public void Wait(float seconds)
    {
        // The seconds are rounded to whole frames: 1.5 s at 1/60 s gives 90, while 0.005 s rounds
        // to 0 and runs nothing.
        string last = Summary();
        for (int frames = (int)Math.Round(seconds / Engine.Step); frames > 0; frames--)
        {
            Engine.Frame();
            string now = Summary();
            // Only changes are printed, each with the game time of the frame that caused it.
            if (now != last) Console.WriteLine($"  [t={Time.time:F2}] {now}");
            last = now;
        }
    }

    /// <summary>A [ContextMenu] command of the scene's components.</summary>
    public void Menu(string name)
    {
        // Every scene MonoBehaviour is searched, non-public methods included, for an exact,
        // case-sensitive menu-item match. The first match in search order runs; no match throws
        // ArgumentException, which Command reports.
        foreach (var component in UnityEngine.Object.FindObjectsOfType<MonoBehaviour>())
            foreach (var method in component.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                if (method.GetCustomAttribute<ContextMenu>()?.menuItem == name)
                {
                    method.Invoke(component, null);
                    return;
                }
        throw new ArgumentException(name);
    }

    /// <summary>
    /// The alphas multiply up the parent chain: 0.5 under 0.4 gives 0.2, and any ancestor at 0
    /// hides the component.
    /// </summary>
    static float Alpha(Component c)
    {
        float alpha = 1f;
        for (var t = c.transform; t != null; t = t.parent)
            alpha *= t.GetComponent<CanvasGroup>()?.alpha ?? 1f;
        return alpha;
    }

    static IEnumerable<T> Visible<T>() where T : Component =>
        UnityEngine.Object.FindObjectsOfType<T>().Where(c => Alpha(c) > 0f);

    /// <summary>
    /// The camera with the highest Priority is live; OrderByDescending is stable, so a tie goes to
    /// the first one found; with no cameras the result is null.
    /// </summary>
    static string LiveCamera() =>
        UnityEngine.Object.FindObjectsOfType<CinemachineCamera>().OrderByDescending(c => c.Priority).FirstOrDefault()?.name;

    /// <summary>
    /// A generated request takes precedence over arrival in the order of these checks.
    /// </summary>
    static string OgreState(OgreBehavior ogre) =>
        ogre.HasGeneratedRequest() ? "waiting for its mask" : ogre.HasArrived() ? "at the counter" : "walking in";

    /// <summary>The visible screens, the live camera, the ogres and the QTE's texts: what a change line tells.</summary>
    public string Summary() =>
        string.Join(", ", Visible<CanvasGroup>().Select(g => g.name)) + " | camera " + LiveCamera() +
        string.Concat(UnityEngine.Object.FindObjectsOfType<OgreBehavior>().Select(o => " | ogre " + OgreState(o))) +
        string.Concat(qtePanel.GetComponentsInChildren<TextMeshProUGUI>().Where(t => t.text != "").Select(t => " | " + t.text));

    /// <summary>The screen as text: what is visible, the timing bar, directors, ogres and the live camera.</summary>
    public string Screen()
    {
        var screen = new StringBuilder($"--- t={Time.time:F2}s ---\n");
        foreach (var group in Visible<CanvasGroup>())
            screen.Append($"  [{group.name}] alpha {group.alpha:F2}\n");
        foreach (var label in Visible<TextMeshProUGUI>())
        {
            // Rich text as it renders: fully transparent spans take no visible room, tags vanish.
            string text = Regex.Replace(Regex.Replace(label.text, "<color=#[0-9A-Fa-f]{6}00>.*?</color>", ""), "<[^>]+>", "");
            // The label is skipped when only tags or fully transparent spans remain;
            // "<color=#FF000000>x</color>ok" prints as "ok".
            if (text.Length > 0) screen.Append($"  {label.name}: {text}\n");
        }
        // Every visible slider is printed with the QTE's two zones.
        foreach (var bar in Visible<Slider>())
            screen.Append($"  timing bar {bar.value:F2} (perfect {Zone(perfectZone)}, good {Zone(goodZone)})\n");
        // Only playing directors are listed, with elapsed and total seconds.
        foreach (var director in UnityEngine.Object.FindObjectsOfType<PlayableDirector>().Where(d => d.state == PlayState.Playing))
            screen.Append($"  playing {director.name} ({director.time:F1}/{director.duration:F0}s)\n");
        foreach (var ogre in UnityEngine.Object.FindObjectsOfType<OgreBehavior>())
            screen.Append($"  {ogre.name} at {ogre.transform.position}, {OgreState(ogre)}\n");
        screen.Append($"  camera: {LiveCamera()}\n");
        return screen.ToString();
    }

    /// <summary>
    /// Prints the zone's horizontal anchor range as min-max.
    /// </summary>
    static string Zone(Image zone) => $"{zone.rectTransform.anchorMin.x:F2}-{zone.rectTransform.anchorMax.x:F2}";
}
