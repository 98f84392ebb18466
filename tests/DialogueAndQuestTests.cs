/*
 * Builds small dialogue and quest scenes in code and checks them through the engine host with
 * simulated clicks and key taps, trigger firing and bus events. Scene creates the managers, a
 * player with a camera and MouseLook, and a DialogueUI whose private fields are wired by
 * reflection, then returns the DialogueSystem. Events of interest are recorded as "name:data"
 * strings, so tests can assert exactly which were raised and in what order.
 */
using System.Collections.Generic;
using System.Reflection;
using PSXGame.Dialogue;
using PSXGame.Quests;
using PSXGame.Triggers;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using QType = PSXGame.Triggers.QuestAction.QuestActionType;
using OT = PSXGame.Quests.ObjectiveType;

public class DialogueAndQuestTests : EngineTest
{
    readonly List<string> _events = new();
    GameObject _talkPanel, _choices, _hintPanel;
    Text _speaker, _body, _hint;
    PlayerMovement _move;
    MouseLook _look;

    /// <summary>
    /// xUnit builds a new instance for every test, so flags and saved prefs are cleared before each
    /// one and no state leaks between tests.
    /// </summary>
    public DialogueAndQuestTests() { GameFlags.ResetAll(); PlayerPrefs.DeleteAll(); }

    /// <summary>
    /// Writes a private instance field by name and returns the object so calls can be nested; a
    /// public or misspelt field name makes GetField return null and the call throw.
    /// </summary>
    static T Set<T>(T o, string field, object v)
    {
        o.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(o, v);
        return o;
    }

    /// <summary>
    /// Subscribes once per name; an event raised as ("quest_started", "wood") is stored as
    /// "quest_started:wood".
    /// </summary>
    void Record(params string[] names) { foreach (var n in names) GameEventBus.Subscribe(n, d => _events.Add($"{n}:{d}")); }

    static DialogueLine Line(string text, string flag = null) => new() { speaker = "Elder", text = text, setFlagKey = flag };

    static T SO<T>() where T : ScriptableObject => ScriptableObject.CreateInstance<T>();

    static DialogueNodeSO Node(params DialogueLine[] lines)
    {
        var n = SO<DialogueNodeSO>();
        n.lines.AddRange(lines);
        return n;
    }

    static DialogueSO Dialogue(string id, DialogueNodeSO start)
    {
        var d = SO<DialogueSO>();
        (d.dialogueID, d.startNode) = (id, start);
        return d;
    }

    /// <summary>
    /// Each objective uses its target as both objectiveID and targetID, which is why the
    /// UpdateObjective action can name the Counter objective "Log".
    /// </summary>
    static QuestSO Quest(string id, params (OT type, string target, int count)[] objs)
    {
        var q = SO<QuestSO>();
        q.questID = id;
        foreach (var (type, target, count) in objs)
            q.objectives.Add(new QuestObjective { objectiveID = target, type = type, targetID = target, requiredCount = count });
        return q;
    }

    /// <summary>
    /// The GameObject takes the trigger ID as its name, and passing enabled false makes a trigger
    /// that starts disabled.
    /// </summary>
    static InteractTrigger Trigger(string id, bool enabled = true)
    {
        var t = new GameObject(id).AddComponent<InteractTrigger>();
        t.Data = SO<TriggerData>();
        (t.Data.triggerID, t.Data.startEnabled) = (id, enabled);
        return t;
    }

    /// <summary>
    /// Adds a QuestAction to a new trigger and sets its questID, actionType and objectiveID in
    /// turn.
    /// </summary>
    static void QuestTrigger(string id, string quest, QType type, string objective = null) =>
        Set(Set(Set(Trigger(id).gameObject.AddComponent<QuestAction>(), "questID", quest), "actionType", type), "objectiveID", objective);

    static Text Text() => new GameObject().AddComponent<Text>();

    DialogueSystem Scene(params QuestSO[] quests)
    {
        new GameObject().AddComponent<TriggerManager>();
        new GameObject().AddComponent<QuestManager>().quests.AddRange(quests);
        new GameObject().AddComponent<WorldState>();
        new GameObject().AddComponent<SettingsManager>();
        var floor = new GameObject().AddComponent<BoxCollider>();
        // A 100 by 1 by 100 box centred at y = -0.5 spans y from -1 to 0, so its top is the ground
        // at y = 0.
        floor.size = new(100, 1, 100); floor.center = new(0, -0.5f, 0);
        var player = new GameObject("Player") { tag = "Player" };
        _move = player.AddComponent<PlayerMovement>();
        var cam = new GameObject { tag = "MainCamera" };
        cam.transform.SetParent(player.transform);
        // The camera is tagged MainCamera and sits 1.6 units above the player, which tests reach
        // through Camera.main.
        cam.transform.localPosition = new(0, 1.6f, 0);
        cam.AddComponent<Camera>();
        _look = cam.AddComponent<MouseLook>();
        _look.playerBody = player.transform;

        var ui = new GameObject().AddComponent<DialogueUI>();
        _talkPanel = new("Talk"); _choices = new("Choices"); _hintPanel = new("Hint");
        (_speaker, _body, _hint) = (Text(), Text(), Text());
        // The choice button prefab carries a Text child, from which choice labels are read back.
        var button = new GameObject().AddComponent<Button>();
        Text().transform.SetParent(button.transform);
        EngineHost.MakePrefab(button.gameObject);
        foreach (var (f, v) in new (string, object)[] { ("talkPanel", _talkPanel), ("choiceContainer", _choices),
            ("interactionPanel", _hintPanel), ("speakerText", _speaker), ("bodyText", _body),
            ("interactionHintText", _hint), ("choiceButtonPrefab", button) })
            Set(ui, f, v);
        // Returned so callers can set its private talkCam field.
        return new GameObject().AddComponent<DialogueSystem>();
    }

    /// <summary>
    /// Taps the mouse and lets a full second run, enough in these tests for the next line to show
    /// completely.
    /// </summary>
    static void Click() { EngineHost.Tap(KeyCode.Mouse0); EngineHost.RunSeconds(1f); }

    [Fact]
    public void DialogueTypesLinesOffersChoicesAppliesEndEffectsAndLocksThePlayer()
    {
        var ask = Node(Line("Hello"), Line("Will you help?"));
        ask.choices.Add(new DialogueChoice { label = "Yes", nextNode = Node(Line("Thank you")) });
        ask.choices.Add(new DialogueChoice { label = "No" });
        var talk = Dialogue("elder", ask);
        talk.setFlagOnEnd = "talked";
        talk.deactivateObjectNamesOnEnd.Add("gate");
        Transform head = null; CinemachineCamera talkCam = null;
        EngineHost.Build(() =>
        {
            talkCam = new GameObject().AddComponent<CinemachineCamera>();
            Set(Scene(), "talkCam", talkCam);
            // The gate is matched by its persistent ID "gate", not by its name, when the dialogue
            // ends.
            new GameObject("Gate").AddComponent<PersistentObject>().persistentID = "gate";
            head = new GameObject().transform;
            Set(Set(Trigger("npc").gameObject.AddComponent<StartDialogueAction>(), "dialogue", talk), "talkTarget", head);
        });
        EngineHost.Step();
        // With the camera at (0, 1.6, 0), the head lands at (0, 1.6, 3), straight ahead along +z,
        // so the talk camera raised to priority 20 should face Vector3.forward.
        head.position = Camera.main.transform.position + new Vector3(0, 0, 3);

        TriggerManager.Instance.TryFire("npc");
        EngineHost.Step();
        Assert.True(_talkPanel.activeSelf && Cursor.visible);
        Assert.Equal("Elder:", _speaker.text);
        // One step shows only the first character, so the line is typed out over time.
        Assert.Equal("H", _body.text);
        Assert.False(_move.canMove || _look.canLook);
        Assert.Equal(20, talkCam.Priority);
        Assert.True(Vector3.Distance(Vector3.forward, talkCam.transform.forward) < 1e-4f);

        // A tap plus 0.1 seconds must already show the whole first line.
        EngineHost.Tap(KeyCode.Mouse0);
        EngineHost.RunSeconds(0.1f);
        Assert.Equal("Hello", _body.text);
        Click();
        Assert.Equal("Will you help?", _body.text);

        Click();
        var buttons = _choices.GetComponentsInChildren<Button>();
        // Buttons appear in the order the choices were added.
        Assert.Equal(new[] { "Yes", "No" }, System.Array.ConvertAll(buttons, b => b.GetComponentInChildren<Text>().text));
        EngineHost.Click(buttons[0].gameObject);
        EngineHost.RunSeconds(1f);
        Assert.Equal("Thank you", _body.text);
        Assert.False(_choices.activeSelf);

        Click();
        Assert.False(_talkPanel.activeSelf || Cursor.visible);
        Assert.True(_move.canMove && _look.canLook && talkCam.Priority == 0);
        Assert.True(GameFlags.Get("talked"));
        // GameObject.Find skips inactive objects, so null here means the gate was deactivated at
        // the end.
        Assert.Null(GameObject.Find("Gate"));
    }

    [Fact]
    public void PromptShowsInRangeAndEStartsTheTalk()
    {
        EngineHost.Build(() =>
        {
            Scene();
            Set(_look.gameObject.AddComponent<CameraInteraction>(), "dialogueUI", Object.FindFirstObjectByType<DialogueUI>());
            var npc = Set(Trigger("npc"), "promptText", "Talk");
            // The 1 by 4 by 1 collider at z = 4 spans z 3.5 to 4.5 and y -2 to 2, covering eye
            // height 1.6.
            npc.gameObject.AddComponent<BoxCollider>().size = new(1, 4, 1);
            npc.transform.position = new(0, 0, 4);
            Set(npc.gameObject.AddComponent<StartDialogueAction>(), "dialogue", Dialogue("elder", Node(Line("Hi"))));
        });
        EngineHost.Step();
        Assert.False(_hintPanel.activeSelf);

        // At the start the front face is 3.5 units from the camera and no prompt shows; at z = 2.5
        // it is 1 unit away and the prompt text appears.
        _move.transform.position = new(0, 0, 2.5f);
        EngineHost.Step();
        Assert.True(_hintPanel.activeSelf);
        Assert.Equal("Talk", _hint.text);

        EngineHost.Tap(KeyCode.E);
        // Two frames let the E tap start the talk; once it plays, the prompt is hidden.
        EngineHost.Run(2);
        Assert.True(DialogueSystem.Instance.IsPlaying && _talkPanel.activeSelf && !_hintPanel.activeSelf);
    }

    void MonologueScene()
    {
        var mono = Dialogue("thoughts", Node(Line("So cold...")));
        mono.isMonologue = true; mono.autoAdvanceDelay = 0.5f;
        EngineHost.Build(() =>
        {
            Scene();
            var trigger = new GameObject("MonologueZone").AddComponent<MonologueTrigger>();
            trigger.gameObject.AddComponent<BoxCollider>().isTrigger = true;
            trigger.transform.position = new(0, 0, 5);
            trigger.monologueID = "cold";
            trigger.monologueSystem = new GameObject().AddComponent<MonologueSystem>();
            trigger.monologueSystem.monologue = mono;
        });
        EngineHost.Step();
    }

    [Fact]
    public void MonologuePlaysOnceAndLeavesThePlayerFree()
    {
        Record("dialogue_started", "dialogue_ended");
        MonologueScene();
        _move.transform.position = new(0, 0, 5);
        EngineHost.Step();

        // Entering the zone saves 1 under "Monologue" plus the monologue ID; the monologue plays
        // while movement, looking and the hidden cursor stay as they were.
        Assert.Equal(1, PlayerPrefs.GetInt("Monologuecold"));
        Assert.True(DialogueSystem.Instance.IsPlaying && _move.canMove && _look.canLook && !Cursor.visible);
        EngineHost.RunSeconds(2f);
        Assert.False(_talkPanel.activeSelf);

        // Leaving and re-entering the zone must not play it again, so only one start and one end
        // event are recorded.
        _move.transform.position = Vector3.zero;
        EngineHost.Step();
        _move.transform.position = new(0, 0, 5);
        EngineHost.Step();
        Assert.Equal(new[] { "dialogue_started:thoughts", "dialogue_ended:thoughts" }, _events);
    }

    [Fact]
    public void Monologue_AlreadyPlayedRemovesItsTrigger()
    {
        // With the key already saved, the zone object is gone once the scene is built and stepped.
        PlayerPrefs.SetInt("Monologuecold", 1);
        MonologueScene();
        Assert.Null(GameObject.Find("MonologueZone"));
        _move.transform.position = new(0, 0, 5);
        EngineHost.Step();
        Assert.False(DialogueSystem.Instance.IsPlaying);
    }

    [Fact]
    public void Dialogue_LineSetsItsFlagOnceItIsOver()
    {
        EngineHost.Build(() => Scene());
        DialogueSystem.Instance.Play(Dialogue("d", Node(Line("Remember this", "told"), Line("Bye"))));
        // The line's flag does not even exist while the line shows; advancing past the line sets
        // it.
        Assert.False(GameFlags.Has("told"));
        DialogueSystem.Instance.Advance();
        Assert.True(GameFlags.Get("told"));
    }

    [Fact]
    public void Dialogue_ChoiceWithoutNextNodeEndsTheDialogue()
    {
        Record("dialogue_ended");
        EngineHost.Build(() => Scene());
        var ask = Node(Line("Well?"));
        ask.choices.Add(new DialogueChoice { label = "Leave" });
        DialogueSystem.Instance.Play(Dialogue("d", ask));
        // Advancing past the only line leaves the dialogue playing while its choice is pending.
        DialogueSystem.Instance.Advance();
        DialogueSystem.Instance.Advance();
        Assert.True(DialogueSystem.Instance.IsPlaying);

        // A choice with no next node ends the talk and frees the player.
        DialogueSystem.Instance.SelectChoice(0);
        Assert.True(!DialogueSystem.Instance.IsPlaying && _move.canMove);
        Assert.Equal(new[] { "dialogue_ended:d" }, _events);
    }

    [Fact]
    public void Dialogue_NodeEndEffectsApplyWhenTheNodeEnds()
    {
        // The GameFlag objective on "never" is not met, so the quest started by the node stays
        // active for the check below.
        var quest = Quest("q", (OT.GameFlag, "never", 1));
        var first = Node(Line("Look there"));
        first.nextNode = Node(Line("See?"));
        first.nextNode.cameraTargetID = "tower";
        first.enableTriggersOnEnd.Add("on"); first.disableTriggersOnEnd.Add("off");
        first.activateObjectNamesOnEnd.Add("tower"); first.deactivateObjectNamesOnEnd.Add("fence");
        first.startQuestOnEnd = quest; first.setFlagOnEnd = "looked";
        first.changeTime = true; first.targetTime = 22f;
        first.changeWeather = true; first.targetWeather = EnvironmentController.WeatherType.Rain;
        BaseTrigger on = null, off = null; CinemachineCamera cam = null; GameObject tower = null;
        EngineHost.Build(() =>
        {
            cam = new GameObject().AddComponent<CinemachineCamera>();
            Set(Scene(quest), "talkCam", cam);
            new GameObject().AddComponent<EnvironmentController>();
            on = Trigger("on", enabled: false);
            off = Trigger("off");
            tower = new GameObject("Tower");
            tower.AddComponent<PersistentObject>().persistentID = "tower";
            tower.SetActive(false);
            new GameObject("Fence").AddComponent<PersistentObject>().persistentID = "fence";
        });
        EngineHost.Step();
        // The tower sits 10 units along +x from the camera, so aiming at cameraTargetID "tower"
        // should turn the talk camera to Vector3.right.
        tower.transform.position = Camera.main.transform.position + new Vector3(10, 0, 0);
        DialogueSystem.Instance.Play(Dialogue("d", first));
        Assert.False(GameFlags.Has("looked"));

        // Ending the first node applies all its end effects at once, while the dialogue goes on
        // with the next node.
        DialogueSystem.Instance.Advance();
        EngineHost.Step();
        Assert.True(DialogueSystem.Instance.IsPlaying && on.IsEnabled && !off.IsEnabled);
        Assert.True(tower.activeSelf && GameObject.Find("Fence") == null);
        Assert.Equal("q", QuestManager.Instance.ActiveQuest.questID);
        Assert.True(GameFlags.Get("looked"));
        Assert.Equal(22f, EnvironmentController.Instance.currentTime);
        Assert.Equal(EnvironmentController.WeatherType.Rain, EnvironmentController.Instance.currentWeather);
        Assert.Equal(20, cam.Priority);
        Assert.True(Vector3.Distance(Vector3.right, cam.transform.forward) < 1e-4f);
    }

    [Theory]
    [InlineData(QType.Complete, "quest_completed:wood")]
    [InlineData(QType.Fail, "quest_failed:wood")]
    public void QuestActionStartsUpdatesAndEndsTheQuest(QType end, string ended)
    {
        Record("quest_started", "quest_completed", "quest_failed");
        EngineHost.Build(() =>
        {
            Scene(Quest("wood", (OT.Counter, "Log", 3)));
            QuestTrigger("start", "wood", QType.Start);
            QuestTrigger("update", "wood", QType.UpdateObjective, "Log");
            QuestTrigger("end", "wood", end);
        });
        var tm = TriggerManager.Instance;
        tm.TryFire("start");
        tm.TryFire("update");
        // One update raises the Log counter to 1 of the 3 required.
        Assert.Equal(1, QuestManager.Instance.ActiveQuest.objectives[0].currentCount);
        tm.TryFire("end");
        // After the quest ends, a further delivery neither revives it nor raises another event.
        GameEventBus.Raise("item_delivered", "Log");
        Assert.Null(QuestManager.Instance.ActiveQuest);
        Assert.Equal(new[] { "quest_started:wood", ended }, _events);
    }

    [Fact]
    public void Quest_EachObjectiveTypeAdvancesItsObjective()
    {
        Record("quest_completed");
        var quest = Quest("all", (OT.TriggerFired, "bell", 1), (OT.EnterTrigger, "cellar", 1), (OT.GameFlag, "lit", 1),
            (OT.PickupItem, "axe", 1), (OT.TalkTo, "elder", 1), (OT.Counter, "Log", 2));
        EngineHost.Build(() => { Scene(quest); Trigger("bell"); Trigger("cellar"); });
        QuestManager.Instance.StartQuest(quest);
        var q = QuestManager.Instance.ActiveQuest.objectives;

        TriggerManager.Instance.TryFire("bell");
        TriggerManager.Instance.TryFire("cellar");
        // Setting the flag to false leaves the GameFlag objective open; only true completes it.
        GameFlags.Set("lit", false);
        Assert.False(q[2].isComplete);
        GameFlags.Set("lit", true);
        GameEventBus.Raise("item_picked_up", "axe");
        // Playing a dialogue whose ID is "elder" completes the TalkTo objective even with no start
        // node.
        DialogueSystem.Instance.Play(Dialogue("elder", null));
        Assert.True(q.GetRange(0, 5).TrueForAll(o => o.isComplete));

        // Delivered, removed, delivered gives +1, -1, +1 and leaves the Counter at 1 of 2; the
        // next delivery reaches 2 and completes the last objective and the quest.
        foreach (var e in new[] { "item_delivered", "item_removed", "item_delivered" }) GameEventBus.Raise(e, "Log");
        Assert.Equal(1, q[5].currentCount);
        GameEventBus.Raise("item_delivered", "Log");
        Assert.True(q[5].isComplete);
        Assert.Null(QuestManager.Instance.ActiveQuest);
        Assert.Equal(new[] { "quest_completed:all" }, _events);
    }

    [Fact]
    public void QuestIsRestoredFromPlayerPrefsAfterASceneChangeAndCompletes()
    {
        var quest = Quest("road", (OT.TriggerFired, "bridge", 1), (OT.PickupItem, "key", 1));
        // Registers a builder for "Village" that recreates the same managers with the same quest.
        EngineHost.RegisterScene("Village", () => Scene(quest));
        EngineHost.Build(() =>
        {
            Scene(quest);
            Trigger("bridge");
            Set(Trigger("exit").gameObject.AddComponent<SceneTransitionAction>(), "sceneName", "Village");
        });
        EngineHost.Step();
        QuestManager.Instance.StartQuest(quest);
        TriggerManager.Instance.TryFire("bridge");
        TriggerManager.Instance.TryFire("exit");
        EngineHost.RunSeconds(1f);

        // One second after the exit trigger fires, the Village scene is active.
        Assert.Equal("Village", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        var q = QuestManager.Instance.ActiveQuest;
        Assert.Equal("road", q.questID);
        Assert.True(q.objectives[0].isComplete && q.objectives[0].currentCount == 1 && !q.objectives[1].isComplete);
        // Progress is kept apart from the QuestSO asset, whose own objective stays incomplete.
        Assert.False(quest.objectives[0].isComplete);

        GameEventBus.Raise("item_picked_up", "key");
        Assert.Null(QuestManager.Instance.ActiveQuest);
    }
}
