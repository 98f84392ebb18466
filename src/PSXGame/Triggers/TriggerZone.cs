/*
 * Collider-based trigger. It forces its collider into trigger mode, then fires through
 * TriggerManager when an object with requiredTag enters. If fireOnExit is set, leaving raises
 * triggerID plus "_exit" on GameEventBus instead of firing again.
 */
using UnityEngine;

namespace PSXGame.Triggers
{
    [RequireComponent(typeof(Collider))]
    public class TriggerZone : BaseTrigger
    {
        [Tooltip("Тег объекта который активирует триггер")]
        [SerializeField] private string requiredTag = "Player";

        [Tooltip("Также срабатывать при выходе из зоны")]
        [SerializeField] private bool fireOnExit = false;

        protected override void Awake()
        {
            // Set before base.Awake, which may return early, so the collider is a trigger in every
            // case.
            GetComponent<Collider>().isTrigger = true;
            base.Awake();
        }

        private void OnTriggerEnter(Collider other)
        {
            if (!other.CompareTag(requiredTag)) return;
            // The entering object is passed as the source of the firing.
            TriggerManager.Instance.TryFire(Data.triggerID, other.gameObject);
        }

        private void OnTriggerExit(Collider other)
        {
            // Unlike entry, exit does not call TryFire; it only raises the "_exit" event, the same
            // naming ProximityTrigger uses.
            if (!fireOnExit || !other.CompareTag(requiredTag)) return;
            GameEventBus.Raise(Data.triggerID + "_exit", other.gameObject);
        }
    }
}
