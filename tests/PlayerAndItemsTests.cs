/*
 * Tests for player movement, stamina, footsteps, mouse look, animation, item handling, the
 * furnace, item persistence across scenes, persistent objects and delivery zones. Scene builds a
 * managers object, a ground box whose tag names the footstep surface, a fully rigged player, and
 * then any extra objects. The fields point at the current rig and are reassigned each time Player
 * runs, including inside scenes loaded later, so after a load they refer to the new player. Input
 * goes through EngineHost, and results are read from transforms, UI anchors, audio and WorldState.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using PSXGame.Quests;
using PSXGame.Triggers;
using UnityEngine;
using UnityEngine.Animations.Rigging;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;
using Xunit;

public class PlayerAndItemsTests : EngineTest
{
    ItemDatabase db;
    InventoryManager inv;
    GameObject player, cam;
    PlayerMovement move;
    StaminaBar stamina;
    FootstepSystem feet;
    TwoBoneIKConstraint ik;
    Transform hand;

    static WorldState World => WorldState.Instance;
    /// <summary>
    /// Finds every loaded pickup, whether held or loose; the scene tests use it to count what a
    /// load has spawned.
    /// </summary>
    static ItemPickup[] Items => UnityEngine.Object.FindObjectsByType<ItemPickup>(FindObjectsSortMode.None);
    static AudioClip Clip(string name) => AudioClip.Create(name, 4410, 1, 44100, false);
    /// <summary>
    /// Makes distinct clips named name0, name1 and so on, so checks can tell which pool a step came
    /// from and whether two steps repeat.
    /// </summary>
    static AudioClip[] Clips(string name, int n) => Enumerable.Range(0, n).Select(i => Clip(name + i)).ToArray();
    /// <summary>
    /// The extra Step lets the tapped key be handled before the test asserts.
    /// </summary>
    static void Press(KeyCode key) { EngineHost.Tap(key); EngineHost.Step(); }
    /// <summary>
    /// The subscription is never removed; the base constructor's GameEventBus.Clear drops it before
    /// the next test.
    /// </summary>
    static List<object> Events(string name) { var l = new List<object>(); GameEventBus.Subscribe(name, l.Add); return l; }
    /// <summary>
    /// Only sounds started on the footstep source count, so breathing and other audio are excluded.
    /// </summary>
    List<AudioClip> Steps() => EngineHost.SoundsStarted.Where(s => s.source == feet.audioSource).Select(s => s.clip).ToList();
    /// <summary>
    /// Sets the yaw directly, bypassing mouse look, to aim the player at a shelf, the furnace or
    /// behind.
    /// </summary>
    void Face(float yaw) => player.transform.rotation = Quaternion.Euler(0, yaw, 0);

    static GameObject Child(GameObject parent, string name, Vector3 local = default)
    {
        var g = new GameObject(name);
        g.transform.SetParent(parent.transform, false);
        g.transform.localPosition = local;
        return g;
    }

    /// <summary>
    /// Builds a solid box. The tag matters for the ground, where it selects the footstep surface.
    /// </summary>
    static GameObject Box(string name, Vector3 pos, Vector3 size, string tag = "Untagged")
    {
        var g = new GameObject(name) { tag = tag };
        g.transform.position = pos;
        g.AddComponent<BoxCollider>().size = size;
        return g;
    }

    // A shelf whose top is at eye height (1.45 m), for items at (x, 1.6, z).
    static void Shelf(float x, float z) => Box("Shelf", new Vector3(x, 0.725f, z), new Vector3(1, 1.45f, 1.5f));

    /// <summary>
    /// Builds a 0.3 m box with a Rigidbody, so it falls, rests and can be thrown. The outline
    /// starts off so a test can see that looking at the item turns it on.
    /// </summary>
    static ItemPickup Item(string id, ItemType type, Vector3 pos)
    {
        var g = Box(id, pos, Vector3.one * 0.3f);
        g.AddComponent<Rigidbody>();
        g.AddComponent<Outline>().enabled = false;
        var p = g.AddComponent<ItemPickup>();
        p.itemID = id; p.itemType = type; p.itemName = id;
        return p;
    }

    static ItemPickup Torch(Vector3 pos)
    {
        var p = Item("torch", ItemType.Flashlight, pos);
        p.gameObject.AddComponent<FlashlightController>().flashlight = Child(p.gameObject, "Beam").AddComponent<Light>();
        return p;
    }

    static ItemPickup Zippo(Vector3 pos)
    {
        var p = Item("zippo", ItemType.Lighter, pos);
        p.gameObject.AddComponent<LighterController>().flame = Child(p.gameObject, "Flame");
        return p;
    }

    void Managers()
    {
        var m = new GameObject("Managers");
        m.AddComponent<WorldState>();
        inv = m.AddComponent<InventoryManager>();
        db = m.AddComponent<ItemDatabase>();
        m.AddComponent<SettingsManager>().mixer = new AudioMixer("Mixer", "MasterVolume", "SFXVolume");
    }

    /// <summary>
    /// Registers a prefab for the item's type in the database. The held-item and respawn tests call
    /// this before relying on an item that was never placed in their scene.
    /// </summary>
    void Prefab(ItemPickup p) => db.items.Add(new ItemDatabase.Entry { type = p.itemType, prefab = EngineHost.MakePrefab(p.gameObject) });

    /// <summary>
    /// Makes the player start holding an item only through the inventory fields; after a Step, the
    /// hand holds an instance with that id.
    /// </summary>
    void Hold(ItemPickup prefab, string id)
    {
        Prefab(prefab);
        inv.heldItemType = prefab.itemType;
        inv.heldItemID = id;
    }

    /// <summary>
    /// Builds the rig the tests inspect: breathing audio, a stamina bar made of two fills and a
    /// group, footsteps with a snow pool of 3 walk and 2 run clips, and an animated model. It adds
    /// a camera 0.6 m up that carries look, interaction, the hand offset and the arm IK.
    /// </summary>
    void Player(Vector3 pos)
    {
        player = new GameObject("Player");
        player.layer = LayerMask.NameToLayer("Player");
        player.transform.position = pos;
        move = player.AddComponent<PlayerMovement>();
        move.breathingEnabled = true;
        move.breathingAudioSource = Child(player, "Breath").AddComponent<AudioSource>();
        move.breathingClip = Clip("breath");
        stamina = player.AddComponent<StaminaBar>();
        stamina.fillLeft = new GameObject("FillLeft").AddComponent<RectTransform>();
        stamina.fillRight = new GameObject("FillRight").AddComponent<RectTransform>();
        stamina.barGroup = new GameObject("Bar").AddComponent<CanvasGroup>();
        feet = player.AddComponent<FootstepSystem>();
        feet.audioSource = player.AddComponent<AudioSource>();
        feet.rayStart = player.transform;
        feet.surfaces = new[] { new FootstepSystem.SurfaceFootsteps { surfaceTag = "snow", walkClips = Clips("walk", 3), runClips = Clips("run", 2) } };
        Child(player, "Model").AddComponent<PlayerAnimator>().movement = move;

        cam = Child(player, "Camera", new Vector3(0, 0.6f, 0));
        cam.tag = "MainCamera";
        cam.AddComponent<MouseLook>().playerBody = player.transform;
        hand = Child(cam, "Hand", new Vector3(0.3f, -0.3f, 0.5f)).transform;
        var hands = cam.AddComponent<PlayerInteraction>();
        hands.playerCamera = cam.AddComponent<Camera>();
        hands.rightHand = hand;
        hands.rightArmIK = ik = Child(player, "ArmIK").AddComponent<TwoBoneIKConstraint>();
        hands.rightHandTarget = Child(player, "HandTarget").transform;
    }

    /// <summary>
    /// The ground's top is at y 0, and its tag names the surface; the player starts at y, which
    /// defaults to 1.
    /// </summary>
    void Level(string ground = "snow", float y = 1f)
    {
        Box("Ground", new Vector3(0, -0.5f, 0), new Vector3(60, 1, 60), ground);
        Player(new Vector3(0, y, 0));
    }

    /// <summary>
    /// Extras run after the managers and the player exist, so they can use db and inv.
    /// </summary>
    void Scene(Action extra = null, string ground = "snow", float y = 1f)
        => EngineHost.Build(() => { Managers(); Level(ground, y); extra?.Invoke(); });

    /// <summary>
    /// Spawned at y 3, the player falls and lands at y 1 within a second. Holding W for 1 s covers
    /// 3 m with two or three walk steps, so walking is 3 m/s. Adding shift covers 7 m in the next
    /// second, with run clips. Releasing W stops footstep audio on the next frame.
    /// </summary>
    [Fact]
    public void WalksAndRunsByTheBindingsLandsAndSteps()
    {
        Scene(y: 3f);
        EngineHost.RunSeconds(1);
        Assert.Equal(1f, player.transform.position.y, 3);

        EngineHost.Hold(KeyCode.W);
        EngineHost.RunSeconds(1);
        float z = player.transform.position.z;
        Assert.Equal(3f, z, 1);
        Assert.InRange(Steps().Count, 2, 3);
        Assert.All(Steps(), c => Assert.StartsWith("walk", c.name));

        EngineHost.Hold(KeyCode.LeftShift);
        EngineHost.RunSeconds(1);
        Assert.Equal(7f, player.transform.position.z - z, 1);
        Assert.Contains(Steps(), c => c.name.StartsWith("run"));

        EngineHost.Release(KeyCode.W);
        EngineHost.Step();
        Assert.False(feet.audioSource.isPlaying);
    }

    /// <summary>
    /// After 1 s of running, each fill has moved 0.1 inward (left min 0.1, right max 0.9) and the
    /// bar is shown. Breathing starts only during the second second, at volume 0.7. It lasts more
    /// than 1 s but less than 3 s after the player stops. Within 4 s more, the bar is full again
    /// and hidden.
    /// </summary>
    [Fact]
    public void RunningFillsTheBarAndBreathingFadesInAndOut()
    {
        Scene();
        var breath = move.breathingAudioSource;
        EngineHost.Hold(KeyCode.W);
        EngineHost.Hold(KeyCode.LeftShift);
        EngineHost.RunSeconds(1);
        Assert.Equal(0.1f, stamina.fillLeft.anchorMin.x, 2);
        Assert.Equal(0.9f, stamina.fillRight.anchorMax.x, 2);
        Assert.True(stamina.barGroup.alpha > 0.9f);
        Assert.False(breath.isPlaying);

        EngineHost.RunSeconds(1);
        Assert.True(breath.isPlaying);
        Assert.Equal(0.7f, breath.volume, 2);

        EngineHost.Release(KeyCode.W);
        EngineHost.Release(KeyCode.LeftShift);
        EngineHost.RunSeconds(1);
        Assert.True(breath.isPlaying);
        EngineHost.RunSeconds(2);
        Assert.False(breath.isPlaying);

        EngineHost.RunSeconds(4);
        Assert.Equal(1f, stamina.fillRight.anchorMax.x, 3);
        Assert.True(stamina.barGroup.alpha < 0.01f);
    }

    /// <summary>
    /// Running for 5.1 s exhausts stamina, and the next second covers only 3 m, walking pace, even
    /// with shift held. One more second ends the cool-down, after which 0.5 s covers 3.5 m, the 7
    /// m/s run speed.
    /// </summary>
    [Fact]
    public void StaminaExhaustionBlocksRunningUntilTheCoolDownEnds()
    {
        Scene();
        EngineHost.Hold(KeyCode.W);
        EngineHost.Hold(KeyCode.LeftShift);
        EngineHost.RunSeconds(5.1f);
        Assert.False(stamina.CanRun);

        float z = player.transform.position.z;
        EngineHost.RunSeconds(1);
        Assert.Equal(3f, player.transform.position.z - z, 1);
        Assert.True(stamina.barGroup.alpha > 0.9f);

        EngineHost.RunSeconds(1);
        Assert.True(stamina.CanRun);
        z = player.transform.position.z;
        EngineHost.RunSeconds(0.5f);
        Assert.Equal(3.5f, player.transform.position.z - z, 1);
    }

    /// <summary>
    /// The surface list is replaced with wood only (3 walk clips, no run clips), and a legacy snow
    /// clip is set. Running on wood falls back to walk clips because the run pool is empty. Snow,
    /// which now has no entry, uses the legacy clip, and grass has neither and stays silent. Walk
    /// clips never repeat back to back.
    /// </summary>
    [Theory]
    [InlineData("wood", false, "walk")]
    [InlineData("wood", true, "walk")]
    [InlineData("snow", true, "legacy")]
    [InlineData("grass", false, null)]
    public void FootstepsUseTheSurfacePoolOrTheSnowFallback(string ground, bool run, string clip)
    {
        Scene(ground: ground);
        feet.surfaces = new[] { new FootstepSystem.SurfaceFootsteps { surfaceTag = "wood", walkClips = Clips("walk", 3), runClips = new AudioClip[0] } };
        feet.snow = Clip("legacy");
        EngineHost.Hold(KeyCode.W);
        if (run) EngineHost.Hold(KeyCode.LeftShift);
        EngineHost.RunSeconds(3);

        var steps = Steps();
        if (clip == null) { Assert.Empty(steps); return; }
        Assert.True(steps.Count >= 6);
        Assert.All(steps, c => Assert.StartsWith(clip, c.name));
        if (clip == "walk")
            for (int i = 1; i < steps.Count; i++) Assert.NotSame(steps[i - 1], steps[i]);
    }

    /// <summary>
    /// Neither canMove off nor a time scale of 0 lets the player move, turn or step, even with a
    /// mouse delta. Once resumed, 0.5 s at 3 m/s gives z 1.5.
    /// </summary>
    [Fact]
    public void MovementAndLookStopWhileCanMoveIsOffAndWhilePaused()
    {
        Scene();
        EngineHost.Step();
        EngineHost.Hold(KeyCode.W);
        move.canMove = false;
        EngineHost.RunSeconds(0.5f);
        move.canMove = true;
        Time.timeScale = 0f;
        EngineHost.SetMouseDelta(new Vector2(100, 0));
        EngineHost.RunSeconds(0.5f);
        Assert.Equal(new Vector3(0, 1, 0), player.transform.position);
        Assert.Equal(0f, player.transform.eulerAngles.y);
        Assert.Empty(Steps());

        Time.timeScale = 1f;
        EngineHost.SetMouseDelta(Vector2.zero);
        EngineHost.RunSeconds(0.5f);
        Assert.Equal(1.5f, player.transform.position.z, 1);
    }

    /// <summary>
    /// A delta of (100, 50) in one frame turns the body 10 degrees and pitches the camera up 5
    /// degrees, so forward y is sin 5 degrees. A huge downward delta stops at 90 degrees, where
    /// forward y is -1.
    /// </summary>
    [Fact]
    public void MouseTurnsTheBodyAndPitchesTheCameraWithinNinetyDegrees()
    {
        Scene();
        EngineHost.SetMouseDelta(new Vector2(100, 50));
        EngineHost.Step();
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        Assert.False(Cursor.visible);
        Assert.Equal(10f, player.transform.eulerAngles.y, 2);
        Assert.Equal(Mathf.Sin(5f * Mathf.Deg2Rad), cam.transform.forward.y, 3);

        EngineHost.SetMouseDelta(new Vector2(0, -5000));
        EngineHost.Step();
        Assert.Equal(-1f, cam.transform.forward.y, 3);
    }

    /// <summary>
    /// Speeds are damped: one frame after pressing, speedZ is only 0.1 to 0.2. After a second, W
    /// gives speedZ 1 and A gives speedX -1, with the running and grounded flags set. Turning
    /// canMove off brings speed back to 0 and clears isRunning.
    /// </summary>
    [Fact]
    public void AnimatorGetsDampedSpeedsRunningAndGrounded()
    {
        Scene();
        var anim = player.GetComponentInChildren<Animator>();
        EngineHost.Step();
        EngineHost.Hold(KeyCode.W);
        EngineHost.Hold(KeyCode.A);
        EngineHost.Hold(KeyCode.LeftShift);
        EngineHost.Step();
        Assert.InRange(anim.GetFloat("speedZ"), 0.1f, 0.2f);

        EngineHost.RunSeconds(1);
        Assert.Equal(1f, anim.GetFloat("speedZ"), 3);
        Assert.Equal(-1f, anim.GetFloat("speedX"), 3);
        Assert.True(anim.GetBool("isRunning"));
        Assert.True(anim.GetBool("isGrounded"));

        move.canMove = false;
        EngineHost.RunSeconds(1);
        Assert.Equal(0f, anim.GetFloat("speedZ"), 3);
        Assert.False(anim.GetBool("isRunning"));
    }

    /// <summary>
    /// Looking at the torch turns its outline on. E picks it up into the hand, records it in
    /// inventory and world state and raises the IK weight to 1, with the beam off until F. E on the
    /// log swaps the two items, and the torch drops at the log's spot with its beam off. With its
    /// 45 degree roll it rests at 1.45 + 0.15√2 ≈ 1.662, half the box's diagonal above the shelf. Q
    /// drops the log to y 0.15, and Mouse0 throws the torch backwards.
    /// </summary>
    [Fact]
    public void PickUpToggleSwapDropAndThrow()
    {
        ItemPickup torch = null, log = null;
        Scene(() => { Shelf(0, 2.25f); torch = Torch(new Vector3(0, 1.6f, 2)); log = Item("log", ItemType.Log, new Vector3(0, 1.6f, 2.6f)); });
        torch.holdRotation = new Vector3(0, 0, 45);
        var picked = Events("item_picked_up");
        var beam = torch.GetComponentInChildren<Light>();
        EngineHost.Step();
        Assert.True(torch.GetComponent<Outline>().enabled);

        Press(KeyCode.E);
        Assert.True(torch.IsHeld);
        Assert.Same(hand, torch.transform.parent);
        Assert.Equal(((ItemType?)ItemType.Flashlight, "torch"), (inv.heldItemType, inv.heldItemID));
        Assert.Contains("torch", World.pickedItems);
        Assert.Equal(1f, ik.weight);
        Assert.False(beam.enabled);
        Press(KeyCode.F);
        Assert.True(beam.enabled);

        Press(KeyCode.E);
        Assert.True(log.IsHeld);
        Assert.False(torch.IsHeld || beam.enabled);
        Assert.Equal(((ItemType?)ItemType.Log, "log"), (inv.heldItemType, inv.heldItemID));
        Assert.Equal(new object[] { "torch", "log" }, picked);
        Assert.Equal(new[] { "log" }, World.pickedItems);
        Assert.Equal((new Vector3(0, 1.6f, 2.6f), ItemType.Flashlight), (World.droppedItems["torch"].position, World.droppedItems["torch"].type));
        EngineHost.RunSeconds(1);
        var onBench = new Vector3(0, 1.45f + 0.15f * Mathf.Sqrt(2), 2.6f);
        Assert.True(Vector3.Distance(onBench, torch.transform.position) < 1e-3f, $"{torch.transform.position}");

        Press(KeyCode.Q);
        Assert.False(log.IsHeld);
        Assert.Null(inv.heldItemType);
        Assert.Equal(0f, ik.weight);
        EngineHost.RunSeconds(1.5f);
        var rest = World.droppedItems["log"];
        Assert.Equal(new Vector3(0, 0.15f, 1.2f), rest.position);
        Assert.Equal((SceneManager.GetActiveScene().name, ItemType.Log), (rest.sceneID, rest.type));
        Assert.Empty(World.pickedItems);

        Press(KeyCode.E);
        Assert.True(torch.IsHeld);
        Face(180);
        Press(KeyCode.Mouse0);
        Assert.False(torch.IsHeld);
        EngineHost.RunSeconds(2);
        Assert.True(torch.transform.position.z < -2f);
        Assert.Equal(torch.transform.position, World.droppedItems["torch"].position);
    }

    /// <summary>
    /// playOnAwake is off, so a fire sound in the started list can only come from the furnace
    /// lighting.
    /// </summary>
    static Furnace Stove(Vector3 pos)
    {
        var f = Box("Furnace", pos, Vector3.one).AddComponent<Furnace>();
        f.fireEffect = new GameObject("Fire");
        f.fireSound = f.gameObject.AddComponent<AudioSource>();
        f.fireSound.clip = Clip("fire");
        f.fireSound.playOnAwake = false;
        return f;
    }

    /// <summary>
    /// Facing 90 degrees aims at the furnace on the +x side, and facing 0 aims at the shelf. A lit
    /// lighter alone does nothing to an empty furnace. A log fed in is destroyed and counted,
    /// leaving the hand empty. Picking up the log swapped the zippo onto the shelf, so facing 0
    /// again takes it back. It returns unlit, and only after F does E light the furnace, its effect
    /// and its sound.
    /// </summary>
    [Fact]
    public void LogsGoIntoTheFurnaceAndALitLighterLightsIt()
    {
        Furnace stove = null;
        ItemPickup log = null;
        Scene(() => { Hold(Zippo(default), "zippo"); Shelf(0, 2.25f); log = Item("log", ItemType.Log, new Vector3(0, 1.6f, 2)); stove = Stove(new Vector3(2, 1.6f, 0)); });
        EngineHost.Step();
        Press(KeyCode.F);
        Face(90);
        Press(KeyCode.E);
        Assert.False(stove.IsBurning);

        Face(0);
        Press(KeyCode.E);
        Assert.True(log.IsHeld);
        Face(90);
        Press(KeyCode.E);
        Assert.True(log == null);
        Assert.Equal(1, stove.LogCount);
        Assert.Null(inv.heldItemType);
        Assert.Equal(0f, ik.weight);

        Face(0);
        Press(KeyCode.E);
        Face(90);
        Press(KeyCode.E);
        Assert.False(stove.IsBurning);
        Press(KeyCode.F);
        Press(KeyCode.E);
        Assert.True(stove.IsBurning);
        Assert.True(stove.fireEffect.activeSelf);
        Assert.Contains(EngineHost.SoundsStarted, s => s.clip.name == "fire");
    }

    /// <summary>
    /// E feeds the held log1 into the furnace 1.5 m ahead, so the following Q has nothing to drop
    /// and no record or error appears. After loading Next, whose Level builds a new player, that
    /// player's hand is empty with IK weight 0.
    /// </summary>
    [Fact]
    public void AfterALogGoesIntoTheFurnaceNothingIsDroppedOrCarriedOn()
    {
        EngineHost.RegisterScene("Next", () => Level());
        Scene(() => { Hold(Item("log", ItemType.Log, default), "log1"); Stove(new Vector3(0, 1.6f, 1.5f)); });
        EngineHost.Step();
        Assert.Equal("log1", hand.GetComponentInChildren<ItemPickup>().itemID);
        Press(KeyCode.E);
        Press(KeyCode.Q);
        EngineHost.RunSeconds(1);
        Assert.Empty(World.droppedItems);
        Assert.Empty(EngineHost.Errors);

        SceneManager.LoadScene("Next");
        EngineHost.Run(3);
        Assert.Null(hand.GetComponentInChildren<ItemPickup>());
        Assert.Equal(0f, ik.weight);
    }

    /// <summary>
    /// log1 is picked up in House and appears in Yard already held by the new player, with IK
    /// weight 1. Dropped there, its record names Yard. House then spawns no items, since log1 was
    /// taken from it, while Yard respawns exactly one loose log1 where it came to rest.
    /// </summary>
    [Fact]
    public void HeldAndDroppedItemsFollowTheirScenes()
    {
        EngineHost.RegisterScene("House", () => { Level(); Shelf(0, 2.25f); Item("log1", ItemType.Log, new Vector3(0, 1.6f, 2)); new GameObject("Spawner").AddComponent<SceneItemSpawner>(); });
        EngineHost.RegisterScene("Yard", () => { Level(); new GameObject("Spawner").AddComponent<SceneItemSpawner>(); });
        EngineHost.Build(() => { Managers(); Prefab(Item("log", ItemType.Log, default)); });
        EngineHost.LoadScene("House");
        EngineHost.Step();
        Press(KeyCode.E);

        SceneManager.LoadScene("Yard");
        EngineHost.Run(2);
        var held = hand.GetComponentInChildren<ItemPickup>();
        Assert.Equal("log1", held.itemID);
        Assert.True(held.IsHeld);
        Assert.Equal(1f, ik.weight);
        Press(KeyCode.Q);
        EngineHost.RunSeconds(1.5f);
        Assert.Equal("Yard", World.droppedItems["log1"].sceneID);

        SceneManager.LoadScene("House");
        EngineHost.Run(3);
        Assert.Empty(Items);

        SceneManager.LoadScene("Yard");
        EngineHost.Run(3);
        var back = Assert.Single(Items);
        Assert.Equal("log1", back.itemID);
        Assert.False(back.IsHeld);
        Assert.Equal(new Vector3(0, 0.15f, 1.2f), back.transform.position);
    }

    /// <summary>
    /// For a loaded object, Deactivate and Activate act at once and FindTransformByID returns it.
    /// For ids that are not loaded, Activate queues the id in pendingActivations and Deactivate is
    /// still reported. When Cellar loads, the door comes up active, the queue empties, and the
    /// ghost starts inactive but can still be found.
    /// </summary>
    [Fact]
    public void PersistentObjectsHideShowAndStateRecordedWhileNotLoadedAppliesAtStart()
    {
        GameObject lamp = null;
        EngineHost.RegisterScene("Cellar", () =>
        {
            new GameObject("Door").AddComponent<PersistentObject>().persistentID = "cellarDoor";
            new GameObject("Ghost").AddComponent<PersistentObject>().persistentID = "ghost";
        });
        EngineHost.Build(() => { Managers(); lamp = new GameObject("Lamp"); lamp.AddComponent<PersistentObject>().persistentID = "lamp"; });
        EngineHost.Step();

        PersistentObject.Deactivate("lamp");
        Assert.False(lamp.activeSelf);
        Assert.True(PersistentObject.IsDeactivated("lamp"));
        Assert.Same(lamp.transform, PersistentObject.FindTransformByID("lamp"));
        PersistentObject.Activate("lamp");
        Assert.True(lamp.activeSelf);
        Assert.False(PersistentObject.IsDeactivated("lamp"));

        PersistentObject.Activate("cellarDoor");
        PersistentObject.Deactivate("ghost");
        Assert.Contains("cellarDoor", World.pendingActivations);
        Assert.True(PersistentObject.IsDeactivated("ghost"));
        SceneManager.LoadScene("Cellar");
        EngineHost.Run(2);
        Assert.True(GameObject.Find("Door").activeSelf);
        Assert.Empty(World.pendingActivations);
        Assert.False(PersistentObject.FindTransformByID("ghost").gameObject.activeSelf);
    }

    static void Set(object o, string field, object value) => o.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(o, value);

    /// <summary>
    /// Builds a 3 m zone box that watches the type named by the string and can destroy what it
    /// accepts.
    /// </summary>
    static void Zone(Vector3 pos, string type, bool destroy = false)
    {
        var z = Box("Zone", pos, new Vector3(3, 3, 3)).AddComponent<DeliveryZone>();
        Set(z, "watchItemType", type);
        Set(z, "destroyOnDelivery", destroy);
    }

    /// <summary>
    /// Both logs rest inside the zone at the origin, which spans x -1.5 to 1.5, and each is
    /// delivered once with the type name as payload. Moving logA to x 4 takes it out of the zone,
    /// raising item_removed and dropping it from the list. Moving it to x 8 puts it in the
    /// destroying zone, a third delivery that destroys the object and records logA again.
    /// </summary>
    [Fact]
    public void ZoneAcceptsEachLooseItemOnceAndDestroysIfSet()
    {
        ItemPickup a = null;
        EngineHost.Build(() =>
        {
            Managers();
            Box("Ground", new Vector3(0, -0.5f, 0), new Vector3(60, 1, 60));
            Zone(new Vector3(0, 1.5f, 0), "Log");
            Zone(new Vector3(8, 1.5f, 0), "Log", true);
            a = Item("logA", ItemType.Log, new Vector3(0, 0.15f, 0));
            Item("logB", ItemType.Log, new Vector3(0.5f, 0.15f, 0.5f));
        });
        var delivered = Events("item_delivered");
        var removed = Events("item_removed");
        EngineHost.Run(10);
        Assert.Equal(new object[] { "Log", "Log" }, delivered);
        Assert.Equal(new[] { "logA", "logB" }, World.deliveredItems.OrderBy(s => s));

        a.transform.position = new Vector3(4, 0.15f, 0);
        EngineHost.Step();
        Assert.Equal(new object[] { "Log" }, removed);
        Assert.Equal(new[] { "logB" }, World.deliveredItems);

        a.transform.position = new Vector3(8, 0.15f, 0);
        EngineHost.Step();
        Assert.Equal(3, delivered.Count);
        Assert.True(a == null);
        Assert.Contains("logA", World.deliveredItems);
    }

    /// <summary>
    /// Walking for 1 s carries the player to z 3, inside the zone (z 2 to 5), while holding the
    /// log, and the torch lies there too. Nothing is delivered, because held items and the wrong
    /// type are ignored. Dropping the log delivers it once. Looking down 50 degrees lets E pick it
    /// back up, and right afterwards the delivered list still holds log1.
    /// </summary>
    [Fact]
    public void WrongTypeAndHeldItemsAreNotDelivered()
    {
        Scene(() => { Hold(Item("log", ItemType.Log, default), "log1"); Zone(new Vector3(0, 1.5f, 3.5f), "Log"); Torch(new Vector3(0.5f, 0.5f, 3.5f)); });
        var delivered = Events("item_delivered");
        EngineHost.Hold(KeyCode.W);
        EngineHost.RunSeconds(1);
        EngineHost.Release(KeyCode.W);
        EngineHost.Step();
        Assert.True(hand.GetComponentInChildren<ItemPickup>().IsHeld);
        Assert.Empty(delivered);

        Press(KeyCode.Q);
        EngineHost.RunSeconds(1);
        Assert.Equal(new object[] { "Log" }, delivered);

        EngineHost.SetMouseDelta(new Vector2(0, -500));
        Press(KeyCode.E);
        Assert.True(hand.GetComponentInChildren<ItemPickup>().IsHeld);
        Assert.Equal(new[] { "log1" }, World.deliveredItems);
    }
}
