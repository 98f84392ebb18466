/*
 * Tests the trigger system: each trigger type with its TriggerData asset, the conditions that gate
 * firing, the actions that run and undo, and TriggerManager's rules for enabling, one-shot use,
 * chaining and keeping state across a scene load. Every scene gets a TriggerManager first.
 * Triggers are fired either through the scene, by player movement, time or raised events, or
 * directly with TriggerManager.TryFire. Results are observed through the trigger_fired event on
 * GameEventBus, whose payload is the trigger ID, and through GameFlags, which each test resets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using PSXGame.Quests;
using PSXGame.Triggers;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using Xunit;

public class TriggerTests : EngineTest
{
    /// <summary>
    /// Payload of every trigger_fired event, in order, filled by the subscription made in the
    /// constructor.
    /// </summary>
    readonly List<object> _fired = new();

    public TriggerTests()
    {
        // Clears the flags so none set by an earlier test leak into this one.
        GameFlags.ResetAll();
        GameEventBus.Subscribe("trigger_fired", _fired.Add);
    }

    /// <summary>
    /// Walks up the base types so non-public fields declared on a base class are found too; throws
    /// ArgumentException naming the field when no type declares it.
    /// </summary>
    static void Set(object o, string field, object value)
    {
        for (var t = o.GetType(); t != null; t = t.BaseType)
        {
            var f = t.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (f != null) { f.SetValue(o, value); return; }
        }
        throw new ArgumentException(field);
    }

    static TriggerManager Manager => TriggerManager.Instance;

    // Inside a build: the trigger's fields (and its components') are set before it wakes.
    static T Trigger<T>(string id, bool oneShot = true, bool startEnabled = true, Action<GameObject> setup = null) where T : BaseTrigger
    {
        var go = new GameObject(id);
        // A 2 × 2 × 2 box around the trigger: a player 0.5 from its center is inside, one at 10 is
        // outside.
        if (typeof(T) == typeof(TriggerZone)) go.AddComponent<BoxCollider>().size = new Vector3(2, 2, 2);
        // Setup runs before the trigger component is added, so its conditions and actions are
        // already on the object.
        setup?.Invoke(go);
        var t = go.AddComponent<T>();
        t.Data = ScriptableObject.CreateInstance<TriggerData>();
        t.Data.triggerID = id; t.Data.oneShot = oneShot; t.Data.startEnabled = startEnabled;
        return t;
    }

    static T Add<T>(GameObject go, params (string field, object value)[] fields) where T : Component
    {
        var c = go.AddComponent<T>();
        foreach (var (f, v) in fields) Set(c, f, v);
        return c;
    }

    static GameObject Player(Vector3 at)
    {
        var p = new GameObject("Player") { tag = "Player" };
        p.AddComponent<CharacterController>();
        p.transform.position = at;
        return p;
    }

    /// <summary>
    /// The TriggerManager is created before the test's objects, so TriggerManager.Instance exists
    /// in every scene built here.
    /// </summary>
    static void BuildScene(Action builder) => EngineHost.Build(() =>
    {
        new GameObject("TriggerManager").AddComponent<TriggerManager>();
        builder();
    });

    static AudioClip Clip(string name) => AudioClip.Create(name, 44100, 1, 44100, false);
    static bool Near(Vector3 a, Vector3 b) => Vector3.Distance(a, b) < 1e-3f;

    [Fact]
    public void ZoneFiresForThePlayerOnlyAndRaisesExit()
    {
        GameObject player = null, crate = null;
        BuildScene(() =>
        {
            // With fireOnExit set, leaving the zone raises hall_exit with the exiting object.
            Set(Trigger<TriggerZone>("hall", setup: go => Add<SetGameFlagAction>(go, ("flagKey", "hall_seen"))), "fireOnExit", true);
            player = Player(new Vector3(10, 0, 0));
            crate = new GameObject("Crate");
            crate.AddComponent<Rigidbody>().useGravity = false;
            crate.AddComponent<BoxCollider>();
            crate.transform.position = new Vector3(-10, 0, 0);
        });
        object exited = null;
        GameEventBus.Subscribe("hall_exit", o => exited = o);
        EngineHost.Step();

        // A non-player rigidbody entering the zone fires nothing.
        crate.transform.position = Vector3.zero;
        EngineHost.Step();
        Assert.Empty(_fired);

        // The player entering fires hall, and its SetGameFlagAction sets hall_seen.
        player.transform.position = new Vector3(0.5f, 0, 0);
        EngineHost.Step();
        Assert.Equal(new object[] { "hall" }, _fired);
        Assert.True(GameFlags.Get("hall_seen"));

        player.transform.position = new Vector3(10, 0, 0);
        EngineHost.Step();
        Assert.Same(player, exited);
    }

    [Theory]
    [InlineData(false, "do")]
    [InlineData(true, "do undo do undo do")]
    public void TimedTriggerFiresOnceOrRepeatsUndoingFirst(bool repeat, string expected)
    {
        var log = new List<string>();
        BuildScene(() =>
        {
            // Both events write to one list, so the order of do and undo shows.
            var t = Trigger<TimedTrigger>("clock", oneShot: false, setup: go => Add<UnityEventAction>(go,
                ("onExecute", Event(() => log.Add("do"))), ("onUndo", Event(() => log.Add("undo")))));
            Set(t, "delay", 1f);
            Set(t, "repeat", repeat);
        });

        // With a 1 second delay nothing fires by 0.9 s. Without repeat it runs once; with repeat
        // it fires at about 1, 2 and 3 s, undoing the last run before each new one: three do and
        // two undo.
        EngineHost.RunSeconds(0.9f);
        Assert.Empty(log);
        EngineHost.RunSeconds(2.6f);
        Assert.Equal(expected, string.Join(" ", log));
    }

    static UnityEvent Event(UnityAction call) { var e = new UnityEvent(); e.AddListener(call); return e; }

    [Fact]
    public void InteractTriggerWorksOnlyInRange()
    {
        GameObject player = null;
        InteractTrigger t = null;
        BuildScene(() => { player = Player(new Vector3(5, 0, 0)); t = Trigger<InteractTrigger>("well"); });
        EngineHost.Step();

        // At 5 units Interact does nothing; at 1.5 it fires well and the default prompt text is
        // returned.
        t.Interact(player);
        Assert.False(t.IsInRange());
        Assert.Empty(_fired);

        player.transform.position = new Vector3(1.5f, 0, 0);
        Assert.True(t.IsInRange());
        t.Interact(player);
        Assert.Equal(new object[] { "well" }, _fired);
        Assert.Equal("Взаимодействовать", t.GetPromptText());
    }

    [Fact]
    public void ProximityFiresOnEntryOnlyAndRaisesExit()
    {
        GameObject player = null;
        BuildScene(() =>
        {
            player = Player(new Vector3(10, 0, 0));
            Set(Trigger<ProximityTrigger>("grave", oneShot: false), "radius", 3f);
        });
        object exited = null;
        GameEventBus.Subscribe("grave_exit", o => exited = o);
        // Entering the 3 unit radius fires once although the trigger is not one-shot; no exit is
        // raised while the player stays, and leaving raises grave_exit with the player.
        EngineHost.RunSeconds(0.6f);
        Assert.Empty(_fired);

        player.transform.position = new Vector3(2, 0, 0);
        EngineHost.RunSeconds(2f);
        Assert.Equal(new object[] { "grave" }, _fired);
        Assert.Null(exited);

        player.transform.position = new Vector3(10, 0, 0);
        EngineHost.RunSeconds(0.6f);
        Assert.Same(player, exited);
    }

    [Fact]
    public void EventTriggersThenSequenceOnceAllRequiredFired()
    {
        BuildScene(() =>
        {
            Set(Trigger<EventTrigger>("bell"), "listenEvent", "bell_rung");
            Set(Trigger<EventTrigger>("candle"), "listenEvent", "candle_lit");
            Set(Trigger<SequenceTrigger>("ritual"), "requiredTriggerIDs", new[] { "bell", "candle" });
        });
        EngineHost.Step();

        // Each event trigger fires when its event is raised; the sequence fires right after the
        // last of its required IDs, in any order.
        GameEventBus.Raise("candle_lit");
        Assert.Equal(new object[] { "candle" }, _fired);
        GameEventBus.Raise("bell_rung");
        Assert.Equal(new object[] { "candle", "bell", "ritual" }, _fired);
    }

    [Fact]
    public void FlagFiredAndItemConditions()
    {
        BuildScene(() =>
        {
            Trigger<InteractTrigger>("fuse");
            Trigger<InteractTrigger>("door", oneShot: false, setup: go =>
            {
                Add<GameFlagCondition>(go, ("flagKey", "power"));
                Add<TriggerFiredCondition>(go, ("triggerID", "fuse"));
            });
            Trigger<InteractTrigger>("chest", oneShot: false, setup: go => Add<HasItemCondition>(go, ("itemID", "key_01")));
        });
        EngineHost.Step();

        // door needs the power flag and fuse fired: with only the flag it fails, with both it
        // passes, and clearing the flag fails it again.
        GameFlags.Set("power", true);
        Assert.False(Manager.TryFire("door"));
        Manager.TryFire("fuse");
        Assert.True(Manager.TryFire("door"));
        GameFlags.Set("power", false);
        Assert.False(Manager.TryFire("door"));

        // chest fails without an InventoryManager and while another item is held, and passes with
        // key_01.
        Assert.False(Manager.TryFire("chest"));
        EngineHost.Build(() => new GameObject("Inventory").AddComponent<InventoryManager>());
        EngineHost.Step();
        InventoryManager.Instance.heldItemID = "lamp";
        Assert.False(Manager.TryFire("chest"));
        InventoryManager.Instance.heldItemID = "key_01";
        Assert.True(Manager.TryFire("chest"));
    }

    [Fact]
    public void PlayerLookingAndTimeSinceLoad()
    {
        GameObject cam = null;
        BuildScene(() =>
        {
            Player(Vector3.zero);
            cam = new GameObject("Camera") { tag = "MainCamera" };
            cam.AddComponent<Camera>();
            Trigger<InteractTrigger>("stare", oneShot: false, setup: go =>
            {
                // The camera at the origin looks along +z straight at the trigger 5 units ahead; a
                // 90 degree yaw turns it away and the condition fails.
                go.transform.position = new Vector3(0, 0, 5);
                Add<PlayerLookingCondition>(go);
            });
            Trigger<InteractTrigger>("late", oneShot: false, setup: go => Add<TimeSinceLoadCondition>(go, ("minSeconds", 2f)));
        });
        EngineHost.Step();

        Assert.True(Manager.TryFire("stare"));
        cam.transform.rotation = Quaternion.Euler(0, 90, 0);
        Assert.False(Manager.TryFire("stare"));

        // Two seconds must pass since load before late passes.
        Assert.False(Manager.TryFire("late"));
        EngineHost.RunSeconds(2f);
        Assert.True(Manager.TryFire("late"));
    }

    [Theory]
    [InlineData(23f, 20f, 6f, true)]
    [InlineData(12f, 20f, 6f, false)]
    [InlineData(12f, 8f, 18f, true)]
    [InlineData(-1f, 20f, 6f, true)]
    [InlineData(-1f, 8f, 18f, false)]
    public void TimeOfDayReadsTheEnvironmentHour(float hour, float from, float to, bool passes)
    {
        // 20 to 6 wraps past midnight, so 23 passes and 12 fails, while 12 lies inside 8 to 18.
        // Without an EnvironmentController (hour -1) the wrapping window passes and 8 to 18 fails.
        BuildScene(() =>
        {
            if (hour >= 0) new GameObject("Environment").AddComponent<EnvironmentController>().currentTime = hour;
            Trigger<InteractTrigger>("night", setup: go => Add<TimeOfDayCondition>(go, ("fromHour", from), ("toHour", to)));
        });
        EngineHost.Step();

        Assert.Equal(passes, Manager.TryFire("night"));
    }

    [Fact]
    public void RandomChancePassesAboutThatOften()
    {
        BuildScene(() => Trigger<InteractTrigger>("creak", oneShot: false, setup: go => Add<RandomChanceCondition>(go, ("chance", 0.3f))));
        EngineHost.Step();
        // Seeding after the build makes the 1000 draws repeatable; at 0.3 about 300 passes are
        // expected, give or take 50.
        UnityEngine.Random.InitState(7);

        int passed = Enumerable.Range(0, 1000).Count(_ => Manager.TryFire("creak"));
        Assert.InRange(passed, 250, 350);
    }

    [Fact]
    public void ActionsRunAndUndo()
    {
        var log = new List<string>();
        var scream = Clip("scream");
        var sfx = new AudioMixer("Mixer", "MasterVolume", "SFXVolume").FindMatchingGroups("SFX")[0];
        GameObject lamp = null, door = null;
        BaseTrigger act = null, other = null;
        BuildScene(() =>
        {
            new GameObject("AudioRouter").AddComponent<AudioRouter>().sfxGroup = sfx;
            other = Trigger<InteractTrigger>("other");
            lamp = new GameObject("Lamp");
            lamp.SetActive(false);
            door = new GameObject("Door");
            act = Trigger<InteractTrigger>("act", setup: go =>
            {
                go.transform.position = new Vector3(3, 0, 0);
                Add<UnityEventAction>(go, ("onExecute", Event(() => log.Add("do"))), ("onUndo", Event(() => log.Add("undo"))));
                Add<SetGameFlagAction>(go, ("flagKey", "lit"));
                // The sound starts on a new source at the trigger's position, routed to the
                // AudioRouter's SFX group at volume 0.5.
                Add<PlaySoundAction>(go, ("clip", scream), ("volume", 0.5f));
                Add<ToggleObjectAction>(go, ("targets", new List<GameObject> { lamp }));
                Add<ToggleTriggerAction>(go, ("triggerID", "other"), ("enable", false));
                Add<MoveObjectAction>(go, ("target", door.transform), ("targetOffset", new Vector3(0, 2, 0)));
            });
        });
        EngineHost.Step();

        Assert.True(Manager.TryFire("act"));
        Assert.Equal(new[] { "do" }, log);
        Assert.True(GameFlags.Get("lit"));
        Assert.True(lamp.activeSelf);
        Assert.False(other.IsEnabled);
        var (source, clip) = Assert.Single(EngineHost.SoundsStarted);
        Assert.Same(scream, clip);
        Assert.Same(sfx, source.outputAudioMixerGroup);
        Assert.Equal(0.5f, source.volume);
        Assert.True(Near(new Vector3(3, 0, 0), source.transform.position));
        // The door reaches its offset by 0.6 s; by 1.1 s the 1 second clip has ended and its
        // source is destroyed, which the == null check detects.
        EngineHost.RunSeconds(0.6f);
        Assert.True(Near(new Vector3(0, 2, 0), door.transform.position));
        EngineHost.RunSeconds(0.5f);
        Assert.True(source == null);

        // UndoActions reverses each action: the undo event logs, the flag clears, the lamp hides,
        // the other trigger is enabled again and the door returns to the origin.
        act.UndoActions();
        EngineHost.RunSeconds(0.6f);
        Assert.Equal(new[] { "do", "undo" }, log);
        Assert.False(GameFlags.Get("lit"));
        Assert.False(lamp.activeSelf);
        Assert.True(other.IsEnabled);
        Assert.True(Near(Vector3.zero, door.transform.position));
    }

    [Fact]
    public void SoundAtTheSourceWithoutRouterKeepsItsOutput()
    {
        GameObject player = null;
        BuildScene(() =>
        {
            player = Player(new Vector3(10, 0, 0));
            // With atTriggerPosition false the sound is placed at the player; without an
            // AudioRouter the source keeps a null mixer output.
            Trigger<TriggerZone>("creak", setup: go => Add<PlaySoundAction>(go, ("clip", Clip("creak")), ("atTriggerPosition", false)));
        });
        EngineHost.Step();
        player.transform.position = new Vector3(0.5f, 0, 0.5f);
        EngineHost.Step();

        var (source, _) = Assert.Single(EngineHost.SoundsStarted);
        Assert.True(Near(player.transform.position, source.transform.position));
        Assert.Null(source.outputAudioMixerGroup);
    }

    [Fact]
    public void Rules_UnknownDisabledAndSpentOneShotDoNotFire()
    {
        BuildScene(() => Trigger<InteractTrigger>("lamp", startEnabled: false));
        EngineHost.Step();

        // Unknown and disabled triggers fail; after Enable the one-shot fires once, refuses again,
        // reports HasFired and raises one event.
        Assert.False(Manager.TryFire("nothing"));
        Assert.False(Manager.TryFire("lamp"));
        Manager.Enable("lamp");
        Assert.True(Manager.TryFire("lamp"));
        Assert.False(Manager.TryFire("lamp"));
        Assert.True(Manager.HasFired("lamp"));
        Assert.Equal(new object[] { "lamp" }, _fired);
    }

    [Theory]
    [InlineData(ConditionMode.All, false)]
    [InlineData(ConditionMode.Any, true)]
    public void Rules_AnyNeedsOneConditionAllNeedsEvery(ConditionMode mode, bool passes)
    {
        BuildScene(() => Trigger<InteractTrigger>("gate", setup: go =>
        {
            Add<GameFlagCondition>(go, ("flagKey", "a"));
            Add<GameFlagCondition>(go, ("flagKey", "b"));
        }).Data.conditionMode = mode);
        EngineHost.Step();
        // Only flag a is set, so All fails and Any passes.
        GameFlags.Set("a", true);

        Assert.Equal(passes, Manager.TryFire("gate"));
    }

    [Fact]
    public void Rules_ChainFiresTheNextTriggerAfterItsDelay()
    {
        BuildScene(() =>
        {
            var first = Trigger<InteractTrigger>("knock");
            first.Data.onCompleteTrigger = Trigger<InteractTrigger>("scream").Data;
            first.Data.chainDelay = 1f;
        });
        EngineHost.Step();

        // scream follows after the 1 second chainDelay: only knock has fired at 0.9 s, both by 1.1
        // s.
        Manager.TryFire("knock");
        EngineHost.RunSeconds(0.9f);
        Assert.Equal(new object[] { "knock" }, _fired);
        EngineHost.RunSeconds(0.2f);
        Assert.Equal(new object[] { "knock", "scream" }, _fired);
    }

    [Fact]
    public void Rules_StateAndEnablesForTheNextSceneCarryAcrossItsLoad()
    {
        // House fires house_door, then exit, whose SceneTransitionAction loads Forest with owl to
        // enable and wind to disable.
        EngineHost.RegisterScene("House", () =>
        {
            new GameObject("TriggerManager").AddComponent<TriggerManager>();
            new GameObject("QuestManager").AddComponent<QuestManager>();
            Trigger<InteractTrigger>("house_door");
            Trigger<InteractTrigger>("exit", setup: go => Add<SceneTransitionAction>(go, ("sceneName", "Forest"),
                ("enableTriggersOnTransition", new List<string> { "owl" }),
                ("disableTriggersOnTransition", new List<string> { "wind" })));
        });
        EngineHost.RegisterScene("Forest", () =>
        {
            new GameObject("TriggerManager").AddComponent<TriggerManager>();
            Trigger<InteractTrigger>("house_door");
            Trigger<InteractTrigger>("owl", startEnabled: false);
            Trigger<InteractTrigger>("wind");
            Trigger<InteractTrigger>("path", setup: go => Add<TriggerFiredCondition>(go, ("triggerID", "house_door")));
        });
        EngineHost.LoadScene("House");
        EngineHost.Step();

        Manager.TryFire("house_door");
        Manager.TryFire("exit");
        // The load finishes within 0.6 s, and the pending enables are saved under trigger_save.
        EngineHost.RunSeconds(0.6f);

        Assert.Equal("Forest", SceneManager.GetActiveScene().name);
        Assert.Contains("\"owl\"", PlayerPrefs.GetString("trigger_save"));
        // In Forest the one-shot house_door counts as fired, owl is enabled despite startEnabled
        // false, wind is disabled, and path's condition on house_door passes.
        Assert.False(Manager.TryFire("house_door"));
        Assert.True(Manager.TryFire("owl"));
        Assert.False(Manager.TryFire("wind"));
        Assert.True(Manager.TryFire("path"));
    }
}
