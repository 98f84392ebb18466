using UnityEngine;

namespace PSXGame.Triggers
{
    /// <summary>
    /// Срабатывает только когда несколько других триггеров уже выстрелили.
    /// Добавь TriggerFiredCondition для каждого требуемого триггера
    /// или используй этот класс напрямую.
    /// </summary>
    public class SequenceTrigger : BaseTrigger
    {
        [Tooltip("ID триггеров которые должны сработать перед этим")]
        [SerializeField] private string[] requiredTriggerIDs;

        protected override void Awake()
        {
            base.Awake();
            // Every fired trigger rechecks the whole list, so this fires once all required IDs
            // have fired, in any order.
            GameEventBus.Subscribe("trigger_fired", OnAnyTriggerFired);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            GameEventBus.Unsubscribe("trigger_fired", OnAnyTriggerFired);
        }

        private void OnAnyTriggerFired(object data)
        {
            // An empty or null required list is not guarded here.
            foreach (var id in requiredTriggerIDs)
                if (!TriggerManager.Instance.HasFired(id)) return;

            // Все требуемые триггеры сработали — запускаем этот
            TriggerManager.Instance.TryFire(Data.triggerID);
        }
    }
}
