/*
 * Per-trigger settings asset. BaseTrigger reads triggerID for registration, conditionMode in
 * EvaluateConditions and startEnabled in Awake. The chain and oneShot fields describe what follows
 * a firing and how often the trigger may fire.
 */
using UnityEngine;

namespace PSXGame.Triggers
{
    [CreateAssetMenu(menuName = "PSX/Trigger Data", fileName = "TriggerData_")]
    public class TriggerData : ScriptableObject
    {
        /// <summary>
        /// triggerID is the key for Register, Unregister, TryFire and HasFired, and the prefix of
        /// "_exit" events. Two triggers sharing it share that key.
        /// </summary>
        [Header("Identity")]
        public string triggerID;

        /// <summary>
        /// Has no effect when the trigger has no condition components, since an empty list always
        /// passes.
        /// </summary>
        [Header("Conditions")]
        [Tooltip("All = все условия должны быть true. Any = хватит одного.")]
        public ConditionMode conditionMode = ConditionMode.All;

        [Header("Chain")]
        [Tooltip("Следующий триггер в цепочке. Сработает после этого.")]
        public TriggerData onCompleteTrigger;

        /// <summary>
        /// Seconds to wait before the trigger in onCompleteTrigger; the default 0 means no wait.
        /// </summary>
        [Tooltip("Задержка перед запуском следующего триггера в цепочке (сек)")]
        public float chainDelay = 0f;

        [Header("Behaviour")]
        [Tooltip("Сработает только один раз за сессию")]
        public bool oneShot = true;

        /// <summary>
        /// Copied into IsEnabled once in Awake; later edits to the asset do not change a live
        /// trigger.
        /// </summary>
        [Tooltip("Активен ли триггер с самого начала")]
        public bool startEnabled = true;
    }
}
