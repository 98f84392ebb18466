/*
 * Holds one active quest copy and moves its objectives forward from GameEventBus events. Each
 * handler maps its payload to an objective type and target ID and calls Advance, which passes
 * matching objectives to Progress, and Progress completes the quest once every objective is done.
 * quest_action commands can start, complete or fail a quest or add one to an objective. Start
 * restores a quest and its per-objective progress from PlayerPrefs unless a quest is already
 * active.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using PSXGame.Triggers;

namespace PSXGame.Quests
{
    /// <summary>
    /// Активный квест и прогресс его целей. One per scene. Цели двигаются событиями GameEventBus,
    /// команды приходят от QuestAction ("quest_action"). Сохранённый переходом квест
    /// (active_quest_id) читается в Start.
    /// </summary>
    public class QuestManager : MonoBehaviour
    {
        public static QuestManager Instance { get; private set; }

        [Tooltip("Все квесты, которые можно найти по ID")]
        public List<QuestSO> quests = new();

        /// <summary>
        /// A runtime copy of the quest asset, so progress never writes into the asset.
        /// </summary>
        public QuestSO ActiveQuest { get; private set; }

        private void Awake() => Instance = this;
        private void OnDestroy() { if (Instance == this) Instance = null; }

        private void OnEnable()
        {
            // Subscriptions follow the enabled state, so a disabled manager ignores all quest
            // events.
            GameEventBus.Subscribe("quest_action", OnQuestAction);
            GameEventBus.Subscribe("trigger_fired", OnTriggerFired);
            GameEventBus.Subscribe("flag_changed", OnFlagChanged);
            GameEventBus.Subscribe("item_picked_up", OnItemPickedUp);
            GameEventBus.Subscribe("dialogue_ended", OnDialogueEnded);
            GameEventBus.Subscribe("item_delivered", OnItemDelivered);
            GameEventBus.Subscribe("item_removed", OnItemRemoved);
        }

        private void OnDisable()
        {
            GameEventBus.Unsubscribe("quest_action", OnQuestAction);
            GameEventBus.Unsubscribe("trigger_fired", OnTriggerFired);
            GameEventBus.Unsubscribe("flag_changed", OnFlagChanged);
            GameEventBus.Unsubscribe("item_picked_up", OnItemPickedUp);
            GameEventBus.Unsubscribe("dialogue_ended", OnDialogueEnded);
            GameEventBus.Unsubscribe("item_delivered", OnItemDelivered);
            GameEventBus.Unsubscribe("item_removed", OnItemRemoved);
        }

        private void Start()
        {
            // Квест, сохранённый SceneTransitionTrigger/SceneTransitionAction
            string id = PlayerPrefs.GetString("active_quest_id", "");
            // A quest started before Start runs is kept over the saved one.
            if (string.IsNullOrEmpty(id) || ActiveQuest != null) return;
            var quest = Find(id);
            if (quest == null) return;

            ActiveQuest = Instantiate(quest);
            for (int i = 0; i < ActiveQuest.objectives.Count; i++)
            {
                var o = ActiveQuest.objectives[i];
                // Progress is read by objective index, e.g. quest_q1_obj_0_count for the first
                // objective of quest q1; missing keys give 0 and not complete.
                o.currentCount = PlayerPrefs.GetInt($"quest_{id}_obj_{i}_count", 0);
                o.isComplete = PlayerPrefs.GetInt($"quest_{id}_obj_{i}_complete", 0) == 1;
            }
            // No quest_started event is raised for a restored quest.
            Debug.Log($"[QuestManager] Restored quest '{id}'");
        }

        public void StartQuest(QuestSO quest)
        {
            // Уже идущий квест не перезапускается
            if (quest == null || (ActiveQuest != null && ActiveQuest.questID == quest.questID)) return;
            // A different quest simply replaces the active one, raising neither quest_completed
            // nor quest_failed for it.
            ActiveQuest = Instantiate(quest);
            // Progress is reset on the copy, whatever values the asset holds.
            foreach (var o in ActiveQuest.objectives) { o.currentCount = 0; o.isComplete = false; }
            Debug.Log($"[QuestManager] Started quest '{quest.questID}'");
            GameEventBus.Raise("quest_started", quest.questID);
        }

        private void CompleteQuest()
        {
            string id = ActiveQuest.questID;
            // Cleared before the event, so a quest_completed listener can start the next quest;
            // FailQuest follows the same order.
            ActiveQuest = null;
            Debug.Log($"[QuestManager] Completed quest '{id}'");
            GameEventBus.Raise("quest_completed", id);
        }

        private void FailQuest()
        {
            string id = ActiveQuest.questID;
            ActiveQuest = null;
            Debug.Log($"[QuestManager] Failed quest '{id}'");
            GameEventBus.Raise("quest_failed", id);
        }

        private QuestSO Find(string questID)
        {
            // The first non-null asset with the ID wins.
            var quest = quests.Find(q => q != null && q.questID == questID);
            if (quest == null) Debug.LogWarning($"[QuestManager] Unknown quest '{questID}'");
            return quest;
        }

        private void OnQuestAction(object data)
        {
            // Only a (questID, action, objectiveID) tuple is accepted; any other payload is
            // ignored.
            if (!(data is ValueTuple<string, QuestAction.QuestActionType, string> cmd)) return;
            var (questID, action, objectiveID) = cmd;

            // Start works whatever quest is active; an unknown ID does nothing.
            if (action == QuestAction.QuestActionType.Start) { StartQuest(Find(questID)); return; }
            // Остальные команды — только для активного квеста
            if (ActiveQuest == null || ActiveQuest.questID != questID) return;
            switch (action)
            {
                case QuestAction.QuestActionType.Complete: CompleteQuest(); break;
                case QuestAction.QuestActionType.Fail: FailQuest(); break;
                case QuestAction.QuestActionType.UpdateObjective:
                    var o = ActiveQuest.objectives.Find(x => x.objectiveID == objectiveID);
                    // Adds 1 whatever the objective's type; an unknown objectiveID is ignored.
                    if (o != null) Progress(o, 1);
                    break;
            }
        }

        private void OnTriggerFired(object data)
        {
            // The same trigger ID feeds both TriggerFired and EnterTrigger objectives.
            Advance(ObjectiveType.TriggerFired, data as string, 1);
            Advance(ObjectiveType.EnterTrigger, data as string, 1);
        }

        private void OnFlagChanged(object data)
        {
            // Only a flag becoming true counts; setting it false never takes progress back.
            if (data is GameFlags.FlagChangedData f && f.Value) Advance(ObjectiveType.GameFlag, f.Key, 1);
        }

        private void OnItemPickedUp(object data) => Advance(ObjectiveType.PickupItem, data as string, 1);
        private void OnDialogueEnded(object data) => Advance(ObjectiveType.TalkTo, data as string, 1);
        // DeliveryZone: тип предмета, принесённого в зону / вынесенного из неё
        private void OnItemDelivered(object data) => Advance(ObjectiveType.Counter, data as string, 1);
        private void OnItemRemoved(object data) => Advance(ObjectiveType.Counter, data as string, -1);

        private void Advance(ObjectiveType type, string targetID, int delta)
        {
            if (ActiveQuest == null || string.IsNullOrEmpty(targetID)) return;
            // Walks a snapshot of the list, and the ActiveQuest check stops further progress once
            // one objective's Progress has ended the quest.
            foreach (var o in ActiveQuest.objectives.ToArray())
                if (o.type == type && o.targetID == targetID && ActiveQuest != null) Progress(o, delta);
        }

        /// <summary>
        /// A Counter can go back down (an item taken out of the zone); other objectives stay done.
        /// </summary>
        private void Progress(QuestObjective o, int delta)
        {
            if (o.isComplete && o.type != ObjectiveType.Counter) return;
            // Example for a Counter needing 3: delivering three items gives 3/3 and completes it,
            // taking one out gives 2/3 and reopens it; the count never drops below 0.
            o.currentCount = Mathf.Max(0, o.currentCount + delta);
            o.isComplete = o.currentCount >= o.requiredCount;
            Debug.Log($"[QuestManager] '{o.objectiveID}' {o.currentCount}/{o.requiredCount}");
            if (ActiveQuest.objectives.TrueForAll(x => x.isComplete)) CompleteQuest();
        }
    }
}
