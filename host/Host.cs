// The start: plays the engine's part. It builds the scene that the game's scripts look up by name,
// wires the fields that the scene would set, runs frames, and passes on the player's actions, one a
// line from standard input, printing after each one line of what the screen shows.
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.UI;

/// <summary>
/// Stands in for the engine's scene and input. Do turns one text action into a button press, touch
/// or collision and then runs frames, and Screen reads the result back from the UI components it
/// keeps.
/// </summary>
public class Game
{
    /// <summary>
    /// The EventManager on the Manager object; most actions in Do go through it.
    /// </summary>
    public EventManager Events;
    public GameObject Finger;
    /// <summary>
    /// Set by the Application.quitting handler; both Main's read loop and Do's frame loop stop once
    /// it is true.
    /// </summary>
    public bool Quit;

    private readonly GameObject menuCanvas, infoCanvas, statistics, settings, advFailed, startPoint;
    private readonly Menu menu;
    private readonly AdManager ads;
    private readonly Text resultText, infoLives, statisticsLives;
    private readonly Image nextImage;
    /// <summary>
    /// Index is level minus one, so Screen's timers[GV.CurrentEpisode - 1] needs CurrentEpisode
    /// between 1 and 45 while a level or result shows.
    /// </summary>
    private readonly Text[] timers = new Text[45];
    /// <summary>
    /// Index 0 covers levels 16 to 30 and index 1 covers levels 31 to 45, as Open picks them; each
    /// cover's third child, Count, is the text Screen prints.
    /// </summary>
    private static readonly string[] Covers = { "CoverLevels_16-30", "CoverLevels_31-45" };

    public static void Main()
    {
        Game game = new Game();
        // The screen is printed once before any input, so the first line shows the menu that
        // Menu.Start opened.
        Console.WriteLine("> " + game.Screen());
        string line;
        // Ends at end of input or after the game quits, whichever comes first.
        while (!game.Quit && (line = Console.ReadLine()) != null)
        {
            Console.WriteLine(game.Do(line));
        }
    }

    private static GameObject Make(string name, GameObject parent)
    {
        GameObject made = new GameObject(name);
        made.transform.parent = parent?.transform;
        return made;
    }

    /// <summary>
    /// The Text is added before LivesText because LivesText.OnEnable runs at once on an active
    /// object and calls GetComponent&lt;Text&gt;(); in the other order that lookup would find
    /// nothing.
    /// </summary>
    private static Text Lives(GameObject parent)
    {
        GameObject display = Make("Lives", parent);
        Text text = display.AddComponent<Text>();
        display.AddComponent<LivesText>();
        return text;
    }

    public Game()
    {
        // Clears objects, coroutines, time and touches left by an earlier Game in the same
        // process; GV's static values are not touched.
        Engine.Reset();
        Application.quitting += () => Quit = true;

        GameObject camera = Make("Camera", null);
        // Camera.main finds the camera by this tag.
        camera.tag = "MainCamera";
        camera.AddComponent<Camera>();

        GameObject sounds = Make("Sounds", null);
        foreach (string sound in new[] { "LossSound", "TimeUpSound", "WinSound", "StarSound" })
        {
            Make(sound, sounds).AddComponent<AudioSource>();
        }

        GameObject games = Make("Games", null);
        menuCanvas = Make("MenuCanvas", null);
        menuCanvas.AddComponent<Canvas>();
        GameObject buttons = Make("GamesButtons", menuCanvas);
        for (int i = 0; i < 45; i++)
        {
            // Each level object stays inactive until the scripts activate it, so components added
            // below get no Awake or OnEnable yet and their fields, such as CameraColor, are set
            // first.
            GameObject level = Make("Level" + (i + 1), games);
            level.SetActive(false);
            // Red rises and blue falls with the level: i = 0 gives (0, 0.5, 1), i = 44 gives about
            // (0.98, 0.5, 0.02).
            level.AddComponent<CameraBackColor>().CameraColor = new Color(i / 45f, 0.5f, 1 - i / 45f, 1);
            timers[i] = Make("Timer", Make("Button", Make("EndPoint", Make("PointsCanvas", level)))).AddComponent<Text>();
            Make("Wall", level);
            foreach (string pushable in new[] { "Star", "Block" })
            {
                GameObject body = Make(pushable, level);
                body.tag = "NoWall";
                body.AddComponent<Rigidbody2D>();
            }
            Make("Clone", level).tag = "clone";

            GameObject button = Make("LevelButton" + (i + 1), buttons);
            button.AddComponent<Button>();
            // Child order is Number, Lock, Star1, Star2, Star3; Screen counts the enabled images
            // at children 2 to 4 as stars.
            Make("Number", button).AddComponent<Text>().text = "" + (i + 1);
            foreach (string image in new[] { "Lock", "Star1", "Star2", "Star3" })
            {
                Make(image, button).AddComponent<Image>();
            }
        }
        foreach (string cover in Covers)
        {
            GameObject made = Make(cover, menuCanvas);
            made.AddComponent<Image>();
            Make("Lock", made);
            Make("Label", made);
            Make("Count", made).AddComponent<Text>();
        }

        infoCanvas = Make("InfoCanvas", null);
        infoCanvas.AddComponent<Canvas>();
        foreach (string panel in new[] { "ButtonsPanel", "ResultInfoPanel", "StarsPanel" })
        {
            Make(panel, infoCanvas).AddComponent<Animator>();
        }
        resultText = Make("ResultText", infoCanvas).AddComponent<Text>();
        GameObject images = Make("InfoPanelImages", infoCanvas);
        foreach (string image in new[] { "Win", "Wall", "TimeUp", "Multitouch", "NoTouch" })
        {
            Make(image, images).AddComponent<Image>();
        }
        GameObject next = Make("NextButton", infoCanvas);
        nextImage = next.AddComponent<Image>();
        next.AddComponent<Button>();
        infoLives = Lives(infoCanvas);

        Finger = Make("Finger", null);
        Finger.AddComponent<CheckTouches>();
        Finger.AddComponent<ParticleSystem>();
        Finger.AddComponent<Halo>();
        Finger.AddComponent<CircleCollider2D>();
        // Sweep is the Finger's only child, which the hit action reads as GetChild(0).
        Make("Sweep", Finger).AddComponent<BoxCollider2D>();
        startPoint = Make("StartButton", null);
        // The finger starts on the start point at (0, -4), where the start action touches.
        startPoint.transform.position = Finger.transform.position = new Vector3(0, -4, 0);
        startPoint.AddComponent<StartButton>().Finger = Finger;

        statistics = Make("Statistics", null);
        statisticsLives = Lives(statistics);
        advFailed = Make("AdvFailed", statistics);
        advFailed.SetActive(false);
        GameObject pleaseWait = Make("PleaseWait", statistics);
        pleaseWait.SetActive(false);
        settings = Make("Settings", null);

        // The manager's fields are wired before its scripts get Awake and OnEnable, as a scene does.
        GameObject manager = Make("Manager", null);
        // Inactive while its components are added and wired; SetActive(true) then sends Awake and
        // OnEnable to them in the order they were added.
        manager.SetActive(false);
        Events = manager.AddComponent<EventManager>();
        Events.Statistics = statistics;
        Events.Settings = settings;
        ads = manager.AddComponent<AdManager>();
        ads.statistics = statistics;
        ads.AdvFailed = advFailed;
        ads.PleaseWait = pleaseWait;
        manager.AddComponent<CloseAppTimePass>();
        menu = manager.AddComponent<Menu>();
        manager.SetActive(true);
        // The first frame sends Start, and Menu.Start opens the menu.
        Engine.Frame();
    }

    /// <summary>
    /// Checked in this order, so statistics or settings win over a canvas that is still enabled
    /// underneath, and a level shows only when nothing else does.
    /// </summary>
    private string Showing()
    {
        if (statistics.activeSelf) return "statistics";
        if (settings.activeSelf) return "settings";
        if (infoCanvas.GetComponent<Canvas>().enabled) return "result";
        if (menuCanvas.GetComponent<Canvas>().enabled) return "menu";
        return "level " + GV.CurrentEpisode;
    }

    /// <summary>
    /// A level's button takes a click when it is interactable and no cover lies over it.
    /// </summary>
    private bool Open(float level)
    {
        // For 20, i is 20 and the cover is Covers[0]; for 7.5, i == level fails and the level
        // counts as closed; for 15 or less no cover is checked.
        int i = (int)level;
        string cover = i <= 15 ? null : Covers[i <= 30 ? 0 : 1];
        // The range check comes before GetChild, so an index outside 0 to 44 is never looked up.
        return i == level && i >= 1 && i <= 45 && GameObject.Find("GamesButtons").transform.GetChild(i - 1).GetComponent<Button>().interactable
            && (cover == null || !GameObject.Find(cover).GetComponent<Image>().enabled);
    }

    /// <summary>
    /// Does what the scene's button, touch or physics would do for one action, then runs its frames.
    /// Buttons take clicks only where they show; what the scripts refuse leaves the screen as it was.
    /// </summary>
    public string Do(string line)
    {
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // Each argument becomes a number, or NaN if it is not one.
        float[] n = words.Skip(1).Select(w => float.TryParse(w, NumberStyles.Float, CultureInfo.InvariantCulture, out float v) ? v : float.NaN).ToArray();
        string showing = Showing();
        bool idle = !GV.GamesStarts;
        int frames = 1;
        // The key is the word and the argument count: "level 3" gives "level/1", "touch 1 2 3 4"
        // gives "touch/4".
        string action = words.FirstOrDefault() + "/" + n.Length;
        // A non-number argument turns the key empty, so it falls to default; only hit and ad take
        // a word as their argument.
        switch (n.Any(float.IsNaN) && action != "hit/1" && action != "ad/1" ? "" : action)
        {
            case "menu/0":
                if (idle) menu.GoToMenu();
                break;
            case "level/1":
                if (showing == "menu" && Open(n[0])) Events.GoToEpisode((int)n[0]);
                break;
            case "start/0":
                // One touch at the start point, then the timer starts, as a press on the start
                // button would.
                Input.touches = new[] { new Touch { position = new Vector2(startPoint.transform.position.x, startPoint.transform.position.y) } };
                Events.StartTimer();
                break;
            case "touch/2":
            case "touch/4":
                // Arguments are taken in x, y pairs: "touch 1 2 3 4" gives touches at (1, 2) and
                // (3, 4).
                Input.touches = Enumerable.Range(0, n.Length / 2).Select(i => new Touch { position = new Vector2(n[2 * i], n[2 * i + 1]) }).ToArray();
                break;
            case "lift/0":
                Input.touches = new Touch[0];
                break;
            case "hit/1":
                GameObject hit = GameObject.Find(words[1]);
                // Find only sees active objects, and the collision is delivered only while either
                // finger collider is enabled.
                if (hit != null && (Finger.GetComponent<CircleCollider2D>().enabled || Finger.transform.GetChild(0).GetComponent<BoxCollider2D>().enabled))
                {
                    Finger.SendMessage("OnCollisionEnter2D", new Collision2D { gameObject = hit });
                }
                break;
            case "end/0":
                Events.EndTimer();
                break;
            case "next/0":
                if (showing == "result" && nextImage.enabled && nextImage.GetComponent<Button>().interactable) Events.GoToNext();
                break;
            case "retry/0":
                if (showing == "result") Events.Retray();
                break;
            case "stats/0":
                if (showing == "menu") Events.GoToStatistics();
                break;
            case "settings/0":
                if (showing == "menu") Events.GoToSettings();
                break;
            case "ad/0":
            case "ad/1":
                // "ad" ends Finished, "ad skip" Skipped, "ad fail" Failed; any other word is not
                // an action.
                if (n.Length == 1 && words[1] != "skip" && words[1] != "fail") goto default;
                // The outcome is set even when the ad is not shown, and stays for later ads.
                Advertisement.viewerEnds = n.Length == 0 ? ShowResult.Finished : words[1] == "skip" ? ShowResult.Skipped : ShowResult.Failed;
                if (showing == "statistics") ads.ShowAd();
                break;
            case "replay/0":
                if (idle) Events.PlayLast();
                break;
            case "everyplay/0":
                if (idle) Events.ShowEveryplay();
                break;
            case "share/0":
                if (idle) Events.Share();
                break;
            case "wait/1":
                if (n[0] < 0) goto default;
                // Seconds become frames of Engine.Step: "wait 1" runs 50 frames, "wait 0" runs
                // none and just reports the screen.
                frames = (int)Math.Round(n[0] / Engine.Step);
                break;
            default:
                return "not an action: " + line;
        }
        // Stops early if a frame makes the game quit.
        for (int i = 0; i < frames && !Quit; i++)
        {
            Engine.Frame();
        }
        return "> " + Screen();
    }

    /// <summary>
    /// One line of what the screen shows.
    /// </summary>
    public string Screen()
    {
        string showing = Showing();
        string line = showing;
        if (showing.StartsWith("level") || showing == "result")
        {
            line += " | timer " + timers[GV.CurrentEpisode - 1].text;
        }
        if (showing == "result")
        {
            line += " | " + resultText.text + " | next " + (!nextImage.enabled ? "hidden" : nextImage.GetComponent<Button>().interactable ? "open" : "locked");
        }
        // The statistics screen has its own lives text; every other screen reports the one on the
        // info canvas.
        line += " | lives " + (showing == "statistics" ? statisticsLives : infoLives).text;
        if (showing == "menu")
        {
            Transform buttons = GameObject.Find("GamesButtons").transform;
            // Lists each interactable level with its star count, for example " open 1:3 2:0".
            line += " | open" + string.Concat(Enumerable.Range(0, 45).Where(i => buttons.GetChild(i).GetComponent<Button>().interactable)
                .Select(i => " " + (i + 1) + ":" + Enumerable.Range(2, 3).Count(j => buttons.GetChild(i).GetChild(j).GetComponent<Image>().enabled)));
            foreach (string cover in Covers)
            {
                Transform made = GameObject.Find(cover).transform;
                line += made.GetComponent<Image>().enabled ? " | cover " + made.GetChild(2).GetComponent<Text>().text : "";
            }
        }
        // activeInHierarchy, so this appears only while its parent Statistics is active too.
        line += advFailed.activeInHierarchy ? " | ad failed" : "";
        Vector3 finger = Finger.transform.position;
        // The invariant culture keeps the decimal point a dot whatever the machine's locale.
        line += " | finger " + finger.x.ToString(CultureInfo.InvariantCulture) + "," + finger.y.ToString(CultureInfo.InvariantCulture);
        return line + (Everyplay.IsRecording() ? " | recording" : "");
    }
}
