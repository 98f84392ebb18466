using System.Collections.Generic;
using UnityEngine;

namespace PSXGame.Quests
{
    [System.Serializable]
    public class QuestObjective
    {
        public string objectiveID;
        public ObjectiveType type;
        [Tooltip("ID триггера, флага, предмета или диалога — по типу цели")]
        public string targetID;
        public int requiredCount = 1;
        public int currentCount;
        public bool isComplete;
    }

    [CreateAssetMenu(menuName = "PSX/Quest", fileName = "Quest_")]
    public class QuestSO : ScriptableObject
    {
        public string questID;
        public string title;
        public List<QuestObjective> objectives = new();
    }
}
