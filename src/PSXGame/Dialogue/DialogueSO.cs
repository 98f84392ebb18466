/*
 * Asset types for branching dialogue. A DialogueSO points at a start node. Each DialogueNodeSO
 * holds lines of text and then either a list of choices, each leading to another node, or a single
 * nextNode. Both the whole dialogue and each node carry a similar set of end effects: trigger IDs
 * to enable or disable, scene object names to activate or deactivate, a quest, a flag, and a time
 * or weather change. The dialogue asset also holds presentation settings such as monologue mode,
 * auto-advance delay, player lock and cursor.
 */
using System.Collections.Generic;
using UnityEngine;
using PSXGame.Quests;

namespace PSXGame.Dialogue
{
    // ================================================================
    //  СТРОКА ДИАЛОГА
    // ================================================================

    [System.Serializable]
    public class DialogueLine
    {
        public string speaker;       // имя говорящего (опционально)
        [TextArea(2, 5)]
        public string text;
        [Tooltip("Выставить GameFlag после этой строки")]
        public string setFlagKey;    // если не пусто → выставляет флаг
        /// <summary>
        /// Value paired with setFlagKey above; it has no meaning on its own.
        /// </summary>
        public bool   setFlagValue = true;
    }

    // ================================================================
    //  ВЫБОР В ДИАЛОГЕ
    // ================================================================

    [System.Serializable]
    public class DialogueChoice
    {
        public string label;          // текст кнопки
        public DialogueNodeSO nextNode; // куда переходим при выборе
    }

    // ================================================================
    //  НОДА ДИАЛОГА — один отрезок диалога
    // ================================================================

    [CreateAssetMenu(menuName = "PSX/Dialogue Node", fileName = "Node_")]
    public class DialogueNodeSO : ScriptableObject
    {
        [Header("Реплики")]
        public List<DialogueLine> lines = new();

        /// <summary>
        /// HasChoices is true only for a non-null list with at least one entry. IsEnd is true only
        /// when there are no choices and nextNode is null. For example, zero choices and no
        /// nextNode gives IsEnd true, while one choice gives false even without nextNode.
        /// </summary>
        [Header("Выборы (если есть — nextNode игнорируется)")]
        public List<DialogueChoice> choices = new();

        [Header("Следующая нода (если нет выборов)")]
        public DialogueNodeSO nextNode;

        [Header("Камера для этой ноды")]
        [Tooltip("persistentID объекта на который смотрит камера. Пусто = не менять")]
        public string cameraTargetID;

        /// <summary>
        /// Entries are trigger IDs, the same strings TriggerData.triggerID holds, not object names.
        /// </summary>
        public List<string> enableTriggersOnEnd  = new();
        public List<string> disableTriggersOnEnd = new();
        /// <summary>
        /// Entries are scene object names, unlike the ID lists above.
        /// </summary>
        public List<string> activateObjectNamesOnEnd   = new();
        public List<string> deactivateObjectNamesOnEnd = new();
        [Header("После этой ноды")]
        public QuestSO      startQuestOnEnd;
        /// <summary>
        /// Flag key paired with setFlagValueOnEnd. It is the same kind of key GameFlags.Set and
        /// GameFlags.Get use.
        /// </summary>
        public string       setFlagOnEnd;
        public bool         setFlagValueOnEnd = true;
        // Окружение
        [Header("Окружение после ноды/диалога")]
        public bool        changeTime;
        public float       targetTime;

        public bool        changeWeather;
        public EnvironmentController.WeatherType targetWeather;

        // Это нода выбора (есть кнопки)
        public bool HasChoices => choices != null && choices.Count > 0;

        // Диалог завершён (нет выборов и нет следующей ноды)
        public bool IsEnd => !HasChoices && nextNode == null;
    }

    // ================================================================
    //  SO С ДИАЛОГОМ
    // ================================================================

    [CreateAssetMenu(menuName = "PSX/Dialogue", fileName = "Dialogue_")]
    public class DialogueSO : ScriptableObject
    {
        [Header("Основное")]
        public string dialogueID;
        /// <summary>
        /// Entry node of the graph; the walk continues through choices or nextNode until a node
        /// whose IsEnd is true.
        /// </summary>
        public DialogueNodeSO startNode;

        [Header("После всего диалога")]
        public QuestSO      startQuestOnEnd;
        public string       setFlagOnEnd;

        [Tooltip("Монолог — камера не переключается, игрок может ходить")]
        public bool isMonologue;

        /// <summary>
        /// Seconds between lines; the default 0 means waiting for player input instead of a timer.
        /// </summary>
        [Tooltip("Авто-переход между строками (секунды). 0 = ждать клика")]
        public float autoAdvanceDelay = 0f;

        [Header("Поведение")]
        [Tooltip("Заблокировать движение игрока во время диалога")]
        public bool lockPlayer = true;

        [Tooltip("Показать курсор во время диалога")]
        public bool showCursor = true;

        /// <summary>
        /// Same kinds of end effects as on DialogueNodeSO, here for the dialogue as a whole.
        /// </summary>
        public List<string> enableTriggersOnEnd  = new();
        public List<string> disableTriggersOnEnd = new();
        public bool         setFlagValueOnEnd = true;

        [Tooltip("Включить объекты после завершения (по имени в сцене)")]
        public List<string> activateObjectNamesOnEnd = new();

        [Tooltip("Выключить объекты после завершения (по имени в сцене)")]
        public List<string> deactivateObjectNamesOnEnd = new();
        // Окружение
        [Header("Окружение после ноды/диалога")]
        public bool        changeTime;
        public float       targetTime;
        public bool        changeWeather;
        public EnvironmentController.WeatherType targetWeather;
    }
}
