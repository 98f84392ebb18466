/*
 * Defines quest data: a QuestSO asset with an ID and an ordered objective list, where each
 * objective names its type, target and required count and carries currentCount and isComplete for
 * progress.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PSXGame.Quests
{
    [System.Serializable]
    public class QuestObjective
    {
        [Tooltip("ID цели — для QuestAction UpdateObjective")]
        public string objectiveID;
        public ObjectiveType type;
        [Tooltip("ID триггера, флага, предмета или диалога; для Counter — тип предмета (DeliveryZone)")]
        public string targetID;
        /// <summary>
        /// An objective counts as done once currentCount reaches this.
        /// </summary>
        public int requiredCount = 1;
        public int currentCount;
        public bool isComplete;
    }

    [CreateAssetMenu(menuName = "PSX/Quest", fileName = "Quest_")]
    public class QuestSO : ScriptableObject
    {
        public string questID;
        [Tooltip("Порядок целей не менять: прогресс сохраняется по индексу")]
        public List<QuestObjective> objectives = new();
    }
}
