/*
 * Scenario tests for doors, scene transitions, weather ambience, sleeping, monster chases and the
 * environment action. Each test builds objects through EngineHost.Build or a registered scene,
 * drives frames with Step, Tap and RunSeconds, and checks state at chosen times. Small factories
 * make colliders, triggers, a player on a floor, a camera rig and a transition UI. Fixtures such
 * as Ambience, Bedroom and Chase build a scene, fire its action and return the parts that several
 * tests inspect.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using PSXGame.Quests;
using PSXGame.Triggers;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static UnityEngine.EngineHost;
using Weather = EnvironmentController.WeatherType;

public class EnvironmentAndTransitionTests : EngineTest
{
    /// <summary>
    /// Assigns private instance fields by name through reflection. GetField only sees fields
    /// declared on the object's runtime type, so a misspelled name returns null and SetValue then
    /// throws; a value of the wrong type also throws.
    /// </summary>
    static void Set(object o, params (string field, object value)[] fields)
    {
        foreach (var (f, v) in fields) o.GetType().GetField(f, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(o, v);
    }
    static Vector3 V(float x, float y, float z) => new(x, y, z);
    /// <summary>
    /// Trigger defaults to true so doors and exits register the player overlapping them, while the
    /// floor passes false so the player stands on it. Size is the full box extent.
    /// </summary>
    static GameObject Box(string name, Vector3 at, Vector3 size, bool trigger = true)
    {
        var box = new GameObject(name).AddComponent<BoxCollider>();
        box.transform.position = at;
        (box.isTrigger, box.size) = (trigger, size);
        return box.gameObject;
    }
    static AudioClip Clip(string name) => AudioClip.Create(name, 44100, 1, 44100, false);
    static void Near(Vector3 expected, Vector3 actual) => Assert.True(Vector3.Distance(expected, actual) < 1e-3f, $"{expected} != {actual}");
    static bool Brain(Camera cam) => cam.GetComponent<CinemachineBrain>().enabled;
    /// <summary>
    /// True only when mouse look and the Cinemachine brain are both back on, which is how the tests
    /// tell that camera control was returned.
    /// </summary>
    static bool LookFree(Camera cam) => cam.GetComponent<MouseLook>().canLook && Brain(cam);
    static bool Fire(string id, GameObject source = null) => TriggerManager.Instance.TryFire(id, source);
    static bool Fired(string id) => TriggerManager.Instance.HasFired(id);
    static bool Played(string clip) => SoundsStarted.Any(s => s.clip.name == clip);

    static void Managers()
    {
        new GameObject("Settings").AddComponent<SettingsManager>();
        new GameObject("Triggers").AddComponent<TriggerManager>();
        new GameObject("Quests").AddComponent<QuestManager>();
    }

    /// <summary>
    /// Naming the object after the id lets GameObject.Find locate it later. With startEnabled false
    /// the trigger stays off until an action enables it.
    /// </summary>
    static GameObject Trigger(string id, bool startEnabled = true)
    {
        var data = ScriptableObject.CreateInstance<TriggerData>();
        (data.triggerID, data.startEnabled) = (id, startEnabled);
        var go = new GameObject(id);
        go.AddComponent<InteractTrigger>().Data = data;
        return go;
    }

    /// <summary>
    /// The floor's top is at y 0 (centre -0.5, height 1), so a player created at y 1 stands on it.
    /// </summary>
    static PlayerMovement Player(Vector3 at, float yaw = 0f)
    {
        Box("Floor", V(0, -0.5f, 0), V(100, 1, 100), trigger: false);
        var p = new GameObject("Player") { tag = "Player" };
        p.transform.SetPositionAndRotation(at, Quaternion.Euler(0f, yaw, 0f));
        return p.AddComponent<PlayerMovement>();
    }

    /// <summary>
    /// The root lifts the camera 0.6 above the player, so a player at y 1 puts the camera at y 1.6,
    /// the height the sleep and chase tests expect it to return to.
    /// </summary>
    static Camera Cam(Transform player)
    {
        var root = new GameObject("CameraRoot").transform;
        root.SetParent(player, false);
        root.localPosition = V(0, 0.6f, 0);
        var cam = new GameObject("Main Camera") { tag = "MainCamera" };
        cam.transform.SetParent(root, false);
        cam.AddComponent<CinemachineBrain>();
        cam.AddComponent<MouseLook>().playerBody = player;
        return cam.AddComponent<Camera>();
    }

    static TransitionUI UI()
    {
        var ui = new GameObject("TransitionUI").AddComponent<TransitionUI>();
        ui.hint = new GameObject("Hint");
        ui.vignette = new GameObject("Vignette");
        ui.fadeGroup = new GameObject("Fade").AddComponent<CanvasGroup>();
        ui.fadeDuration = 0.5f;
        return ui;
    }

    /// <summary>
    /// The player at (0, 1, 0) starts inside the 3 m door volume centred at z 1, so after one Step
    /// a tap of E opens the door and the creak starts. The checkpoints trace a half-second fade
    /// each way. At 0.25 s the image is about half opaque and the player has not moved; by 0.55 s
    /// the player is at x 20 under a fully opaque image, and 0.7 s later the image is clear.
    /// </summary>
    [Fact]
    public void DoorFadesOutMovesThePlayerAndFadesBackWithItsSound()
    {
        PlayerMovement player = null;
        Build(() =>
        {
            Managers();
            player = Player(V(0, 1, 0));
            var door = Box("Door", V(0, 1, 1), V(3, 3, 3)).AddComponent<Door>();
            door.destination = new GameObject("Dest").transform;
            door.destination.position = V(20, 1, 0);
            door.teleportSound = Clip("creak");
        });
        Step();
        Tap(KeyCode.E);
        Step();
        var fade = GameObject.Find("FadeImage").GetComponent<Image>();
        Assert.True(Played("creak"));

        RunSeconds(0.25f);
        Assert.InRange(fade.color.a, 0.3f, 0.7f);
        Assert.Equal(0f, player.transform.position.x, 3);

        RunSeconds(0.3f);
        Assert.Equal(20f, player.transform.position.x, 3);
        Assert.Equal(1f, fade.color.a);

        RunSeconds(0.7f);
        Assert.Equal(0f, fade.color.a);
    }

    /// <summary>
    /// The Cabin exit spans z 2 to 6 around the player at z 3, so the hint and vignette show after
    /// the first Step. Firing lamp before leaving checks that fired state outlives the scene load.
    /// The return through leave_forest restores the Cabin pose turned half round (30 + 180 = 210),
    /// enables cabin_secret, and sets hour 21 and snow on a single EnvironmentController.
    /// </summary>
    [Fact]
    public void TransitionsSaveTheStateFadeLoadAndReturnThePlayerToHisPose()
    {
        TransitionUI ui = null;
        RegisterScene("Cabin", () =>
        {
            Managers();
            Trigger("lamp");
            Trigger("cabin_secret", startEnabled: false);
            Player(V(2, 1, 3), 30f);
            new GameObject("Environment").AddComponent<EnvironmentController>().currentTime = 14f;
            ui = UI();
            var t = Box("Exit", V(2, 1, 4), V(2, 3, 4)).AddComponent<SceneTransitionTrigger>();
            t.nextSceneName = "Forest";
            t.transitionUI = ui;
            t.transitionSound = Clip("whoosh");
        });
        RegisterScene("Forest", () =>
        {
            Managers();
            Player(V(-5, 1, -5));
            Set(Trigger("leave_forest").AddComponent<SceneTransitionAction>(), ("sceneName", "Cabin"),
                ("enableTriggersOnTransition", new List<string> { "cabin_secret" }),
                ("changeTime", true), ("targetTime", 21f), ("changeWeather", true), ("targetWeather", Weather.Snow));
        });
        LoadScene("Cabin");
        Step();
        Assert.True(ui.hint.activeSelf && ui.vignette.activeSelf);
        Fire("lamp");

        Tap(KeyCode.E);
        Step();
        Assert.False(ui.hint.activeSelf);
        Assert.True(Played("whoosh"));
        RunSeconds(0.25f);
        Assert.InRange(ui.fadeGroup.alpha, 0.3f, 0.7f);
        Assert.Equal("Cabin", SceneManager.GetActiveScene().name);

        RunSeconds(0.3f);
        Assert.Equal("Forest", SceneManager.GetActiveScene().name);
        Step();
        var player = GameObject.FindWithTag("Player");
        Assert.Equal(-5f, player.transform.position.x, 3);
        Assert.True(Fired("lamp"));

        Fire("leave_forest", player);
        RunSeconds(0.6f);
        Assert.Equal("Cabin", SceneManager.GetActiveScene().name);
        Step();
        var pose = GameObject.FindWithTag("Player").transform;
        Near(V(2, 1, 3), pose.position);
        Assert.Equal(210f, pose.eulerAngles.y, 2);
        Assert.True(GameObject.Find("cabin_secret").GetComponent<InteractTrigger>().IsEnabled);
        Assert.Single(Object.FindObjectsByType<EnvironmentController>(FindObjectsSortMode.None));
        Assert.Equal((21f, Weather.Snow), (EnvironmentController.Instance.currentTime, EnvironmentController.Instance.currentWeather));
    }

    /// <summary>
    /// The stored quest key is removed even though the target scene Nowhere was never registered.
    /// The failed load logs an error naming that scene and leaves Cabin and its player in place.
    /// </summary>
    [Fact]
    public void TransitionWithNoActiveQuestToAnUnknownSceneDropsTheQuestKeyAndStays()
    {
        PlayerPrefs.SetString("active_quest_id", "q_old");
        RegisterScene("Cabin", () =>
        {
            Managers();
            Player(V(0, 1, 0));
            Set(Trigger("go").AddComponent<SceneTransitionAction>(), ("sceneName", "Nowhere"));
        });
        LoadScene("Cabin");
        Step();
        Fire("go");
        RunSeconds(1f);

        Assert.False(PlayerPrefs.HasKey("active_quest_id"));
        Assert.Contains(Errors, e => e.Contains("Nowhere"));
        Assert.Equal("Cabin", SceneManager.GetActiveScene().name);
        Assert.NotNull(GameObject.FindWithTag("Player"));
    }

    /// <summary>
    /// Sets one clip and volume per weather (Clear wind 0.6, Rain 0.8, Snow 0.5), none for Fog,
    /// with a 1 s crossfade. Callers find wind on sourceA after Step, so the controller starts on
    /// the Clear entry.
    /// </summary>
    static (WeatherAmbience, EnvironmentController) Ambience()
    {
        WeatherAmbience amb = null;
        Build(() =>
        {
            amb = new GameObject("Environment").AddComponent<EnvironmentController>().gameObject.AddComponent<WeatherAmbience>();
            amb.fadeDuration = 1f;
            WeatherAmbience.Entry Entry(Weather w, string clip, float vol) => new() { weather = w, clip = Clip(clip), volume = vol };
            amb.entries = new[] { Entry(Weather.Clear, "wind", 0.6f), Entry(Weather.Rain, "rain", 0.8f), Entry(Weather.Snow, "snow", 0.5f) };
        });
        Step();
        return (amb, EnvironmentController.Instance);
    }

    /// <summary>
    /// Halfway through the 1 s crossfade, the old source is near half of 0.6 (0.2 to 0.4 accepted)
    /// and the new one near half of 0.8 (0.3 to 0.5). After 1.1 s the old source has stopped and
    /// the new one holds the full 0.8.
    /// </summary>
    [Fact]
    public void AmbiencePlaysTheWeathersClipAndCrossfadesOnAChange()
    {
        var (amb, env) = Ambience();
        Assert.Equal("wind", amb.sourceA.clip.name);
        Assert.True(amb.sourceA.isPlaying);
        Assert.Equal(0.6f, amb.sourceA.volume, 3);

        env.SetWeather(Weather.Rain);
        RunSeconds(0.5f);
        Assert.InRange(amb.sourceA.volume, 0.2f, 0.4f);
        Assert.Equal("rain", amb.sourceB.clip.name);
        Assert.InRange(amb.sourceB.volume, 0.3f, 0.5f);

        RunSeconds(0.6f);
        Assert.False(amb.sourceA.isPlaying);
        Assert.True(amb.sourceB.isPlaying);
        Assert.Equal(0.8f, amb.sourceB.volume, 3);
    }

    /// <summary>
    /// Fog has no entry, so both sources fade out and stop. The second half checks the same thing
    /// starting from the middle of a crossfade to Rain.
    /// </summary>
    [Fact]
    public void WeatherWithNoAmbienceEntryFadesToSilence()
    {
        var (amb, env) = Ambience();
        env.SetWeather(Weather.Fog);
        RunSeconds(1.1f);
        Assert.False(amb.sourceA.isPlaying || amb.sourceB.isPlaying);

        env.SetWeather(Weather.Rain);
        RunSeconds(0.5f);
        env.SetWeather(Weather.Fog);
        RunSeconds(1.1f);
        Assert.False(amb.sourceA.isPlaying || amb.sourceB.isPlaying);
    }

    /// <summary>
    /// reached is sourceA's volume halfway through the Clear to Rain fade, about 0.3. Switching to
    /// Snow restarts a 1 s fade from that volume. After 0.5 s sourceA is near half of reached, and
    /// after 1.1 s it has stopped while sourceB plays snow at 0.5.
    /// </summary>
    [Fact]
    public void WeatherChangeDuringACrossfadeCutsItAndFadesOnFromTheReachedVolume()
    {
        var (amb, env) = Ambience();
        env.SetWeather(Weather.Rain);
        RunSeconds(0.5f);
        float reached = amb.sourceA.volume;

        env.SetWeather(Weather.Snow);
        RunSeconds(0.5f);
        Assert.Equal("snow", amb.sourceB.clip.name);
        Assert.InRange(amb.sourceA.volume, reached * 0.4f, reached * 0.6f);

        RunSeconds(0.6f);
        Assert.False(amb.sourceA.isPlaying);
        Assert.Equal(0.5f, amb.sourceB.volume, 3);
    }

    /// <summary>
    /// The bed's SleepAction sets the slept flag and fires morning when it finishes. The bed is
    /// fired before returning, so callers see a sleep already under way from hour 22.
    /// </summary>
    static (PlayerMovement, Camera, EnvironmentController, TransitionUI) Bedroom(string outside)
    {
        (PlayerMovement, Camera, EnvironmentController, TransitionUI) r = default;
        Build(() =>
        {
            Managers();
            var player = Player(V(1, 1, 1), 90f);
            var env = new GameObject("Environment").AddComponent<EnvironmentController>();
            env.currentTime = 22f;
            r = (player, Cam(player.transform), env, UI());
            Trigger("morning");
            Set(Trigger("bed").AddComponent<SleepAction>(), ("outsideSceneName", outside), ("transitionUI", r.Item4),
                ("onSleepFlagKey", "slept"), ("onSleepTriggerID", "morning"));
        });
        Step();
        Fire("bed");
        return r;
    }

    /// <summary>
    /// Going from hour 22 to hour 6 passes midnight, so the 2.05 s check expects an early hour (0.5
    /// to 4). At 0.55 s the camera is at OutsideCam's position (50, 10, 0) with the brain off. By
    /// 4.05 s the hour is 6, the flag and trigger are set, player_slept has carried 6, the outside
    /// scene is gone and the camera is back at (1, 1.6, 1). The player stays frozen until the 0.6 s
    /// fade-in ends.
    /// </summary>
    [Fact]
    public void SleepShowsTheOutsideRunsTimeToMorningAndGivesThePlayerBack()
    {
        RegisterScene("Outside", () => new GameObject("OutsideCam").transform.position = V(50, 10, 0));
        object slept = null;
        GameEventBus.Subscribe("player_slept", d => slept = d);
        var (player, cam, env, ui) = Bedroom("Outside");
        Assert.False(player.canMove);

        RunSeconds(0.55f);
        Near(V(50, 10, 0), cam.transform.position);
        Assert.False(Brain(cam));

        RunSeconds(1.5f);
        Assert.InRange(env.currentTime, 0.5f, 4f);

        RunSeconds(2f);
        Assert.Equal(6f, env.currentTime);
        Assert.True(GameFlags.Get("slept"));
        Assert.True(Fired("morning"));
        Assert.Equal(6f, slept);
        Assert.Null(GameObject.Find("OutsideCam"));
        Near(V(1, 1.6f, 1), cam.transform.position);
        Assert.False(player.canMove);

        RunSeconds(0.6f);
        Assert.Equal(0f, ui.fadeGroup.alpha);
        Assert.True(player.canMove && LookFree(cam));
    }

    /// <summary>
    /// An empty outside scene name skips the outside view without logging errors. Time still
    /// reaches 6 within 5 s, and the camera keeps its room position.
    /// </summary>
    [Fact]
    public void SleepWithNoOutsideSceneKeepsTheRoomViewAndStillWakesAtTheTargetHour()
    {
        var (player, cam, env, _) = Bedroom("");
        RunSeconds(5f);
        Assert.Equal(6f, env.currentTime);
        Assert.True(GameFlags.Get("slept") && player.canMove);
        Near(V(1, 1.6f, 1), cam.transform.position);
        Assert.Empty(Errors);
    }

    /// <summary>
    /// The optional ChaseCamPoint sits 2 m up and 1 m behind the monster's origin. The chase moves
    /// at 1 m/s and lasts 1 s, unless endByTrigger makes it wait for escaped. The chase trigger is
    /// fired before returning.
    /// </summary>
    static (PlayerMovement, Camera) Chase(bool endByTrigger, bool camPoint)
    {
        (PlayerMovement, Camera) r = default;
        Build(() =>
        {
            Managers();
            var player = Player(V(0, 1, 0));
            r = (player, Cam(player.transform));
            var monster = MakePrefab(new GameObject("Monster"));
            if (camPoint)
            {
                var point = new GameObject("ChaseCamPoint").transform;
                point.SetParent(monster.transform, false);
                point.localPosition = V(0, 2, -1);
            }
            Trigger("escaped");
            Set(Trigger("chase").AddComponent<MonsterChaseAction>(), ("monsterPrefab", monster), ("monsterSpeed", 1f),
                ("chaseDuration", 1f), ("endByTrigger", endByTrigger), ("onEndTriggerID", "escaped"), ("chaseMusic", Clip("chase")));
        });
        Step();
        Fire("chase");
        return r;
    }

    /// <summary>
    /// The clone appears 3 m behind the player, at (0, 1, -3), while the player is frozen. By 3.2 s
    /// the player has turned to yaw 180 to face it. By 5.7 s the player faces forward again and can
    /// move, while the camera rides the monster's first child with look and brain off. Within 2.5 s
    /// more the monster is gone, escaped has fired and the camera is back at (0, 1.6, 0).
    /// </summary>
    [Fact]
    public void MonsterSpawnsBehindThePlayerTurnsToItChasesOnCameraAndEndsByTime()
    {
        var (player, cam) = Chase(endByTrigger: false, camPoint: true);
        var monster = GameObject.Find("Monster(Clone)").transform;
        Near(V(0, 1, -3), monster.position);
        Assert.False(player.canMove);

        RunSeconds(3.2f);
        Assert.Equal(180f, player.transform.eulerAngles.y, 1);

        RunSeconds(2.5f);
        Assert.True(Quaternion.Angle(Quaternion.identity, player.transform.rotation) < 0.1f);
        Near(monster.GetChild(0).position, cam.transform.position);
        Assert.InRange(monster.position.z, -2.9f, -2.5f);
        Assert.True(player.canMove && Played("chase"));
        Assert.False(cam.GetComponent<MouseLook>().canLook || Brain(cam));

        RunSeconds(2.5f);
        Assert.Null(GameObject.Find("Monster(Clone)"));
        Assert.True(Fired("escaped"));
        Assert.True(LookFree(cam));
        Near(V(0, 1.6f, 0), cam.transform.position);
    }

    /// <summary>
    /// At 9 s the chase is far past its 1 s duration, yet the monster and the disabled brain remain
    /// until escaped fires.
    /// </summary>
    [Fact]
    public void ChaseSetToEndByTriggerOutlastsItsTimerUntilTheTriggerFires()
    {
        var (_, cam) = Chase(endByTrigger: true, camPoint: true);
        RunSeconds(9f);
        Assert.NotNull(GameObject.Find("Monster(Clone)"));
        Assert.False(Brain(cam));

        Fire("escaped");
        RunSeconds(1.5f);
        Assert.Null(GameObject.Find("Monster(Clone)"));
        Assert.True(Brain(cam));
    }

    /// <summary>
    /// Without a ChaseCamPoint the chase logs a warning, leaves no chase music playing and returns
    /// control. The monster stays and escaped never fires.
    /// </summary>
    [Fact]
    public void ChaseWithNoChaseCamPointWarnsAndGivesThePlayerBack()
    {
        var (player, cam) = Chase(endByTrigger: false, camPoint: false);
        RunSeconds(5.5f);
        Assert.True(Logged("'ChaseCamPoint' not found"));
        Assert.DoesNotContain(SoundsStarted, s => s.clip.name == "chase" && s.source.isPlaying);
        Assert.True(player.canMove && LookFree(cam));
        Assert.NotNull(GameObject.Find("Monster(Clone)"));
        Assert.False(Fired("escaped"));
    }

    /// <summary>
    /// Weather switches at once when dusk fires: one change event, rain effects on. Time animates
    /// over 2 s, and a value of about 16 at the halfway mark, against an end of 20, fits a linear
    /// run from 12. The final sun intensity of 0.025 is 0.05 times the preset's sunFactor of 0.5. A
    /// positive forward y means the light now points upward, unlike the straight-down -1 before
    /// firing.
    /// </summary>
    [Fact]
    public void SetEnvironmentActionRunsTimeToItsHourAndBlendsInTheWeather()
    {
        EnvironmentController env = null;
        GameObject rain = null;
        var changes = new List<Weather>();
        Build(() =>
        {
            Managers();
            env = new GameObject("Environment").AddComponent<EnvironmentController>();
            env.sun = new GameObject("Sun").AddComponent<Light>();
            rain = new GameObject("Rain");
            env.presets = new[] { new EnvironmentController.WeatherPreset { weather = Weather.Rain, effects = rain, sunFactor = 0.5f } };
            env.timeAnimationDuration = 2f;
            env.weatherTransitionDuration = 1f;
            Set(Trigger("dusk").AddComponent<SetEnvironmentAction>(), ("changeTime", true), ("targetTime", 20f),
                ("changeWeather", true), ("targetWeather", Weather.Rain));
        });
        // OnWeatherChanged is static, so the handler is removed at the end to stop later tests
        // from adding to this list.
        EnvironmentController.OnWeatherChanged += changes.Add;
        Step();
        Assert.False(rain.activeSelf);
        Assert.Equal(1f, env.sun.intensity, 3);
        Assert.Equal(-1f, env.sun.transform.forward.y, 3);

        Fire("dusk");
        Assert.Equal(Weather.Rain, env.currentWeather);
        Assert.Equal(new[] { Weather.Rain }, changes);
        Assert.True(rain.activeSelf);

        RunSeconds(1f);
        Assert.InRange(env.currentTime, 15.5f, 16.5f);
        RunSeconds(1.1f);
        Assert.Equal(20f, env.currentTime);
        Assert.Equal(0.05f * 0.5f, env.sun.intensity, 4);
        Assert.True(env.sun.transform.forward.y > 0f);
        EnvironmentController.OnWeatherChanged -= changes.Add;
    }
}
