/*
 * Fires its trigger whenever a named GameEventBus event is raised. It subscribes in Awake after
 * the base registration, and each raise asks TriggerManager to fire with no source object. The
 * event payload is ignored.
 */
using UnityEngine;

namespace PSXGame.Triggers
{
    /// <summary>
    /// Срабатывает когда на GameEventBus поднимается указанное событие.
    /// </summary>
    public class EventTrigger : BaseTrigger
    {
        [Tooltip("Название события на GameEventBus которое активирует этот триггер")]
        [SerializeField] private string listenEvent;

        protected override void Awake()
        {
            base.Awake();
            // An empty or null name leaves the trigger subscribed to nothing, so only other
            // callers can fire it.
            if (!string.IsNullOrEmpty(listenEvent))
                GameEventBus.Subscribe(listenEvent, OnEvent);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            GameEventBus.Unsubscribe(listenEvent, OnEvent);
        }

        /// <summary>
        /// The event data is discarded and null is passed as the source.
        /// </summary>
        private void OnEvent(object data) => TriggerManager.Instance.TryFire(Data.triggerID, null);
    }
}
