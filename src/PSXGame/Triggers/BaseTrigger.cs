/*
 * Common base for trigger components. In Awake it checks for TriggerData and disables itself if
 * none is set. It then copies startEnabled into IsEnabled, gathers every ICondition and IAction
 * component on the same GameObject, and registers with TriggerManager. OnDestroy unregisters by
 * triggerID. Subclasses override Awake and must call base.Awake so the lists are filled and the
 * trigger is registered.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace PSXGame.Triggers
{
    /// <summary>
    /// Базовый класс триггера. Унаследуй и переопредели нужные методы.
    /// </summary>
    public abstract class BaseTrigger : MonoBehaviour
    {
        [Tooltip("ScriptableObject с настройками этого триггера")]
        public TriggerData Data;

        /// <summary>
        /// Initialised only from Data.startEnabled here. ProximityTrigger skips its checks while
        /// this is false.
        /// </summary>
        public bool IsEnabled { get; set; }

        // Кэшированные компоненты условий и действий
        protected List<ICondition> _conditions = new();
        protected List<IAction>    _actions    = new();

        protected virtual void Awake()
        {
            if (Data == null)
            {
                Debug.LogError($"[BaseTrigger] No TriggerData assigned on '{gameObject.name}'!");
                enabled = false;
                return;
            }

            IsEnabled = Data.startEnabled;

            // Conditions and actions are collected once, in component order. Components added
            // later are not picked up.
            _conditions.AddRange(GetComponents<ICondition>());
            _actions.AddRange(GetComponents<IAction>());

            // TriggerManager.Instance is used without a null check, so the manager must exist
            // before any trigger's Awake runs.
            TriggerManager.Instance.Register(this);
        }

        protected virtual void OnDestroy()
        {
            // Both null-conditionals matter: the manager may already be gone at teardown, and Data
            // is null when Awake returned early.
            TriggerManager.Instance?.Unregister(Data?.triggerID);
        }

        /// <summary>Проверяет все условия согласно режиму</summary>
        public bool EvaluateConditions()
        {
            // An empty list always passes. Without this check, ConditionMode.Any would return
            // false for an empty list.
            if (_conditions.Count == 0) return true;

            // All stops at the first false and Any at the first true, so later conditions, such as
            // a random roll, may not be evaluated at all.
            return Data.conditionMode == ConditionMode.All
                ? _conditions.All(c => c.Evaluate())
                : _conditions.Any(c => c.Evaluate());
        }

        /// <summary>Выполняет все действия</summary>
        public void Execute(GameObject source)
        {
            // Each action runs inside its own try, so one exception is logged and the remaining
            // actions still run.
            foreach (var a in _actions)
            {
                try { a.Execute(source); }
                catch (System.Exception e)
                { Debug.LogError($"[BaseTrigger] Action error on '{gameObject.name}': {e}"); }
            }
        }

        /// <summary>Откатывает все действия (для повторного запуска)</summary>
        public void UndoActions()
        {
            foreach (var a in _actions)
            {
                // Undo errors are isolated the same way, one action at a time.
                try { a.Undo(); }
                catch (System.Exception e)
                { Debug.LogError($"[BaseTrigger] Undo error on '{gameObject.name}': {e}"); }
            }
        }
    }
}
