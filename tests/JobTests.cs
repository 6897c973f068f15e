/*
 * Drives the game end to end: Game.Boot starts a run, Game.Run carries out each typed command, and
 * Game.Show gives a scene snapshot that the tests read line by line. Play redirects the console
 * into one buffer per test instance before booting. Type and Printed return only the text written
 * during their own action. The helpers build pointer command sequences and look up scene objects
 * by name. Each test then checks one behaviour of the menus, sound, volume, ideas, counter items,
 * containers, doors, cursor, camera, pause screen or hazard registry.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;
using Xunit;
using Object = UnityEngine.Object;

// The game's singletons, time and saved settings are process-wide, as in Unity.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Each job of the game, played through the example's scenes and typed commands.</summary>
public class JobTests
{
    /// <summary>
    /// The test expects this text twice when the fork idea ends the game: in the printed game over
    /// message and in the CauseText line.
    /// </summary>
    const string ForkCause = "Arthur pushed a fork into the toaster while it was on.";
    /// <summary>
    /// Shared by every Play and Type call in one test, so a second Play in the same test keeps
    /// appending to this buffer; Printed slices out only the new part.
    /// </summary>
    readonly StringWriter output = new StringWriter();

    /// <summary>Starts a new run, types the commands and returns what the game printed.</summary>
    string Play(params string[] commands)
    {
        // The redirect comes before Boot so that the menu music line printed while booting is
        // captured, which the first test needs.
        Console.SetOut(output);
        return Printed(() => Game.Boot()) + Type(commands);
    }

    /// <summary>
    /// Game.Run's result is dropped here; tests that check it, such as the quit checks, call
    /// Game.Run directly.
    /// </summary>
    string Type(params string[] commands) => Printed(() => Array.ForEach(commands, command => Game.Run(command)));

    string Printed(Action act)
    {
        // For example, with 500 characters already captured and 40 written by act, Substring(500)
        // returns exactly those 40, so text from earlier steps never leaks into the result.
        int start = output.ToString().Length;
        act();
        return output.ToString().Substring(start);
    }

    /// <summary>
    /// Matching the name followed by " (" stops a longer name that merely starts with it from
    /// matching; null means the snapshot has no such line, which tests use to check that a panel
    /// closed or an item disappeared.
    /// </summary>
    static string Line(string name) => Game.Show().Split('\n').FirstOrDefault(l => l.StartsWith(name + " ("));
    /// <summary>
    /// Each press and release is followed by a one-frame wait before the next step, and 40 frames
    /// pass with the pointer on the target before the release.
    /// </summary>
    static string[] Drag(string from, string to) => new[] { "point " + from, "press", "wait 1", "point " + to, "wait 40", "release", "wait 1" };
    static string[] Click(string at) => new[] { "point " + at, "press", "wait 1", "release", "wait 1" };
    /// <summary>
    /// Single throws when no object, or more than one, has the name, so a renamed or duplicated
    /// object fails the test at the lookup.
    /// </summary>
    static T Find<T>(string name) where T : Component => Object.FindObjectsByType<T>(FindObjectsSortMode.None).Single(c => c.name == name);

    /// <summary>Leaves the bath as Arthur's only idea, before his first frame in the level.</summary>
    static void OnlyTheBathLeft()
    {
        foreach (string node in new[] { "Fork", "OutletA", "OutletB" }) Find<InteractableStepNode>(node).Neutralize();
    }

    [Fact]
    public void Start_PlaysMenuMusicAndLoadsDefaultVolumes()
    {
        // Booting with no commands must play the menu theme and leave scene 0 at normal time
        // scale, with all three mixer groups at -2.50 dB.
        Assert.Contains("plays menu-theme", Play());
        Assert.StartsWith("scene 0, timeScale 1, music menu-theme, mixer master -2.50 dB, music -2.50 dB, sfx -2.50 dB", Game.Show());
    }

    [Fact]
    public void MainMenu_TogglesPanelsClosesThemOnEscapePlaysAndQuits()
    {
        // Credits and Settings can be open together, and clicking credits again closes only
        // Credits.
        Play("click credits", "click settings");
        Assert.NotNull(Line("Credits"));
        Assert.NotNull(Line("Settings"));
        Type("click credits");
        Assert.Null(Line("Credits"));
        // Escape is read as a key going down on a frame, so one frame passes before the test
        // checks that Settings closed.
        Type("key escape", "wait 1");
        Assert.Null(Line("Settings"));
        Type("click play");
        Assert.StartsWith("scene 1", Game.Show());
        // A second Play boots a new run back on the main menu, where clicking quit must make
        // Game.Run return false.
        Play();
        Assert.False(Game.Run("click quit"));
    }

    [Fact]
    public void DropdownSample_ShowsBothValuesOrTheErrorWhileThePlaceholderIsUnset()
    {
        // Clicking sample before any choice must show the error text; after "dropdown 2 1" the
        // text lists both values joined by " - " after a line break.
        Play("click sample");
        Assert.Contains("\"Error: Please make a selection\"", Line("DropdownText"));
        Type("dropdown 2 1", "click sample");
        Assert.Contains("\"Selected values:\\n2 - 1\"", Line("DropdownText"));
    }

    [Fact]
    public void Volume_SliderSetsDecibelsAndTheNextSceneLoadsIt()
    {
        // A slider value of 0.1 must give -20.00 dB, which equals 20 × log10(0.1); in the level,
        // the settings slider then reads 0.10 and the mixer still holds -20 dB, so the setting
        // survives the scene load.
        Play("slider music 0.1");
        Assert.Contains("music -20.00 dB", Game.Show());
        Type("click play", "wait 1", "click settings");
        Assert.EndsWith("slider 0.10", Line("MusicSlider"));
        Assert.Contains("music -20.00 dB", Game.Show());
    }

    [Fact]
    public void Sound_GameplayMusicInTheLevelAndOneShotsOnTheSharedSource()
    {
        // The level's music plays at volume 1 on the Music group. A click with no source goes out
        // as a one-shot on AudioManager at 0.8 on SFX, and \d accepts whichever numbered click
        // clip is chosen.
        Assert.Contains("plays gameplay-theme at 1 on Music", Play("click play", "wait 1"));
        Assert.Matches(@"AudioManager one-shot click-\d at 0.8 on SFX", Printed(() => AudioManager.PlaySound(SoundType.Click)));
    }

    [Fact]
    public void Sound_GivenSourceSwitchesClipAndEmptyListOnlyWarns()
    {
        Play("click play", "wait 1");
        // This source is made by the test and has no mixer group. PlaySound must put a click clip
        // on it and start it, and a request at 0.5 must end as volume 0.4, checked to three
        // decimals.
        var radio = new GameObject("Radio").AddComponent<AudioSource>();
        AudioManager.PlaySound(SoundType.Click, radio, 0.5f);
        Assert.True(radio.isPlaying);
        Assert.StartsWith("click-", radio.clip.name);
        Assert.Equal(0.4f, radio.volume, 3);

        // The first sounds entry is treated as the Click entry; with its clip list emptied,
        // PlaySound must only print the warning.
        Game.sounds.sounds[0].sounds = new AudioClip[0];
        Assert.Equal("Warning: No audio clips found for sound type: Click", Printed(() => AudioManager.PlaySound(SoundType.Click)).Trim());
    }

    [Fact]
    public void Arthur_WalksTheIdeasStepsAndEndsTheGame()
    {
        // After the level loads, the first idea icon shows the fork. 600 frames are enough for
        // that idea to end the game, leaving the fork at (-4, -3), the cause and loss time on
        // screen and time stopped.
        Play("click play", "wait 1");
        Assert.EndsWith("sprite idea-fork", Line("IdeaIcon1"));
        Assert.Contains("GAME OVER: " + ForkCause, Type("wait 600"));
        Assert.Contains("(-4.00, -3.00)", Line("Fork"));
        Assert.Contains(ForkCause, Line("CauseText"));
        Assert.Contains("\"It took Arthur only \\n0h 0m ", Line("LossTimeText"));
        Assert.StartsWith("scene 1, timeScale 0", Game.Show());
        // On the game over screen, two escapes, each followed by a frame wait, must not resume
        // time.
        Type("key escape", "wait 1", "key escape", "wait 1");
        Assert.StartsWith("scene 1, timeScale 0", Game.Show());
    }

    [Fact]
    public void Interruption_DropsTheHeldItemPicksAnotherIdeaAndWinsWithNoneLeft()
    {
        // After 160 frames the fork sits on the carry socket, within 0.01. The drag from (6, -4)
        // to (-4, -3) plus 30 frames must leave it over 1 unit away with the fork icon gone.
        Play("click play", "wait 160");
        var fork = Find<InteractableStepNode>("Fork").transform;
        var socket = Find<Transform>("CarrySocket");
        Assert.True((fork.position - socket.position).magnitude < 0.01f);
        Type(Drag("6 -4", "-4 -3"));
        Type("wait 30");
        Assert.True((fork.position - socket.position).magnitude > 1f);
        Assert.DoesNotContain("idea-fork", Line("IdeaIcon1"));

        // Neutralizing every node the remaining ideas need leaves none viable, and one frame later
        // the win message and win time appear.
        Find<InteractableStepNode>("OutletA").Neutralize();
        Find<InteractableStepNode>("OutletB").Neutralize();
        Find<InteractableStepNode>("Bath").Neutralize();
        Assert.Contains("Level Clear! No bad ideas left.", Type("wait 1"));
        Assert.Contains("\"In:0h 0m ", Line("WinTimeText"));

        // The toaster cut off as a locked door does it, with no counter item.
        Play("click play", "wait 160");
        Find<InteractableStepNode>("Toaster").Neutralize();
        Type("wait 30");
        Assert.True((Find<InteractableStepNode>("Fork").transform.position - Find<Transform>("CarrySocket").position).magnitude > 1f);
    }

    [Fact]
    public void CounterItems_NeutralizeMatchingHazardsLockDoorsAndRefuseWrongIds()
    {
        Play("click play");
        // The Lock dropped at (2, -3) must stay there and leave OutletB unchanged, so an item with
        // the wrong id is refused; Plug2 dropped on the same spot then neutralizes OutletB and is
        // removed.
        Type(Drag("3 -5", "2 -3"));
        Assert.Contains("(2.00, -3.00) 0° sprite lock", Line("Lock"));
        Assert.EndsWith("sprite outletb", Line("OutletB"));

        Assert.Contains("OutletB permanently neutralized by Plug2!", Type(Drag("6 -4", "2 -3")));
        Assert.EndsWith("sprite outlet-covered", Line("OutletB"));
        Assert.Null(Line("Plug2"));

        // The Lock, still lying at (2, -3), is dragged onto the Door at (5, 0); the door becomes
        // locked and the Lock is used up.
        Type(Drag("2 -3", "5 0"));
        Assert.EndsWith("sprite door-locked", Line("Door"));
        Assert.Null(Line("Lock"));
    }

    [Fact]
    public void StepNodes_DraggedOntoAnyCounterItemAreNeutralized()
    {
        Play("click play");
        // The fork dragged to (-6, 0) must land exactly there, unrotated, with its put-away
        // sprite.
        Type(Drag("-4 3", "-6 0"));
        Assert.Equal("Fork (-6.00, 0.00) 0° sprite fork-put-away", Line("Fork"));
    }

    [Fact]
    public void StepNodes_OnceArthurPickedOneUpThePlayerCannotDragIt()
    {
        // By this point the fork has been picked up and then dropped through the interruption;
        // dragging it afterwards must leave it where it fell and still available.
        Play("click play", "wait 160");
        Type(Drag("6 -4", "-4 -3"));
        var fork = Find<InteractableStepNode>("Fork");
        Vector3 dropped = fork.transform.position;
        // Invariant formatting keeps a dot as the decimal mark whatever the machine's culture,
        // matching the dotted numbers the other commands use.
        Type(Drag(FormattableString.Invariant($"{dropped.x} {dropped.y}"), "-6 0"));
        Assert.Equal(dropped.x, fork.transform.position.x);
        Assert.True(fork.isAvailable);
    }

    [Fact]
    public void Containers_ClickOpensAndClosesShowingTheHiddenItemUntilDraggedOut()
    {
        Play("click play");
        // Clicks at (0, -5.8) only ever leave the drawer closed, while one at (0, -5) opens it.
        // Plug1 is listed only while the drawer is open, until it is dragged out to (0, -7); after
        // that, closing no longer hides it.
        Type(Click("0 -5.8"));
        Assert.EndsWith("sprite drawer-closed", Line("Drawer"));
        Type(Click("0 -5"));
        Assert.EndsWith("sprite drawer-open", Line("Drawer"));
        Assert.NotNull(Line("Plug1"));
        Type(Click("0 -5.8"));
        Assert.EndsWith("sprite drawer-closed", Line("Drawer"));
        Assert.Null(Line("Plug1"));

        Type(Click("0 -5"));
        Type(Drag("0 -5", "0 -7"));
        Type(Click("0 -5.8"));
        Assert.EndsWith("sprite drawer-closed", Line("Drawer"));
        Assert.StartsWith("Plug1 (0.00, -7.00)", Line("Plug1"));
    }

    [Fact]
    public void Doors_ClickToggleAndArthurWaitsAtAClosedDoorUntilItOpens()
    {
        Play("click play");
        // With only the bath left, clicking the Door at (5, 0) swings it to 90° and back to 0°.
        OnlyTheBathLeft();
        Type(Click("5 0"));
        Assert.Contains("90° sprite door", Line("Door"));
        Type(Click("5 0"));
        Assert.Contains("(5.00, 0.00) 0° sprite door", Line("Door"));

        var arthur = Find<ArthurAI>("Arthur").transform;
        // By frame 96, Arthur stands just short of the closed door, between x 4.8 and 4.87. Thirty
        // frames later he has not moved and the door is still shut; after another 30 it is open
        // and he is past x 5.
        Type("wait 96");
        float waiting = arthur.position.x;
        Assert.InRange(waiting, 4.8f, 4.87f);
        Type("wait 30");
        Assert.Equal(waiting, arthur.position.x);
        Assert.Contains(" 0° sprite door", Line("Door"));
        Type("wait 30");
        Assert.Contains("90° sprite door", Line("Door"));
        Assert.True(arthur.position.x > 5f);
    }

    [Fact]
    public void Doors_LockedIgnoreClicksStayShutWhileOpeningAndCutOffTheNodesBehind()
    {
        Play("click play");
        OnlyTheBathLeft();
        // Locking the door after 85 frames, while Arthur is heading for it, must keep it locked
        // and shut 60 frames later.
        Type("wait 85");
        Type(Drag("3 -5", "5 0"));
        Type("wait 60");
        Assert.Contains("0° sprite door-locked", Line("Door"));

        Play("click play");
        OnlyTheBathLeft();
        // Once locked, the door ignores a click. With the bath behind it cut off, the level is won
        // within 120 frames and the bath shows drained.
        Type(Drag("3 -5", "5 0"));
        Type(Click("5 0"));
        Assert.Contains("0° sprite door-locked", Line("Door"));
        Assert.Contains("Level Clear! No bad ideas left.", Type("wait 120"));
        Assert.EndsWith("sprite bath-drained", Line("Bath"));
    }

    [Fact]
    public void Cursor_FollowsThePointerShowsActiveAndHoldingAndHidesOnPause()
    {
        // The cursor sprite follows the pointer: active over (6, -4), plain over (0, 5) and
        // holding while pressed. Opening pause hides the sprite, while the system cursor stays
        // visible.
        Play("click play", "point 6 -4", "wait 1");
        Assert.Equal("Cursor (6.00, -4.00) 0° sprite cursor-active", Line("Cursor"));
        Type("point 0 5", "wait 1");
        Assert.EndsWith("sprite cursor", Line("Cursor"));
        Type("press", "wait 1");
        Assert.EndsWith("sprite cursor-holding", Line("Cursor"));
        Type("release", "click pause");
        Assert.EndsWith("sprite hidden", Line("Cursor"));
        Assert.True(UnityEngine.Cursor.visible);
    }

    [Fact]
    public void Camera_MovePansWithinItsBounds()
    {
        // Holding move (1, -1) for 30 frames reaches (2.50, -2.50); 300 more frames must stop at
        // the bound (10, -10), and move 0 0 releases the input.
        Play("click play", "move 1 -1", "wait 30");
        Assert.StartsWith("Main Camera (2.50, -2.50)", Line("Main Camera"));
        Type("wait 300", "move 0 0", "wait 1");
        Assert.StartsWith("Main Camera (10.00, -10.00)", Line("Main Camera"));
    }

    [Fact]
    public void Pause_EscapeClosesSettingsFirstThenTogglesAndRestartRunsTime()
    {
        // Escape pauses by setting time scale 0. With Settings and Credits both open, the next
        // escape closes only Settings and keeps the pause menu; the one after that resumes and
        // hides it.
        Play("click play", "key escape", "wait 1");
        Assert.StartsWith("scene 1, timeScale 0", Game.Show());
        Type("click settings", "click credits", "key escape", "wait 1");
        Assert.Null(Line("Settings"));
        Assert.NotNull(Line("Credits"));
        Assert.NotNull(Line("Pause"));
        Type("key escape", "wait 1");
        Assert.StartsWith("scene 1, timeScale 1", Game.Show());
        Assert.Null(Line("Pause"));

        // Restart from the pause menu must run time again and put Arthur back at the origin.
        Type("click pause", "click restart");
        Assert.StartsWith("scene 1, timeScale 1", Game.Show());
        Assert.StartsWith("Arthur (0.00, 0.00)", Line("Arthur"));
        Assert.False(Game.Run("click quit"));
    }

    [Fact]
    public void Pause_EndScreenTimeShowsHoursMinutesAndWholeSeconds()
    {
        Play("click play");
        // elapsedTime is private and set by name through reflection, so renaming the field breaks
        // this test; 3725.4 s is 3600 + 120 + 5.4, shown as "1h 2m 5s" with the fraction dropped.
        typeof(PauseMenu).GetField("elapsedTime", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(PauseMenu.Instance, 3725.4f);
        PauseMenu.Instance.ShowWinScreen();
        Assert.Contains("\"In:1h 2m 5s\"", Line("WinTimeText"));
    }

    [Fact]
    public void Ideas_TakeTheClosestAvailableAlternativeAndAreNotViableWithNone()
    {
        Play("click play");
        // From the origin, step 0 of the lick idea goes to OutletB, and from (4, 2) it goes to
        // OutletA, so the closest node wins. With OutletA neutralized it falls back to OutletB,
        // and with both gone there is no node and the idea is not viable.
        var lick = Object.FindObjectsByType<BadIdeaInstance>(FindObjectsSortMode.None).Single(i => i.data.ideaName == "Lick the outlet");
        var nearOutletA = new Vector3(4f, 2f, 0f);
        Assert.Equal("OutletB", lick.GetNodeForStep(0, Vector3.zero).name);
        Assert.Equal("OutletA", lick.GetNodeForStep(0, nearOutletA).name);
        Find<InteractableStepNode>("OutletA").Neutralize();
        Assert.Equal("OutletB", lick.GetNodeForStep(0, nearOutletA).name);
        Assert.True(lick.IsViable());
        Find<InteractableStepNode>("OutletB").Neutralize();
        Assert.Null(lick.GetNodeForStep(0, nearOutletA));
        Assert.False(lick.IsViable());
    }

    [Fact]
    public void HazardRegistry_RegistersEnabledNodesFindsTheNearestAndFiresOnlyWhileAvailable()
    {
        // Play only boots a run here; hazards made below must register as soon as AddComponent
        // runs, because their objects start active.
        Play();
        HazardNode Hazard(float x)
        {
            var go = new GameObject("Hazard " + x);
            go.transform.position = new Vector3(x, 0f, 0f);
            return go.AddComponent<HazardNode>();
        }
        // At x 1 and x 5, near is the one closest to the origin.
        HazardNode near = Hazard(1f), far = Hazard(5f);
        Assert.Contains(near, HazardRegistry.ActiveHazards);
        Assert.Same(near, HazardRegistry.GetNearestAvailableHazard(Vector3.zero));

        int neutralized = 0, triggered = 0;
        near.onNeutralized = new UnityEvent();
        near.onNeutralized.AddListener(() => neutralized++);
        near.onInteracted = new UnityEvent();
        near.onInteracted.AddListener(() => triggered++);
        // Triggering before neutralizing fires onInteracted once. The second Neutralize fires
        // nothing more, and triggering afterwards is ignored, so both counts end at 1 and far
        // becomes the nearest available hazard.
        near.TriggerHazard();
        near.Neutralize();
        near.Neutralize();
        near.TriggerHazard();
        Assert.Equal((1, 1), (neutralized, triggered));
        Assert.Same(far, HazardRegistry.GetNearestAvailableHazard(Vector3.zero));

        // Deactivating the object must take the hazard off the active list.
        near.gameObject.SetActive(false);
        Assert.DoesNotContain(near, HazardRegistry.ActiveHazards);
    }
}
