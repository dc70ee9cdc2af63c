/*
 * Drives the game headlessly from text commands. The constructor registers a builder for each of
 * four scenes with the static Host, subscribes to its log and scene events and starts on Game.
 * Execute parses one command, sets an axis, presses a button or clicks one, and Run advances the
 * host in fixed 0.02 second frames, printing the action-panel message whenever it changes. Game
 * points at the current GameScene only while the Game scene is loaded, because each result scene's
 * builder clears it. Look prints either a result scene's texts or the Game scene's UI, rooms,
 * characters, camera and gizmos.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The host's part: registers the scenes, steps frames at a fixed deltaTime, turns commands into
/// input and prints what the screen shows.
/// </summary>
public sealed class Session : IDisposable
{
    /// <summary>
    /// At 0.02 seconds a frame, one second of game time is 50 steps.
    /// </summary>
    public const float FrameTime = 0.02f;

    private readonly TextWriter m_Output;
    /// <summary>
    /// The last message Run saw on the panel, or null while the panel is hidden; it lets Run print
    /// only changes.
    /// </summary>
    private string m_ShownMessage;

    /// <summary>
    /// The loaded Game scene, or null on a result scene.
    /// </summary>
    public GameScene Game { get; private set; }

    /// <summary>
    /// The message the action panel shows, or null when it is hidden or on a result scene.
    /// </summary>
    public string Panel
    {
        // Visibility is read from the parent of the background, the Action Panel node, not from
        // the image itself.
        get { return (Game != null && Game.Gameplay.ActionPanel.BackgroundImage.transform.parent.gameObject.activeSelf) ? Game.Gameplay.ActionPanel.MessageText.text : null; }
    }

    public Session(TextWriter Output, int? Seed)
    {
        m_Output = Output;
        // Random's state is set here only when a seed is given.
        if (Seed.HasValue)
        {
            UnityEngine.Random.InitState(Seed.Value);
        }

        Host.RegisterScene("Game", () => Game = GameScene.Build());
        Host.RegisterScene("Success", () => BuildResult("Mission accomplished: the artifact is out of the station."));
        Host.RegisterScene("Game Over", () => BuildResult("Game over: the station did not keep the team alive."));
        Host.RegisterScene("Aborted", () => BuildResult("Mission aborted."));
        // The handlers are attached before Start, so the first scene's load and any log written
        // while building it are printed.
        Host.Logged += OnLogged;
        Host.SceneLoaded += OnSceneLoaded;
        Host.Start("Game");
    }

    public void Dispose()
    {
        Host.Logged -= OnLogged;
        Host.SceneLoaded -= OnSceneLoaded;
    }

    /// <summary>
    /// Runs one command line.
    /// </summary>
    public void Execute(string Line)
    {
        // Runs of spaces collapse. An empty line gives an empty command, which matches no branch
        // and prints nothing.
        string[] Words = Line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // Words that are not numbers become NaN, so Numbers keeps one entry per word;
        // InvariantCulture makes 0.5 parse the same under every locale.
        float[] Numbers = Words.Skip(1).Select(Word => float.TryParse(Word, NumberStyles.Float, CultureInfo.InvariantCulture, out float Number) ? Number : float.NaN).ToArray();
        string Command = Words.Length == 0 ? "" : Words[0];
        // For example, walk -1 0.5 gives Valued true and holds Horizontal at -1 for 25 frames.
        bool Valued = Numbers.Length == 2 && !Numbers.Any(float.IsNaN);

        if ((Command == "walk" || Command == "zoom" || Command == "scroll") && Valued)
        {
            string Axis = Command == "walk" ? "Horizontal" : (Command == "zoom" ? "Vertical" : "Mouse ScrollWheel");
            Host.SetAxis(Axis, Numbers[0]);
            Run(Numbers[1]);
            // The axis is put back to 0 so it does not carry into later commands.
            Host.SetAxis(Axis, 0f);
        }
        else if (Command == "wait" && Numbers.Length == 1 && !float.IsNaN(Numbers[0]))
        {
            Run(Numbers[0]);
        }
        else if (Command == "action" && Words.Length == 1)
        {
            Host.PressButton("Action #1");
            // One frame is stepped because a press counts only in the frame that follows it.
            Run(FrameTime);
        }
        else if (Command == "click" && Words.Length > 1)
        {
            // The name is cut from the trimmed line, not taken from Words, so names with spaces
            // work: click Play again finds the button object named Play again.
            string Name = Line.Trim().Substring(Command.Length).Trim();
            Button Button = UnityEngine.Object.FindObjectsOfType<Button>().FirstOrDefault(Candidate => Candidate.name == Name);
            if (Button == null)
            {
                Print("No button named " + Name);
                return;
            }
            // The listeners are called directly, then one frame runs so their effects show.
            Button.onClick.Invoke();
            Run(FrameTime);
        }
        else if (Command == "look" && Words.Length == 1)
        {
            Look();
        }
        else if (Command.Length > 0)
        {
            Print("Unknown command: " + Line.Trim());
        }
    }

    private void Run(float Seconds)
    {
        // The count is Seconds / 0.02 rounded, and at least 1: wait 1 runs 50 frames, and wait
        // 0.01 still runs one. The loop also ends as soon as a quit is requested.
        for (int Frame = 0, Count = Math.Max(1, (int)Math.Round(Seconds / FrameTime)); Frame < Count && !Host.QuitRequested; Frame++)
        {
            Host.Step(FrameTime);
            string Shown = Panel;
            // Hiding the panel prints nothing but stores null, so the same message is printed
            // again when it is shown again.
            if (Shown != m_ShownMessage && Shown != null)
            {
                Print("[panel] " + Shown);
            }
            m_ShownMessage = Shown;
        }
        if (Host.QuitRequested)
        {
            Print("== Quit ==");
        }
    }

    private void Look()
    {
        Print("Scene: " + Host.ActiveScene);
        if (Game == null)
        {
            // On a result scene only texts are listed, each tagged Button when its parent carries
            // a Button, as ResultButton's labels do.
            foreach (Text Text in UnityEngine.Object.FindObjectsOfType<Text>())
            {
                Print((Text.transform.parent.GetComponent<Button>() != null ? "Button: " : "Text: ") + Text.text);
            }
            return;
        }

        Gameplay Gameplay = Game.Gameplay;
        RoomGridManager Grid = Gameplay.RoomGrid;
        Print("Status: " + Gameplay.StatusBarText.text);
        foreach (GaugeController Gauge in Gameplay.ResourceGaugePanel.GetComponentsInChildren<GaugeController>().Concat(Gameplay.ExplorerTeamPanel.GetComponentsInChildren<GaugeController>()))
        {
            // The printed level is the y scale of LevelScaleNode, and the warning shows as shown
            // when any of the gauge's icons is active.
            Print(string.Format("Gauge {0}: {1} level {2:0.00} label {3} warning {4}", Gauge.LabelTexts[0].text, Gauge.ValueTexts[0].text, Gauge.LevelScaleNode.localScale.y, Gauge.LabelTexts[0].color, Gauge.WarningIcons.Any(Icon => Icon.gameObject.activeSelf) ? "shown" : "hidden"));
        }
        if (m_ShownMessage != null)
        {
            Print("Panel: " + m_ShownMessage);
        }
        Print("Mission: " + Gameplay.CurrentMissionState);

        foreach (RoomController Room in Grid.Rooms)
        {
            // Passing true also includes doors on inactive objects.
            string Doors = string.Join(", ", Room.GetComponentsInChildren<DoorController>(true).Select(Door => Door.Direction + (Door.IsOpened ? " opened" : " closed")));
            Print(string.Format("Room {0} {1} [{2}] {3}{4}; doors: {5}; machine {6} {7}", Grid.GetRoomGridPosition(Room), Room.name, Room.ConnectionType,
                Room.IsDiscovered ? "discovered" : "hidden", Room.IsActivated ? ", activated" : "", Doors, Room.Machine.Data.ShortName, Room.Machine.IsActivated ? "on" : "off"));
        }

        foreach (AnyCharacterController Character in UnityEngine.Object.FindObjectsOfType<AnyCharacterController>())
        {
            // Only the player is built with a SensorEmitter, which is how it is told apart here.
            Print(string.Format("{0} at {1} in room {2}", Character.GetComponent<SensorEmitter>() != null ? "Player" : "Explorer", Character.transform.position, Grid.GetRoomGridPosition(Character.transform.position)));
        }
        Print(string.Format("Camera at {0} zoom {1:0.00}", Gameplay.PlayerCamera.transform.position, Gameplay.PlayerCamera.Zoom));
        foreach (GizmoDraw Shape in Host.DrawGizmos())
        {
            Print("Trail: " + Shape);
        }
    }

    private void BuildResult(string Outcome)
    {
        // Game is cleared first, so Panel and Look treat this as a result scene.
        Game = null;
        Transform Canvas = new GameObject("Canvas", typeof(RectTransform)).transform;
        GameScene.Graphic<Text>("Outcome", Canvas, new Vector3(0f, 100f, 0f), new Rect(-300f, -20f, 600f, 40f)).text = Outcome;

        SceneLoader Loader = ResultButton("Play again", Canvas, new Vector3(-100f, -100f, 0f)).gameObject.AddComponent<SceneLoader>();
        Loader.SceneName = "Game";
        Loader.IsAutomatic = true;
        Loader.AutomaticTimeout = 10f;
        Loader.GetComponent<Button>().onClick.AddListener(Loader.Execute);

        ApplicationQuit Quit = ResultButton("Quit", Canvas, new Vector3(100f, -100f, 0f)).gameObject.AddComponent<ApplicationQuit>();
        Quit.GetComponent<Button>().onClick.AddListener(Quit.Execute);
    }

    private static Button ResultButton(string Name, Transform Canvas, Vector3 Position)
    {
        Button Button = GameScene.Graphic<Image>(Name, Canvas, Position, new Rect(-80f, -20f, 160f, 40f)).gameObject.AddComponent<Button>();
        // The label is a child of the button object, which is what Look checks when it tags the
        // text as a button.
        GameScene.Graphic<Text>("Label", Button.transform, Vector3.zero, new Rect(-70f, -15f, 140f, 30f)).text = Name;
        return Button;
    }

    private void OnLogged(string Message) { Print("[log] " + Message); }

    private void OnSceneLoaded(string Name)
    {
        // Cleared so that a message from the old scene is not taken as already shown in the new
        // one.
        m_ShownMessage = null;
        Print("== Scene: " + Name + " ==");
    }

    private void Print(string Line) { m_Output.WriteLine(Line); }
}
