using System.Collections.Generic;
using UnityEngine;

namespace PSXGame.Triggers
{
    /// <summary>
    /// Реестр триггеров сцены: запуск по ID, условия, цепочки, сохранение. One per scene.
    /// </summary>
    public class TriggerManager : MonoBehaviour
    {
        public static TriggerManager Instance { get; private set; }

        private void Awake() => Instance = this;
        private void OnDestroy() { if (Instance == this) Instance = null; }

        public void Register(BaseTrigger trigger) { }
        public void Unregister(string triggerID) { }
        public bool TryFire(string triggerID, GameObject source = null) { return false; }
        public bool HasFired(string triggerID) { return false; }
        public void Enable(string triggerID) { }
        public void Disable(string triggerID) { }
        public TriggerSaveData GetSaveData() { return new TriggerSaveData(); }
    }
}
