using System.Collections.Generic;
using UnityEngine;

namespace PSXGame.Quests
{
    /// <summary>
    /// Активный квест и прогресс его целей. One per scene.
    /// </summary>
    public class QuestManager : MonoBehaviour
    {
        public static QuestManager Instance { get; private set; }

        [Tooltip("Все квесты, которые можно найти по ID")]
        public List<QuestSO> quests = new();

        public QuestSO ActiveQuest { get; private set; }

        private void Awake() => Instance = this;
        private void OnDestroy() { if (Instance == this) Instance = null; }

        public void StartQuest(QuestSO quest) { }
    }
}
