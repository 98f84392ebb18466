using UnityEngine;

namespace PSXGame.Triggers
{
    /// <summary>
    /// Срабатывает через delay секунд после старта игры (или после Awake).
    /// </summary>
    public class TimedTrigger : BaseTrigger
    {
        [SerializeField] private float delay = 5f;
        [SerializeField] private bool  repeat = false;

        protected override void Awake()
        {
            base.Awake();
            // With repeat on, Fire runs first at delay seconds and then every delay seconds.
            if (repeat)
                InvokeRepeating(nameof(Fire), delay, delay);
            else
                Invoke(nameof(Fire), delay);
        }

        /// <summary>
        /// TryFire still applies enabled state, conditions and one-shot rules.
        /// </summary>
        private void Fire() => TriggerManager.Instance.TryFire(Data.triggerID);
    }
}
