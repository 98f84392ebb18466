/*
 * Exercises gameplay components through the EngineHost test harness: camera and arm rigs, doors,
 * the cube and box puzzles, the button-sequence puzzle, the clock text, the audio ducker and the
 * scary sound emitters. Each test builds a scene inside Build, advances it with Step, Run or
 * RunSeconds, sends keys with Tap, and then checks transforms, component state or the
 * SoundsStarted record. The shared helpers create one GameObject per component. The player, cam
 * and mixer fields are filled by Player and Bootstrap during a build and read by later assertions
 * in the same test.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Events;
using UnityEngine.UI;
using Xunit;
using static UnityEngine.EngineHost;
using static UnityEngine.KeyCode;
using Mode = ScarySoundEmitter.TriggerMode;
using Sound = ScarySoundEmitter.BuiltinSound;

public class PuzzlesDoorsRigsAudioTests : EngineTest
{
    /// <summary>
    /// Set by Player during a build; cam stays unassigned when Player is called with withCamera
    /// false.
    /// </summary>
    Transform player, cam;
    AudioMixer mixer;

    static Vector3 V(float x, float y, float z) => new(x, y, z);
    static Quaternion Q(float x, float y, float z) => Quaternion.Euler(x, y, z);
    /// <summary>
    /// Vectors count as equal within 0.01 units, and the failure message shows the actual vector.
    /// </summary>
    static void Near(Vector3 want, Vector3 got) => Assert.True((want - got).magnitude < 0.01f, $"{got}");
    /// <summary>
    /// Rotations count as equal within one degree, so Euler angles that wrap, such as 360 and 0,
    /// still match.
    /// </summary>
    static void Turned(Quaternion want, Quaternion got) => Assert.True(Quaternion.Angle(want, got) < 1f);
    /// <summary>
    /// Tap only queues the key, and the Step after it lets components read the key in their next
    /// update.
    /// </summary>
    static void Press(KeyCode k) { Tap(k); Step(); }
    static Transform At(string name) => GameObject.Find(name).transform;
    /// <summary>
    /// Runs the factory inside Build, then steps one frame so the new components have woken and
    /// started before the caller inspects them.
    /// </summary>
    static T Scene<T>(System.Func<T> make) { T made = default; Build(() => made = make()); Step(); return made; }
    /// <summary>
    /// Returns the component the new GameObject already has, if any, which is how
    /// Make&lt;Transform&gt; works, since every GameObject starts with a Transform. The parent is
    /// set with worldPositionStays false, so pos is local to that parent.
    /// </summary>
    static T Make<T>(string name, Vector3 pos = default, Transform parent = null) where T : Component
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        go.transform.localPosition = pos;
        return go.GetComponent<T>() ?? go.AddComponent<T>();
    }
    static GameObject Solid(string name, Vector3 pos, float size, bool trigger = false)
    {
        var c = Make<BoxCollider>(name, pos);
        c.size = Vector3.one * size; c.isTrigger = trigger;
        return c.gameObject;
    }
    static AudioSource Sfx(GameObject go)
    {
        var s = go.AddComponent<AudioSource>();
        // A silent 0.1 second mono clip (4410 samples at 44100 Hz), so a start shows in
        // SoundsStarted; playOnAwake is off, so only the component under test starts it.
        s.playOnAwake = false; s.clip = AudioClip.Create("sfx", 4410, 1, 44100, false);
        return s;
    }
    /// <summary>
    /// Counts every recorded start whose source is the AudioSource on the component's GameObject,
    /// so repeated plays count separately.
    /// </summary>
    static int Plays(Component c) => SoundsStarted.Count(s => s.source == c.GetComponent<AudioSource>());
    /// <summary>
    /// Mixer exposing master, SFX and ambience levels, a SettingsManager holding the given SFX
    /// volume, and an AudioRouter sending to the mixer's first SFX group.
    /// </summary>
    void Bootstrap(float sfx = 1f)
    {
        mixer = new AudioMixer("Mixer", "MasterVolume", "SFXVolume", "AmbienceVolume");
        var sm = Make<SettingsManager>("Bootstrap");
        sm.mixer = mixer; sm.sfxVolume = sfx;
        sm.gameObject.AddComponent<AudioRouter>().sfxGroup = mixer.FindMatchingGroups("SFX")[0];
    }
    /// <summary>
    /// The camera is a child 0.6 above the player, so its world height is always pos.y plus 0.6.
    /// </summary>
    void Player(Vector3 pos, bool withCamera = true)
    {
        player = Make<CharacterController>("Player", pos).transform;
        player.tag = "Player";
        if (withCamera) (cam = Make<Camera>("Main Camera", V(0, 0.6f, 0), player).transform).tag = "MainCamera";
    }

    [Fact]
    public void RigsFollowTheirTargets()
    {
        Build(() =>
        {
            var body = Make<Transform>("Body", V(6, 0, 0));
            body.rotation = Q(0, 90, 0);
            Make<CameraAnchor>("Anchor").headBone = Make<Transform>("Head", V(0, 1.6f, 0), body);
            Make<CameraFollow>("Follow").target = body;
            Make<CameraStabilizer>("Stab").target = Make<Transform>("Shaky");
            Player(V(1, 0.9f, 2));
            player.rotation = Q(0, 30, 0);
            Make<IKTargetFollow>("IKTarget").cam = cam;
            var arm = Make<ArmIKController>("Rig"); arm.cam = cam; arm.rightArmTarget = Make<Transform>("HandTarget");
            Make<FingerLocker>("Hand").fingers = new[] { Make<Transform>("Finger") };
            var mirror = Make<MirrorFollow>("MirrorCam"); mirror.playerCamera = cam;
            mirror.mirrorPlane = Make<Transform>("Mirror", V(0, 1, 5)); mirror.mirrorPlane.rotation = Q(0, 180, 0);
        });
        Step();
        // The anchor is expected 0.1 above the head bone at (6, 1.6, 0) and 0.05 along world z.
        Near(V(6, 1.7f, 0.05f), At("Anchor").position);
        Step(0.1f);
        // After 0.1 seconds the follower is at (6.1, 0.1, 0), offset from the body at (6, 0, 0),
        // and keeps identity rotation although the body is yawed 90 degrees.
        Near(V(6.1f, 0.1f, 0), At("Follow").position);
        Turned(Q(0, 0, 0), At("Follow").rotation);

        // The expected target is 0.3 right, 0.3 down and 0.5 forward in the camera's own axes,
        // which the 30 degree player yaw turns.
        Vector3 inFront = cam.position + cam.rotation * V(0.3f, -0.3f, 0.5f);
        Near(inFront, At("IKTarget").position);
        Near(inFront, At("HandTarget").position);
        // The camera is at (1, 1.5, 2), that is 0.9 plus the 0.6 offset; reflected through the
        // plane at z 5 it lands at z 5 + (5 − 2) = 8.
        Near(V(1, 1.5f, 8), At("MirrorCam").position);
        // Yawed 180 degrees, the mirror's normal is world back, so the reflection flips the
        // forward's z.
        Near(Vector3.Reflect(cam.forward, Vector3.back), At("MirrorCam").forward);

        // The finger is bent and the stabilizer's target moved by 0.008; a frame later the finger
        // is back at rest and the shift under 0.01 is ignored.
        At("Finger").localRotation = Q(80, 0, 0);
        At("Shaky").position = V(0.008f, 0, 0);
        Step();
        Turned(Quaternion.identity, At("Finger").localRotation);
        Near(Vector3.zero, At("Stab").position);
        // A 0.02 shift is followed within one frame.
        At("Shaky").position = V(0.02f, 0, 0);
        Step();
        Near(V(0.02f, 0, 0), At("Stab").position);
    }

    /// <summary>
    /// The door is 1.5 ahead at the camera's height of 1.6, so the camera looks straight at it from
    /// the start.
    /// </summary>
    DoorOpen BuildDoor(bool locked) => Scene(() =>
    {
        Player(V(0, 1, 0));
        var door = Solid("Door", V(0, 1.6f, 1.5f), 1f).AddComponent<DoorOpen>();
        door.outline = door.gameObject.AddComponent<Outline>();
        door.isLocked = locked; door.lockedSfx = Sfx(door.gameObject);
        return door;
    });
    static void Yaw(DoorOpen door, float want, float seconds) { RunSeconds(seconds); Assert.Equal(want, door.transform.eulerAngles.y, 1); }

    [Fact]
    public void DoorOpensAndClosesOnEWhileLookedAt()
    {
        var door = BuildDoor(false);
        Assert.True(door.outline.enabled);
        // Each E toggles the door, swinging it to 90 degrees and back to 0.
        Press(E);
        Yaw(door, 90, 3);
        Press(E);
        Yaw(door, 0, 3);
        // With the camera turned away, E leaves the door shut and the outline goes off.
        cam.rotation = Q(0, 180, 0);
        Press(E);
        Yaw(door, 0, 1);
        Assert.False(door.outline.enabled);
    }

    [Fact]
    public void LockedDoorPlaysItsSoundUntilUnlocked()
    {
        var door = BuildDoor(true);
        Assert.False(door.outline.enabled);
        Press(E);
        Yaw(door, 0, 1);
        // On a locked door E plays lockedSfx once without turning it; after Unlock the same key
        // opens it.
        Assert.Equal(1, Plays(door));
        door.Unlock();
        Press(E);
        Yaw(door, 90, 3);
        Assert.True(door.outline.enabled);
    }

    /// <summary>
    /// The Rigidbody lets the cube fall under gravity into a slot's trigger.
    /// </summary>
    static NumberCube Cube(string symbol, Vector3 pos)
    {
        var cube = Solid("Cube " + symbol, pos, 0.2f).AddComponent<NumberCube>();
        cube.gameObject.AddComponent<Rigidbody>();
        cube.symbolID = symbol;
        return cube;
    }
    static CubeSlot Slot(string symbol, float x)
    {
        var slot = Solid("Slot " + symbol, V(x, 1, 0), 0.4f, true).AddComponent<CubeSlot>();
        slot.expectedSymbol = symbol;
        return slot;
    }

    [Fact]
    public void CubesInTheRightSlotsShowTheMirrorHint()
    {
        var puzzle = Scene(() =>
        {
            // The floor's top face is at y 0, where released cubes come to rest.
            Solid("Floor", V(0, -5, 0), 10f);
            var p = Make<CubePuzzle>("CubePuzzle");
            p.slot1 = Slot("a", 0); p.slot2 = Slot("b", 2); p.slot3 = Slot("c", 4);
            p.correctSfx = Sfx(p.gameObject);
            p.mirrorHint = new GameObject("MirrorHint"); p.mirrorHint.SetActive(false);
            Cube("a", V(0, 1.5f, 0)); Cube("b", V(2, 1.5f, 0)); Cube("x", V(4, 1.5f, 0));
            return p;
        });
        // Each dropped cube settles at its slot's center; slot3 takes cube x although it expects
        // c, so the hint stays hidden.
        RunSeconds(1);
        Near(V(0, 1, 0), At("Cube a").position);
        Assert.Equal("x", puzzle.slot3.currentSymbol);
        Assert.False(puzzle.mirrorHint.activeSelf);

        // Moving the wrong cube out of the trigger clears the slot's symbol to an empty string.
        At("Cube x").position = V(6, 1, 0);
        Step();
        Assert.Equal("", puzzle.slot3.currentSymbol);
        // Once all three slots hold their expected symbols, the hint shows and correctSfx plays
        // exactly once.
        Cube("c", V(4, 1.5f, 0));
        RunSeconds(1);
        Assert.True(puzzle.mirrorHint.activeSelf);
        Assert.Equal(1, Plays(puzzle));

        // ReleaseCube resets the digit to -1 at once; the freed cube then falls to the floor,
        // where half its 0.2 size gives the 0.1 height.
        puzzle.slot1.ReleaseCube();
        Assert.Equal(-1, puzzle.slot1.currentDigit);
        RunSeconds(1);
        Assert.Equal(0.1f, At("Cube a").position.y, 2);
    }

    [Fact]
    public void CubeEnteringAnOccupiedSlotIsPushedAway()
    {
        NumberCube second = null;
        var slot = Scene(() =>
        {
            // The first cube falls into the slot; the second floats beside it with gravity off
            // until it is moved in.
            Cube("a", V(0, 1.3f, 0));
            (second = Cube("b", V(0.5f, 1, 0))).GetComponent<Rigidbody>().useGravity = false;
            return Slot("a", 0);
        });
        second.transform.position = V(0.25f, 1, 0);
        Run(2);
        Assert.Equal("a", slot.currentSymbol);
        Assert.Null(second.currentSlot);
        // The intruder is refused: it holds no slot and is pushed along +x at 2 units per second,
        // while the slot keeps cube a.
        Near(V(2, 1, 0), second.GetComponent<Rigidbody>().linearVelocity);
        RunSeconds(1);
        Assert.Equal("a", slot.currentSymbol);
    }

    BoxPuzzle box;
    Outline Ring(int i) => box.rings[i].GetComponent<Outline>();
    /// <summary>
    /// Free only while both movement and mouse look are enabled; working the box puzzle turns both
    /// off.
    /// </summary>
    bool Free => player.GetComponent<PlayerMovement>().canMove && cam.GetComponent<MouseLook>().canLook;
    /// <summary>
    /// Presses the key once per 45 degree step between the ring's yaw and the target, counting D as
    /// positive and A as negative. From 0 to 90 with D, a is 90, so two presses; with A,
    /// Repeat(-90, 360) is 270, so six.
    /// </summary>
    void Turn(int ring, float to, KeyCode key)
    {
        float a = (key == D ? 1 : -1) * (to - box.rings[ring].localEulerAngles.y);
        for (int n = Mathf.RoundToInt(Mathf.Repeat(a, 360) / 45); n > 0; n--) Press(key);
    }

    void BuildBox(params float[] targets) => Build(() =>
    {
        Bootstrap();
        Solid("Floor", V(0, -5, 0), 10f);
        Player(Vector3.up);
        player.gameObject.AddComponent<PlayerMovement>();
        cam.gameObject.AddComponent<MouseLook>().playerBody = player;
        cam.gameObject.AddComponent<CinemachineBrain>();
        box = Solid("Box", V(0, 1.6f, 1.5f), 0.5f).AddComponent<BoxPuzzle>();
        box.outline = box.gameObject.AddComponent<Outline>();
        box.targetAngles = targets;
        // One ring per target angle, all under the box at yaw 0.
        box.rings = targets.Select(_ => Make<Outline>("Ring", default, box.transform).transform).ToArray();
        box.lid = Make<Transform>("Lid", default, box.transform);
        box.lockObject = new GameObject("Lock");
        box.puzzleCam = Make<CinemachineCamera>("PuzzleCam", V(0, 2.4f, 1));
        box.playerCam = Make<CinemachineCamera>("PlayerCam", cam.localPosition, player);
        box.playerCam.Priority = 10;
    });

    [Fact]
    public void BoxPuzzleTurnsRingsAndOpensTheLid()
    {
        BuildBox(0f, 90f);
        Step();
        Assert.True(box.outline.enabled);
        // E enters the puzzle: the camera moves to the puzzle camera, the player is frozen, the
        // box outline goes off and ring 0 is outlined yellow.
        Press(E);
        Near(V(0, 2.4f, 1), cam.position);
        Assert.False(Free || box.outline.enabled);
        Assert.Equal(Color.yellow, Ring(0).OutlineColor);
        // A second E leaves the puzzle and clears the ring outline.
        Press(E);
        Assert.True(Free && !Ring(0).enabled);
        RunSeconds(0.6f);

        Press(E);
        // Ring 1 is still at 0 against its 90 target, so Space leaves the lock in place.
        Press(KeyCode.Space);
        Assert.True(box.lockObject.activeSelf);
        // Ring 0 already matches, so no keys are pressed; W selects ring 1, two D presses bring it
        // to 90, and S selects ring 0 again.
        Turn(0, 0, A);
        Press(W);
        Turn(1, 90, D);
        Press(S);
        Assert.True(Ring(0).enabled && !Ring(1).enabled);
        RunSeconds(1);
        Turned(Q(0, 90, 0), box.rings[1].localRotation);
        // With both rings in place, Space solves the box, hides the lock and clears the outline.
        Press(KeyCode.Space);
        Assert.False(box.lockObject.activeSelf || Ring(0).enabled);
        // Within three seconds control returns, the lid is turned 110 degrees about z and the
        // camera is back at 1.6.
        RunSeconds(3);
        Assert.True(Free);
        Turned(Q(0, 0, 110), box.lid.localRotation);
        Near(V(0, 1.6f, 0), cam.position);
    }

    /// <summary>
    /// Turn to 0 presses nothing, so the ring stays at 0 and is compared with the target: 5 and 355
    /// are five degrees away, the latter through wraparound, and 6 is not.
    /// </summary>
    [Theory, InlineData(5f, true), InlineData(355f, true), InlineData(6f, false)]
    public void BoxPuzzleAcceptsFiveDegreesEitherSideWithWrapAround(float target, bool solved)
    {
        BuildBox(target);
        Step();
        Press(E);
        Turn(0, 0, A);
        Press(KeyCode.Space);
        Assert.Equal(!solved, box.lockObject.activeSelf);
    }

    SequencePuzzle BuildSequence(int count, int empty = -1) => Scene(() =>
    {
        Bootstrap();
        Player(V(0, 1, -10));
        var p = Make<SequencePuzzle>("SequencePuzzle", V(0, 1.6f, 3));
        // The empty index gets a null entry, which the puzzle has to skip; the player starts 13
        // units from the puzzle.
        p.buttons = Enumerable.Range(0, count).Select(i => i == empty ? null : Solid("Button", V(i * 0.6f - 0.6f, 1.6f, 3), 0.3f).AddComponent<MeshRenderer>().transform).ToArray();
        p.onSolved = new UnityEvent();
        return p;
    });
    /// <summary>
    /// Runs seconds × 60 steps and records a button when its scale first rises above 1.05; it is
    /// counted again only after shrinking back.
    /// </summary>
    static List<int> Watch(SequencePuzzle p, float seconds)
    {
        var shown = new List<int>();
        var lit = new bool[p.buttons.Length];
        for (int f = 0; f < seconds * 60; f++)
        {
            Step();
            // The non-short-circuit & makes the assignment to lit run every frame; a null button
            // compares as not lit.
            for (int i = 0; i < lit.Length; i++)
                if (!lit[i] & (lit[i] = p.buttons[i]?.localScale.x > 1.05f)) shown.Add(i);
        }
        return shown;
    }
    void PressButton(SequencePuzzle p, int i, KeyCode key = E) { cam.LookAt(p.buttons[i]); Press(key); }
    static Color ColorOf(Transform button) => button.GetComponent<Renderer>().material.color;

    [Fact]
    public void SequencePuzzleShowsItsPatternAndSolvesWhenRepeated()
    {
        var p = BuildSequence(3);
        bool solved = false;
        p.onSolved.AddListener(() => solved = true);
        // From 13 units away the pattern is not played; once the player stands near, a four-step
        // pattern plays within four seconds.
        Assert.Empty(Watch(p, 1));
        player.position = V(0, 1, 0);
        var pattern = Watch(p, 4);
        Assert.Equal(4, pattern.Count);

        PressButton(p, pattern[0]);
        RunSeconds(0.5f);
        // After one correct press, R replays the same pattern.
        Press(R);
        Assert.Equal(pattern, Watch(p, 4));
        // E and Mouse0 both count as presses; repeating all four raises onSolved and plays
        // seqChord.
        for (int i = 0; i < 4; i++) PressButton(p, pattern[i], i % 2 == 0 ? E : Mouse0);
        Assert.True(solved);
        Assert.Contains(SoundsStarted, s => s.clip.name == "seqChord");
        RunSeconds(1);
        Assert.All(p.buttons, b => Assert.Equal(p.solvedColor, ColorOf(b)));
    }

    [Fact]
    public void SequencePuzzleWrongPressFlashesAndReplays()
    {
        var p = BuildSequence(3);
        player.position = V(0, 1, 0);
        var pattern = Watch(p, 4);
        // Adding 1 modulo 3 always picks a different button from the first in the pattern; all
        // buttons flash errorColor and the same pattern replays.
        PressButton(p, (pattern[0] + 1) % 3);
        Assert.All(p.buttons, b => Assert.Equal(p.errorColor, ColorOf(b)));
        Assert.Equal(pattern, Watch(p, 5));
    }

    [Fact]
    public void SequencePuzzleWithAnEmptyButtonSlotLeavesItOutOfThePattern()
    {
        var p = BuildSequence(3, empty: 1);
        bool solved = false;
        p.onSolved.AddListener(() => solved = true);
        player.position = V(0, 1, 0);
        var pattern = Watch(p, 4);
        Assert.Equal(4, pattern.Count);
        // Index 1 is null, so the pattern uses only 0 and 2 and can still be solved.
        Assert.DoesNotContain(1, pattern);
        foreach (int b in pattern) PressButton(p, b);
        Assert.True(solved);
    }

    [Fact]
    public void SequencePuzzleNeedsTwoButtons()
    {
        var p = BuildSequence(1);
        player.position = V(0, 1, 0);
        RunSeconds(3);
        Assert.False(p.enabled);
        // With one button the puzzle disables itself, logs exactly one error holding this fragment
        // and plays nothing.
        Assert.Contains("минимум 2 кнопки", Assert.Single(Errors));
        Assert.Empty(SoundsStarted);
    }

    [Fact]
    public void ClockShowsItsTimeAndSetTimeChangesIt()
    {
        var clock = Scene(() => { var c = Make<ClockDisplay>("Clock"); c.display = Make<TextMeshProUGUI>("Text"); return c; });
        // Without a call the display shows 2:18; SetTime replaces the text.
        Assert.Equal("2:18", clock.display.text);
        clock.SetTime("3:05");
        Assert.Equal("3:05", clock.display.text);
    }

    AudioSource ambience;
    AudioDucker BuildDucker() => Scene(() =>
    {
        Bootstrap(0.5f);
        // Its own volume of 0.8 is the value the ducker must restore.
        ambience = Make<AudioSource>("Ambience"); ambience.volume = 0.8f;
        var d = Make<AudioDucker>("AudioDuckManager");
        d.mixerTargets.Add(new AudioDucker.MixerTarget { mixer = mixer, exposedParam = "SFX" });
        d.mixerTargets.Add(new AudioDucker.MixerTarget { mixer = mixer, exposedParam = "Ambience" });
        d.audioSourceTargets.Add(new AudioDucker.AudioSourceTarget { source = ambience, duckedVolume = 0.1f });
        return d;
    });
    float Db => Level("SFXVolume");
    float Level(string param) { mixer.GetFloat(param, out float v); return v; }
    /// <summary>
    /// The decibel level of the 0.5 SFX volume given to Bootstrap: 20 × log10(0.5) ≈ -6.02.
    /// </summary>
    const float Half = -6.02f;

    [Fact]
    public void DuckLowersHoldsAndRestoresWithTheVignette()
    {
        var ducker = BuildDucker();
        ducker.Duck();
        // After 11 steps SFX is 10 dB below its setting and the vignette is at half its 0.65 peak
        // alpha; 13 steps later it is 20 dB down and the source is at 0.1.
        Run(11);
        Assert.Equal(Half - 10, Db, 1);
        var vignette = GameObject.Find("Vignette").GetComponent<RawImage>();
        Assert.Equal(0.65f / 2, vignette.color.a, 2);
        Run(13);
        Assert.Equal(Half - 20, Db, 2);
        Assert.Equal(0.1f, ambience.volume, 3);

        // During the hold the alpha keeps changing by over 0.01 across 170 frames but stays
        // between 0.52 and 0.78.
        var alphas = Enumerable.Range(0, 170).Select(_ => { Step(); return vignette.color.a; }).ToList();
        Assert.True(alphas.Max() - alphas.Min() > 0.01f && alphas.All(a => a > 0.52f && a < 0.78f));

        RunSeconds(2);
        Assert.Equal(Half, Db, 2);
        Assert.Equal(0.8f, ambience.volume, 3);
        Assert.Equal(0f, vignette.color.a);

        // With ignoreIfActive off, a second Duck two seconds in extends the duck: still over 1 dB
        // down at 5.4 seconds, restored three seconds later.
        ducker.ignoreIfActive = false;
        ducker.Duck();
        RunSeconds(2);
        ducker.Duck();
        RunSeconds(3.4f);
        Assert.True(Db < Half - 1f);
        RunSeconds(3);
        Assert.Equal(Half, Db, 2);
        Assert.Equal(0f, Level("AmbienceVolume"), 2);
        Assert.Equal(0.8f, ambience.volume, 3);

        // Loading another scene mid-duck still leaves the ambience level at 0 dB.
        ducker.Duck();
        RunSeconds(1);
        RegisterScene("Next", () => { });
        LoadScene("Next");
        Assert.Equal(0f, Level("AmbienceVolume"), 2);
    }

    [Fact]
    public void DuckCalledAgainWhileActiveIsIgnored()
    {
        var ducker = BuildDucker();
        ducker.Duck();
        RunSeconds(2);
        // With the default ignoreIfActive the second call adds nothing, so the level is restored
        // on the first duck's schedule.
        ducker.Duck();
        RunSeconds(3.4f);
        Assert.Equal(Half, Db, 2);
    }

    [Fact]
    public void DuckerDisabledMidDuckRestoresAtOnce()
    {
        var ducker = BuildDucker();
        ducker.Duck();
        RunSeconds(1);
        // Disabling restores SFX and source volume in the same frame, and nothing ducks them
        // afterwards.
        ducker.enabled = false;
        Assert.Equal(Half, Db, 2);
        Assert.Equal(0.8f, ambience.volume, 3);
        RunSeconds(3);
        Assert.Equal(Half, Db, 2);
    }

    /// <summary>
    /// Named after its mode, so At finds it and source names in SoundsStarted read as modes; sound
    /// 0 is the enum's first value.
    /// </summary>
    static ScarySoundEmitter Emitter(Mode mode, float x, Sound sound = 0)
    {
        var e = Make<ScarySoundEmitter>(mode.ToString(), V(x, 1, 0));
        e.triggerMode = mode; e.builtinSound = sound;
        return e;
    }

    [Fact]
    public void ScarySoundsPlayInEachMode()
    {
        ScarySoundEmitter manual = null;
        Build(() =>
        {
            Bootstrap();
            // Starting 50 units behind the row, without a camera, the player is out of reach of
            // the zone and proximity emitters.
            Player(V(0, 1, -50), false);
            var periodic = Emitter(Mode.Periodic, 0, Sound.Whisper);
            periodic.intervalMin = 1; periodic.intervalMax = 2; periodic.maxPlays = 3;
            Emitter(Mode.OnPlayerEnterZone, 10).clips = new[] { AudioClip.Create("Creak", 100, 1, 100, false) };
            At("OnPlayerEnterZone").gameObject.AddComponent<BoxCollider>().isTrigger = true;
            Emitter(Mode.OnPlayerProximity, 20, Sound.DistantScream);
            manual = Emitter(Mode.Manual, 30);
            Emitter(Mode.OnStartDelay, 40).startDelay = 2;
        });
        // The delayed emitter is silent at 1.9 seconds and has played once by 10; the periodic one
        // stops at its limit of three.
        RunSeconds(1.9f);
        Assert.Equal(0, Plays(At("OnStartDelay")));
        RunSeconds(8.1f);
        Assert.Equal(3, Plays(At("Periodic")));
        Assert.Equal(1, Plays(At("OnStartDelay")));
        Assert.Equal(0, Plays(At("OnPlayerEnterZone")) + Plays(At("OnPlayerProximity")));

        // The player enters the zone emitter's collider, then stands 5 units from the proximity
        // emitter, with a step after each move.
        player.position = V(10, 1, 0);
        Step();
        player.position = V(20, 1, -5);
        Step();
        Assert.True(manual.Play());
        // Distinct keeps one entry per emitter and clip; the built-in sounds give Scary_ clip
        // names and the clip list wins for the zone emitter.
        Assert.Equal(new[] { "Periodic Scary_Whisper", "OnStartDelay Scary_Branch", "OnPlayerEnterZone Creak",
            "OnPlayerProximity Scary_Scream", "Manual Scary_Branch" }, SoundsStarted.Select(s => s.source.name + " " + s.clip.name).Distinct());
    }

    [Fact]
    public void ScaryEmitterStopsAfterMaxPlays()
    {
        var e = Scene(() => { var manual = Emitter(Mode.Manual, 0); manual.maxPlays = 2; return manual; });
        // Play returns false once maxPlays is reached, and no sound starts.
        Assert.Equal(new[] { true, true, false }, new[] { e.Play(), e.Play(), e.Play() });
        Assert.Equal(2, Plays(e));
    }

    [Fact]
    public void ProximityEmitterRearmsOnlyBeyondAQuarterMoreThanItsRadius()
    {
        var e = Scene(() =>
        {
            Player(V(0, 1, 10), false);
            var near = Emitter(Mode.OnPlayerProximity, 0);
            near.proximityRadius = 4;
            return near;
        });
        // The sequence is lazy: each move and step runs only when Assert.Equal enumerates it. At
        // radius 4, 3.9 plays once; 4.9 is outside but under 5, a quarter beyond, so the next 3.9
        // stays silent; after 5.1 it plays again.
        var plays = new[] { 3.9f, 3f, 4.9f, 3.9f, 5.1f, 3.9f }.Select(z => { player.position = V(0, 1, z); Step(); return Plays(e); });
        Assert.Equal(new[] { 1, 1, 1, 1, 1, 2 }, plays);
    }
}
