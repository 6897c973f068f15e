// The start: a console host doing the engine's part for the game. It builds the menu (build index 0)
// and the level (1) in code, with named blank placeholders for art and sound, runs the frame loop
// and takes typed commands, one a line.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using TMPro;
using Unity.AI.Navigation;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Audio;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Runs the game from typed commands. Each scene fills the static tables below with that scene's
/// own buttons and sliders, and a command can only reach what the current scene has put there.
/// </summary>
public static class Game
{
    const string Help = "commands: wait N, point X Y, press, release, move X Y, key escape, click NAME, slider NAME V, dropdown A B, show";
    /// <summary>
    /// Maps a command name to the handler of a button in the current scene. Scene clears it, so a
    /// name from the previous scene stops working after a load.
    /// </summary>
    static readonly Dictionary<string, Action> buttons = new Dictionary<string, Action>();
    /// <summary>
    /// Each slider is kept with the manager method its value goes to. The "slider" command sets the
    /// value and then calls that method itself.
    /// </summary>
    static readonly Dictionary<string, (Slider slider, Action<float> handler)> sliders = new Dictionary<string, (Slider, Action<float>)>();
    /// <summary>
    /// The menu's two dropdowns: 0 has no placeholder and 1 has one. Only Menu assigns this array.
    /// </summary>
    static TMP_Dropdown[] dropdowns;
    /// <summary>
    /// Created by each Boot. Commands write into these actions directly, and the scripts read them
    /// through InputActionReference.
    /// </summary>
    static InputAction pointer, attack, move;
    static AudioMixer mixer;
    /// <summary>
    /// The second AudioSource on the current scene's AudioManager. Sound replaces it for each
    /// scene, and Show reports its clip.
    /// </summary>
    static AudioSource music;
    public static SoundsSO sounds;

    public static void Main()
    {
        Boot();
        string line;
        // The loop ends at the end of input, where ReadLine gives null, or once a command leaves
        // Engine.quit set.
        while ((line = Console.ReadLine()) != null && Run(line)) { }
    }

    /// <summary>A new run: the input actions and the shared assets, then the menu and its first frame.</summary>
    public static void Boot()
    {
        // Reset comes first, so a second Boot in the same process starts with the same prefs, time
        // scale and random seed as the first.
        Engine.Reset();
        pointer = new InputAction("Player/MousePosition");
        attack = new InputAction("Player/Attack");
        move = new InputAction("Player/Move");
        // A fresh asset holding only the three actions replaces any asset from an earlier Boot.
        InputSystem.actions = ScriptableObject.CreateInstance<InputActionAsset>();
        InputSystem.actions.actions.AddRange(new[] { pointer, attack, move });

        mixer = new AudioMixer { name = "Mixer" };
        var musicGroup = new AudioMixerGroup { name = "Music" };
        var sfxGroup = new AudioMixerGroup { name = "SFX" };
        // Builds a list of named placeholder clips that all go to one mixer group at one volume.
        SoundList List(AudioMixerGroup group, float volume, params string[] clips) =>
            new SoundList { sounds = clips.Select(AudioClip.Placeholder).ToArray(), mixer = group, volume = volume };
        sounds = ScriptableObject.CreateInstance<SoundsSO>();
        sounds.sounds = new[] { List(sfxGroup, 0.8f, "click-1", "click-2") };
        // The music lists follow the build indexes: 0 is the menu theme and 1 is the gameplay
        // theme.
        sounds.music = new[] { List(musicGroup, 1f, "menu-theme"), List(musicGroup, 1f, "gameplay-theme") };

        // Builders are lambdas, so each Load, a restart included, builds the scene again from
        // fresh objects.
        Engine.sceneBuilders[0] = () => Scene(Menu);
        Engine.sceneBuilders[1] = () => Scene(Level);
        Engine.Load(0);
        // Load has run Awake and OnEnable. This frame then runs Start and the first Update, so the
        // first "show" sees a started menu.
        Engine.Frame();
    }

    /// <summary>Runs one typed command; false once the game has quit.</summary>
    public static bool Run(string line)
    {
        // Runs of spaces count as one, so "wait   3" still works. An empty line gives no words,
        // FirstOrDefault returns null, and the null case does nothing.
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // Parses word i with the invariant culture, so "1.5" reads the same in any locale. A
        // missing or non-numeric word throws FormatException, which the catch below turns into the
        // help line.
        float Number(int i) => i < words.Length && float.TryParse(words[i], NumberStyles.Float, CultureInfo.InvariantCulture, out float value)
            ? value : throw new FormatException();
        // The second word must be one of the known names, compared with exact case. Otherwise
        // FormatException is thrown.
        string Name(IEnumerable<string> known) => words.Length > 1 && known.Contains(words[1]) ? words[1] : throw new FormatException();
        try
        {
            switch (words.FirstOrDefault())
            {
                // The count is truncated by the int cast, so "wait 2.9" runs 2 frames, and zero or
                // a negative number runs none. The loop stops early if a frame sets quit.
                case "wait": for (int i = 0, frames = (int)Number(1); i < frames && !Engine.quit; i++) Engine.Frame(); break;
                case "point": pointer.Set(new Vector2(Number(1), Number(2))); break;
                case "press": attack.Press(true); break;
                case "release": attack.Press(false); break;
                case "move": move.Set(new Vector2(Number(1), Number(2))); break;
                // Only "escape" gets through Name, and Enum.Parse ignoring case turns it into
                // KeyCode.Escape. The key is marked down for the next frame: at frameCount 10 it
                // counts as down in frame 11, the frame the next Frame call runs.
                case "key": Input.downFrame[Enum.Parse<KeyCode>(Name(new[] { "escape" }), true)] = Time.frameCount + 1; break;
                // The handler gets slider.value as read back after the assignment, not the typed
                // number itself.
                case "slider": var (slider, handler) = sliders[Name(sliders.Keys)]; slider.value = Number(2); handler(slider.value); break;
                // Each statement runs before the next is evaluated. With only one number given,
                // the first dropdown has already changed when the missing second number raises the
                // error.
                case "dropdown": dropdowns[0].value = (int)Number(1); dropdowns[1].value = (int)Number(2); break;
                case "show": Console.Write(Show()); break;
                case "click":
                    // A button acts inside a frame, as the UI's event system does.
                    buttons[Name(buttons.Keys)]();
                    Engine.Frame();
                    break;
                case null: break;
                default: throw new FormatException();
            }
        }
        catch (FormatException)
        {
            Console.WriteLine($"not understood: {line} ({Help}; buttons here: {string.Join(", ", buttons.Keys)}; sliders: {string.Join(", ", sliders.Keys)})");
        }
        // Returns false once a script has set Engine.quit, and that ends the loop in Main.
        return !Engine.quit;
    }

    /// <summary>The screen as text: the scene, time, music and mixer, then every active object.</summary>
    public static string Show()
    {
        var screen = new StringWriter();
        // Prints "unset" when GetFloat returns false for the named parameter. Otherwise prints the
        // value with two decimals.
        string Decibels(string name) => mixer.GetFloat(name, out float value) ? value.ToString("0.00", CultureInfo.InvariantCulture) : "unset";
        screen.WriteLine($"scene {SceneManager.GetActiveScene().buildIndex}, timeScale {Time.timeScale}, music {(music && music.isPlaying ? music.clip.name : "none")}, " +
            $"mixer master {Decibels("MasterVolume")} dB, music {Decibels("MusicVolume")} dB, sfx {Decibels("SFXVolume")} dB");
        // Lists only objects active in the hierarchy, in the order they were created.
        foreach (var go in Engine.objects.Where(o => o.activeInHierarchy))
        {
            Vector3 p = go.transform.position;
            Quaternion q = go.transform.rotation;
            // A rotation about z alone is (0, 0, sin(θ/2), cos(θ/2)), so twice atan2(z, w) gives θ
            // back. Adding 360 and taking % 360 maps the result into 0 to 360. For -90°: z =
            // -0.707, w = 0.707, atan2 = -45°, doubled -90°, +360 gives 270°.
            float angle = (2f * Mathf.Atan2(q.z, q.w) * Mathf.Rad2Deg + 360f) % 360f;
            screen.Write(string.Format(CultureInfo.InvariantCulture, "{0} ({1:0.00}, {2:0.00}) {3:0}°", go.name, p.x, p.y, angle));
            var renderer = go.GetComponent<SpriteRenderer>();
            // A disabled renderer reads "hidden" whatever sprite it holds.
            if (renderer) screen.Write(renderer.enabled ? $" sprite {(renderer.sprite ? renderer.sprite.name : "none")}" : " sprite hidden");
            var image = go.GetComponent<Image>();
            if (image) screen.Write($" image {(image.sprite ? image.sprite.name : "none")}");
            var text = go.GetComponent<TMP_Text>();
            // Newlines are escaped so each object stays on one line. Null text prints as empty
            // quotes.
            if (text) screen.Write($" text \"{text.text?.Replace("\n", "\\n")}\"");
            var slider = go.GetComponent<Slider>();
            if (slider) screen.Write(string.Format(CultureInfo.InvariantCulture, " slider {0:0.00}", slider.value));
            screen.WriteLine();
        }
        return screen.ToString();
    }

    /// <summary>
    /// Parents the object first, then sets x and y at z 0, then sets the active flag. During a
    /// build Engine.Refresh returns at once, so SetActive there only records the flag.
    /// </summary>
    static GameObject Obj(string name, float x = 0f, float y = 0f, GameObject parent = null, bool active = true)
    {
        var go = new GameObject(name);
        if (parent) go.transform.SetParent(parent.transform);
        go.transform.position = new Vector3(x, y, 0f);
        go.SetActive(active);
        return go;
    }

    /// <summary>
    /// Adds the component, then Engine.Set assigns fields from name/value pairs. A name with no
    /// matching field makes GetField return null and throws NullReferenceException. During a build
    /// no Awake has run yet, so scripts already see these fields in Awake.
    /// </summary>
    static T Add<T>(GameObject go, params object[] fields) where T : Component, new() => Engine.Set(go.AddComponent<T>(), fields);
    /// <summary>
    /// A named placeholder sprite, 1 by 1 unless a size is given.
    /// </summary>
    static Sprite Art(string name, float width = 1f, float height = 1f) => Sprite.Placeholder(name, width, height);
    /// <summary>
    /// A child object carrying TextMeshProUGUI, returned as TMP_Text.
    /// </summary>
    static TMP_Text Text(string name, GameObject parent) => Obj(name, parent: parent).AddComponent<TextMeshProUGUI>();

    /// <summary>Every scene has its camera first, and its own buttons and sliders.</summary>
    static void Scene(Action build)
    {
        // Scene runs inside Engine.Load. Clearing here drops the previous scene's commands before
        // the new scene registers its own.
        buttons.Clear();
        sliders.Clear();
        // Level reads Camera.main, so the camera has to exist before build runs. z -10 puts it in
        // front of the z 0 plane that every other object is built on.
        var camera = Obj("Main Camera");
        camera.transform.position = new Vector3(0f, 0f, -10f);
        camera.AddComponent<Camera>();
        build();
    }

    /// <summary>The audio manager with its two sources, and the mixer manager with its sliders in the settings panel.</summary>
    static void Sound(GameObject settings)
    {
        var audio = Obj("AudioManager");
        // The first AudioSource is not kept here. Only the second one is stored as the music
        // source.
        audio.AddComponent<AudioSource>();
        music = audio.AddComponent<AudioSource>();
        Add<AudioManager>(audio, "SO", sounds);
        // The three sliders are children of the given settings panel, so they are inactive while
        // that panel is.
        var s = new[] { "MasterSlider", "MusicSlider", "SFXSlider" }.Select(n => Obj(n, parent: settings).AddComponent<Slider>()).ToArray();
        var manager = Add<SoundMixerManager>(Obj("SoundMixerManager"), "audioMixer", mixer,
            "masterVolumeSlider", s[0], "musicVolumeSlider", s[1], "sfxVolumeSlider", s[2]);
        // The command keys master, music and sfx go to the matching SoundMixerManager setters.
        sliders["master"] = (s[0], manager.SetMasterVolume);
        sliders["music"] = (s[1], manager.SetMusicVolume);
        sliders["sfx"] = (s[2], manager.SetSFXVolume);
    }

    static void Menu()
    {
        var menuObject = Obj("MainMenu");
        // Settings and Credits start as inactive children of MainMenu and are handed to it as
        // fields.
        var settings = Obj("Settings", parent: menuObject, active: false);
        var menu = Add<MainMenu>(menuObject, "credits", Obj("Credits", parent: menuObject, active: false), "settings", settings);
        Sound(settings);
        var sampleObject = Obj("DropdownSample");
        dropdowns = new[] { "Dropdown", "DropdownWithPlaceholder" }.Select(n => Obj(n, parent: sampleObject).AddComponent<TMP_Dropdown>()).ToArray();
        // The placeholder dropdown starts at -1, with no option chosen.
        dropdowns[1].value = -1;
        var sample = Add<DropdownSample>(sampleObject, "text", Text("DropdownText", sampleObject),
            "dropdownWithoutPlaceholder", dropdowns[0], "dropdownWithPlaceholder", dropdowns[1]);
        // The names "credits", "settings" and "quit" are used again in Level, bound to PauseMenu
        // there.
        buttons["play"] = menu.PlayGame;
        buttons["credits"] = menu.Credits;
        buttons["settings"] = menu.Settings;
        buttons["quit"] = menu.QuitGame;
        buttons["sample"] = sample.OnButtonClick;
    }

    /// <summary>
    /// Builds a step node from a sprite named after the lower-cased name, a box collider, and a
    /// hazard that takes the counter id and the sprite it shows once neutralized. The hazard is
    /// given the same renderer.
    /// </summary>
    static InteractableStepNode Node(string name, float x, float y, string counterId, string neutralizedSprite, bool draggable = false)
    {
        var go = Obj(name, x, y);
        var renderer = go.AddComponent<SpriteRenderer>();
        renderer.sprite = Art(name.ToLowerInvariant());
        go.AddComponent<BoxCollider2D>();
        Add<NeutralizableHazard>(go, "requiredCounterId", counterId, "neutralizedSprite", Art(neutralizedSprite), "sr", renderer);
        return Add<InteractableStepNode>(go, "playerDraggable", draggable);
    }

    /// <summary>
    /// A counter item with a lower-cased sprite and a box collider. It is draggable unless told
    /// otherwise.
    /// </summary>
    static GameObject Item(string name, float x, float y, string counterId, GameObject parent = null, bool draggable = true)
    {
        var go = Obj(name, x, y, parent);
        go.AddComponent<SpriteRenderer>().sprite = Art(name.ToLowerInvariant());
        go.AddComponent<BoxCollider2D>();
        Add<CounterItem>(go, "counterItemId", counterId, "playerDraggable", draggable);
        return go;
    }

    /// <summary>
    /// Makes a BadIdea asset whose object name and ideaName are the same. Its instance goes on a
    /// new "Idea: name" object together with the fixed nodes and, optionally, alternative node
    /// sets.
    /// </summary>
    static void Idea(string name, string cause, Sprite[] icons, IdeaStep[] steps, InteractableStepNode[] nodes, StepNodeOptions[] alternatives = null)
    {
        var idea = ScriptableObject.CreateInstance<BadIdea>();
        idea.name = idea.ideaName = name;
        idea.causeOfDeathReport = cause;
        idea.ideaIcons = icons;
        idea.steps = steps;
        Add<BadIdeaInstance>(Obj("Idea: " + name), "data", idea, "stepNodes", nodes, "alternativeStepNodes", alternatives);
    }

    static void Level()
    {
        // The camera is the one Scene created before calling Level, and it moves with the "move"
        // action.
        Add<CameraMovement>(Camera.main.gameObject, "moveAction", InputActionReference.Create(move));

        // Of the five nodes only the fork is draggable. The toaster and both outlets require
        // "OutletPlug", while the fork and the bath use an empty id.
        var fork = Node("Fork", -4f, 3f, "", "fork-put-away", draggable: true);
        var toaster = Node("Toaster", -4f, -3f, "OutletPlug", "toaster-unplugged");
        var outletA = Node("OutletA", 4f, 3f, "OutletPlug", "outlet-covered");
        var outletB = Node("OutletB", 2f, -3f, "OutletPlug", "outlet-covered");
        var bath = Node("Bath", 8f, 0f, "", "bath-drained");

        var door = Obj("Door", 5f, 0f);
        door.AddComponent<SpriteRenderer>().sprite = Art("door");
        var doorBox = door.AddComponent<BoxCollider2D>();
        // A thin, tall trigger, 0.4 by 3, at x 5.
        doorBox.size = new Vector2(0.4f, 3f);
        doorBox.isTrigger = true;
        door.AddComponent<Rigidbody2D>();
        // The bath at x 8 is the only node listed behind the door. The NavMeshSurface sits on an
        // object of its own.
        Add<InteractableDoor>(door, "doorLocked", Art("door-locked"), "nodesBehindDoor", new List<InteractableStepNode> { bath },
            "navMeshSurface", Obj("NavMesh").AddComponent<NavMeshSurface>());

        // The same sprite serves as the drawer's starting look and as its closedSprite. The open
        // sprite is 2 by 2.
        var closedDrawer = Art("drawer-closed", 2f, 1f);
        var drawer = Obj("Drawer", 0f, -5f);
        drawer.AddComponent<SpriteRenderer>().sprite = closedDrawer;
        drawer.AddComponent<PolygonCollider2D>();
        Add<SearchableContainer>(drawer, "openSprite", Art("drawer-open", 2f, 2f), "closedSprite", closedDrawer,
            "hiddenItem", Item("Plug1", 0f, -5f, "OutletPlug", drawer));
        Item("Plug2", 6f, -4f, "OutletPlug");
        Item("Lock", 3f, -5f, "DoorLock");
        // The sink is the only item that cannot be dragged, and it has an empty id.
        Item("Sink", -6f, 0f, "", draggable: false);

        // Two steps paired with two nodes, fork then toaster.
        Idea("Fork in the toaster", "Arthur pushed a fork into the toaster while it was on.", new[] { Art("idea-fork"), Art("idea-toaster") },
            new[]
            {
                new IdeaStep { stepName = "Grab the fork", action = StepActionType.PickUp, stepBubbleIcon = Art("step-fork") },
                new IdeaStep { stepName = "Fork in the toaster", action = StepActionType.DropHere, isFinalFatalStep = true, stepBubbleIcon = Art("step-toaster") },
            },
            new[] { fork, toaster });
        // No fixed nodes. Its one step is matched through a single alternative set holding both
        // outlets.
        Idea("Lick the outlet", "Arthur licked a live outlet.", new[] { Art("idea-outlet") },
            new[] { new IdeaStep { stepName = "Lick the outlet", isFinalFatalStep = true } },
            new InteractableStepNode[0], new[] { new StepNodeOptions { nodes = new[] { outletA, outletB } } });
        Idea("Radio in the bath", "Arthur took the radio into the bath.", new[] { Art("idea-radio"), Art("idea-bath") },
            new[] { new IdeaStep { stepName = "Radio in the bath", isFinalFatalStep = true } },
            new[] { bath });

        var arthur = Obj("Arthur");
        var agent = arthur.AddComponent<NavMeshAgent>();
        arthur.AddComponent<BoxCollider2D>();
        arthur.AddComponent<Rigidbody2D>();
        var body = Obj("ArthurSprite", parent: arthur).AddComponent<SpriteRenderer>();
        body.sprite = Art("arthur");
        // The carry socket is a child of the character, 0.5 above it.
        Add<ArthurAI>(arthur, "agent", agent, "spriteRenderer", body, "carrySocket", Obj("CarrySocket", 0f, 0.5f, arthur).transform);
        var bubble = Obj("IdeaBubble", 0f, 1.5f, arthur).AddComponent<SpriteRenderer>();
        // Two icon renderers at x -0.3 and 0.3, named IdeaIcon1 and IdeaIcon2 from the index plus
        // one.
        var bubbleIcons = new[] { -0.3f, 0.3f }.Select((x, i) => Obj("IdeaIcon" + (i + 1), x, 1.5f, arthur).AddComponent<SpriteRenderer>()).ToArray();

        var pause = Obj("Pause", active: false);
        var settings = Obj("Settings", active: false);
        var credits = Obj("Credits", active: false);
        // GameOver and Win start active, unlike Pause, Settings and Credits.
        var gameOver = Obj("GameOver");
        var win = Obj("Win");
        var panelIcons = new[] { "GameOverIcon1", "GameOverIcon2" }.Select(n => Obj(n, parent: gameOver).AddComponent<Image>()).ToArray();
        var pauseMenu = Add<PauseMenu>(Obj("PauseMenu"), "settings", settings, "credits", credits, "pauseMenuUI", pause,
            "gameOverScreen", gameOver, "gameOverText", Text("CauseText", gameOver),
            "timerTextLoss", Text("LossTimeText", gameOver), "winScreen", win, "timerTextWin", Text("WinTimeText", win));
        Add<IdeaManager>(Obj("IdeaManager"), "ideaBubbles", new[] { Art("bubble-1"), Art("bubble-2"), Art("bubble-3") },
            "ideaBubbleRenderer", bubble, "secondaryBubbleRenderer", bubbleIcons, "secondaryBubbleImages", panelIcons);

        Obj("InteractionManager").AddComponent<InteractionManager>();
        var cursor = Obj("Cursor");
        cursor.AddComponent<SpriteRenderer>();
        // Field names must match exactly, including the capital C of CursorActiveSprite, because
        // Set looks fields up by name.
        Add<Cursor>(cursor, "cursorSprite", Art("cursor"), "CursorActiveSprite", Art("cursor-active"), "CursorHoldingSprite", Art("cursor-holding"),
            "positionAction", InputActionReference.Create(pointer), "clickAction", InputActionReference.Create(attack));
        // The level's volume sliders go under this scene's Settings panel.
        Sound(settings);

        // The level's buttons replace the menu's, since Scene cleared the table before this build.
        buttons["pause"] = pauseMenu.PauseGame;
        buttons["restart"] = pauseMenu.RestartLevel;
        buttons["credits"] = pauseMenu.Credits;
        buttons["settings"] = pauseMenu.Settings;
        buttons["quit"] = pauseMenu.QuitGame;
    }
}
