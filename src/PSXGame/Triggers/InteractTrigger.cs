/*
 * Trigger fired on demand by CameraInteraction. At Awake it finds the Player-tagged object once.
 * IsInRange decides whether the prompt is shown. Interact repeats the distance check and then asks
 * TriggerManager to fire with the given source.
 */
using UnityEngine;

namespace PSXGame.Triggers
{
    /// <summary>
    /// Срабатывает когда игрок нажимает кнопку взаимодействия рядом с объектом.
    /// Требует CameraInteraction.cs на объекте игрока.
    /// </summary>
    public class InteractTrigger : BaseTrigger
    {
        /// <summary>
        /// Inclusive range in world units: a player exactly 2 units away counts as in range.
        /// </summary>
        [SerializeField] private float interactRange = 2f;
        [SerializeField] private string promptText = "Взаимодействовать";

        private Transform _player;

        protected override void Awake()
        {
            base.Awake();
            // Looked up once. If no Player exists at Awake, both IsInRange and Interact stay
            // inert.
            var p = GameObject.FindGameObjectWithTag("Player");
            if (p != null) _player = p.transform;
        }

        public void Interact(GameObject source)
        {
            if (_player == null) return;
            // Rechecked because Interact is public and may be called without a prior IsInRange
            // call.
            if (Vector3.Distance(transform.position, _player.position) > interactRange) return;
            TriggerManager.Instance.TryFire(Data.triggerID, source);
        }

        public bool IsInRange() =>
            _player != null && Vector3.Distance(transform.position, _player.position) <= interactRange;

        public string GetPromptText() => promptText;
    }
}
