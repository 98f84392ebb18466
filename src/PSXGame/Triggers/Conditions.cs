using UnityEngine;

namespace PSXGame.Triggers
{
    // ============================================================
    //  ВСЕ УСЛОВИЯ — Add вот эти компоненты на который нужно условие
    // ============================================================

    /// <summary>Срабатывает только если указанный флаг установлен в true</summary>
    public class GameFlagCondition : MonoBehaviour, ICondition
    {
        /// <summary>
        /// An unset key reads as false, so expectedValue false also matches flags that were never
        /// set.
        /// </summary>
        [SerializeField] private string flagKey;
        [SerializeField] private bool   expectedValue = true;

        public bool Evaluate() => GameFlags.Get(flagKey) == expectedValue;
    }

    /// <summary>Срабатывает только если другой триггер уже выстрелил</summary>
    public class TriggerFiredCondition : MonoBehaviour, ICondition
    {
        [SerializeField] private string triggerID;
        /// <summary>
        /// With expectFired false the condition passes only while the other trigger has not fired.
        /// </summary>
        [SerializeField] private bool   expectFired = true; // false = "НЕ выстрелил"

        public bool Evaluate() =>
            TriggerManager.Instance.HasFired(triggerID) == expectFired;
    }

    /// <summary>Срабатывает только если камера игрока смотрит в сторону объекта</summary>
    public class PlayerLookingCondition : MonoBehaviour, ICondition
    {
        [Range(0f, 1f)]
        [SerializeField] private float dotThreshold = 0.8f;

        /// <summary>
        /// Only the player tag is checked; the view direction comes from Camera.main, not from the
        /// player object.
        /// </summary>
        public bool Evaluate()
        {
            var player = GameObject.FindGameObjectWithTag("Player");
            if (player == null) return false;

            Camera cam = Camera.main;
            if (cam == null) return false;

            // The dot product of two unit vectors is the cosine of the angle between them, so a
            // threshold of 0.8 allows about 37 degrees off centre.
            Vector3 toObj = (transform.position - cam.transform.position).normalized;
            float dot     = Vector3.Dot(cam.transform.forward, toObj);
            return dot >= dotThreshold;
        }
    }

    /// <summary>Срабатывает только в определённое время суток</summary>
    public class TimeOfDayCondition : MonoBehaviour, ICondition
    {
        [Range(0, 24f)]
        [SerializeField] private float fromHour = 20f;
        [Range(0, 24f)]
        [SerializeField] private float toHour   = 6f;

        public bool Evaluate()
        {
            var env = EnvironmentController.Instance;
            float currentHour = env != null ? env.currentTime : 22;

            // When fromHour is not greater than toHour the window is a plain range; both ends are
            // inclusive.
            if (fromHour <= toHour)
                return currentHour >= fromHour && currentHour <= toHour;
            else
                // Через полночь (например 20:00 – 06:00)
                return currentHour >= fromHour || currentHour <= toHour;
        }
    }

    /// <summary>Срабатывает только если у игрока есть предмет в инвентаре</summary>
    public class HasItemCondition : MonoBehaviour, ICondition
    {
        [SerializeField] private string itemID;

        public bool Evaluate()
        {
            var inventory = InventoryManager.Instance;
            return inventory != null && inventory.heldItemID == itemID;
        }
    }

    /// <summary>Срабатывает прошло ли минимальное время с начала уровня</summary>
    public class TimeSinceLoadCondition : MonoBehaviour, ICondition
    {
        [SerializeField] private float minSeconds = 30f;

        /// <summary>
        /// The clock resets on every level load, so with minSeconds 30 this passes from 30 s after
        /// that load.
        /// </summary>
        public bool Evaluate() => Time.timeSinceLevelLoad >= minSeconds;
    }

    /// <summary>Случайность (например 30% шанс)</summary>
    public class RandomChanceCondition : MonoBehaviour, ICondition
    {
        [Range(0f, 1f)]
        [SerializeField] private float chance = 0.5f;

        /// <summary>
        /// Random.value can return both 0 and 1, so a chance of 0 can still pass on an exact zero.
        /// </summary>
        public bool Evaluate() => Random.value <= chance;
    }
}
