/*
 * Fires its trigger when the Player-tagged object comes within radius. The check runs on a polling
 * coroutine started in Awake rather than every frame. _playerInside records the last state so that
 * only transitions act. Entering calls TryFire, and leaving raises triggerID plus "_exit" on
 * GameEventBus.
 */
using System.Collections;
using UnityEngine;

namespace PSXGame.Triggers
{
    /// <summary>
    /// Срабатывает когда игрок подходит ближе чем radius.
    /// Автоматически проверяет каждые checkInterval секунд.
    /// </summary>
    public class ProximityTrigger : BaseTrigger
    {
        [SerializeField] private float radius        = 10f;
        /// <summary>
        /// The WaitForSeconds is built once from this value, so changing it after Awake has no
        /// effect on the loop.
        /// </summary>
        [SerializeField] private float checkInterval = 0.5f;

        private Transform _player;
        private bool _playerInside = false;

        protected override void Awake()
        {
            base.Awake();
            var p = GameObject.FindGameObjectWithTag("Player");
            if (p != null) _player = p.transform;
            StartCoroutine(CheckLoop());
        }

        /// <summary>
        /// Waits before the first check, so a player already inside at load is detected after one
        /// interval, not instantly.
        /// </summary>
        private IEnumerator CheckLoop()
        {
            var wait = new WaitForSeconds(checkInterval);
            while (true)
            {
                yield return wait;
                // While disabled, _playerInside keeps its old value. Re-enabling with the player
                // still inside therefore does not fire again.
                if (_player == null || !IsEnabled) continue;

                // Example: with radius 10, a player at 9.5 is inside and fires; at 10.2 on a later
                // check it counts as leaving.
                bool inside = Vector3.Distance(transform.position, _player.position) <= radius;

                if (inside && !_playerInside)
                {
                    _playerInside = true;
                    // Fires only on the outside-to-inside change. A visit shorter than
                    // checkInterval can fall between two checks and be missed.
                    TriggerManager.Instance.TryFire(Data.triggerID, _player.gameObject);
                }
                else if (!inside && _playerInside)
                {
                    // For a triggerID of "gate" the raised event is "gate_exit", with the player
                    // object as data.
                    _playerInside = false;
                    // Выход из зоны — можно повесить на это выключение триггера
                    GameEventBus.Raise(Data.triggerID + "_exit", _player.gameObject);
                }
            }
        }
    }
}
