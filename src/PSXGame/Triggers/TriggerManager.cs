/*
 * Keeps every registered trigger by ID, fires them through TryFire and remembers which have fired
 * and which were enabled or disabled by ID. Awake restores that memory from the PlayerPrefs key
 * trigger_save, and GetSaveData hands it back out as lists. TryFire checks state and conditions,
 * undoes a previous run, executes, raises trigger_fired and schedules any chained trigger.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace PSXGame.Triggers
{
    /// <summary>
    /// Реестр триггеров сцены: запуск по ID, условия, цепочки, сохранение. One per scene; it must wake
    /// before the scene's triggers, which register in their Awake.
    /// </summary>
    public class TriggerManager : MonoBehaviour
    {
        public static TriggerManager Instance { get; private set; }

        /// <summary>
        /// A second trigger registered with the same ID replaces the first.
        /// </summary>
        private readonly Dictionary<string, BaseTrigger> _triggers = new();
        private readonly HashSet<string> _fired = new();
        // Enable/Disable по ID — запоминаются и для триггеров, которые ещё не загружены
        private readonly HashSet<string> _enabledIDs = new();
        private readonly HashSet<string> _disabledIDs = new();

        private void Awake()
        {
            Instance = this;
            // Состояние, сохранённое переходом между сценами
            string json = PlayerPrefs.GetString("trigger_save", "");
            if (string.IsNullOrEmpty(json)) return;
            var data = JsonUtility.FromJson<TriggerSaveData>(json);
            _fired.UnionWith(data.firedIDs);
            _enabledIDs.UnionWith(data.enabledIDs);
            _disabledIDs.UnionWith(data.disabledIDs);
        }

        private void OnDestroy() { if (Instance == this) Instance = null; }

        public void Register(BaseTrigger trigger)
        {
            string id = trigger.Data.triggerID;
            _triggers[id] = trigger;
            // A remembered disable wins over a remembered enable; an ID in neither set keeps the
            // trigger's own IsEnabled.
            if (_disabledIDs.Contains(id)) trigger.IsEnabled = false;
            else if (_enabledIDs.Contains(id)) trigger.IsEnabled = true;
        }

        public void Unregister(string triggerID)
        {
            // Only the registry entry goes; fired and enabled state stay for when the trigger
            // registers again.
            if (triggerID != null) _triggers.Remove(triggerID);
        }

        public bool TryFire(string triggerID, GameObject source = null)
        {
            // Guards run in order: known ID, enabled, not spent if oneShot, conditions met.
            if (triggerID == null || !_triggers.TryGetValue(triggerID, out var trigger)) return false;
            if (!trigger.IsEnabled) return false;
            if (trigger.Data.oneShot && _fired.Contains(triggerID)) return false;
            if (!trigger.EvaluateConditions()) return false;

            // Повторный запуск: сначала откатываем прошлые действия
            if (_fired.Contains(triggerID)) trigger.UndoActions();
            _fired.Add(triggerID);
            trigger.Execute(source);
            GameEventBus.Raise("trigger_fired", triggerID);

            var next = trigger.Data.onCompleteTrigger;
            // StartCoroutine runs FireChain up to its first yield at once, so with chainDelay 0
            // the next trigger fires inside this call, after trigger_fired has been raised.
            if (next != null) StartCoroutine(FireChain(next.triggerID, trigger.Data.chainDelay, source));
            return true;
        }

        private IEnumerator FireChain(string triggerID, float delay, GameObject source)
        {
            if (delay > 0f) yield return new WaitForSeconds(delay);
            TryFire(triggerID, source);
        }

        public bool HasFired(string triggerID) => triggerID != null && _fired.Contains(triggerID);

        public void Enable(string triggerID) => SetEnabled(triggerID, true);
        public void Disable(string triggerID) => SetEnabled(triggerID, false);

        private void SetEnabled(string triggerID, bool value)
        {
            if (string.IsNullOrEmpty(triggerID)) return;
            (value ? _enabledIDs : _disabledIDs).Add(triggerID);
            (value ? _disabledIDs : _enabledIDs).Remove(triggerID);
            if (_triggers.TryGetValue(triggerID, out var trigger)) trigger.IsEnabled = value;
        }

        /// <summary>
        /// Returns new lists, so later changes to the sets do not alter the returned data.
        /// </summary>
        public TriggerSaveData GetSaveData() => new TriggerSaveData
        {
            firedIDs = new List<string>(_fired),
            disabledIDs = new List<string>(_disabledIDs),
            enabledIDs = new List<string>(_enabledIDs),
        };
    }
}
