/*
 * Steps through a DialogueSO node by node and line by line, reporting each line or choice set
 * through GameEventBus for a UI to show. Play sets up player lock, cursor and state, EnterNode and
 * ShowLine walk the lines, Advance and SelectChoice move on from input, and EndDialogue restores
 * everything. Each node's end effects run when it is left, and the dialogue's own end effects
 * after dialogue_ended. While a talk target is set and the dialogue is not a monologue, a
 * Cinemachine camera is raised above the player's and kept aimed at it.
 */
using System.Collections.Generic;
using Unity.Cinemachine;
using UnityEngine;
using PSXGame.Quests;
using PSXGame.Triggers;

namespace PSXGame.Dialogue
{
    /// <summary>
    /// Проигрывает DialogueSO по нодам и строкам; DialogueUI показывает его события. One per scene.
    /// События: dialogue_started и dialogue_ended (dialogueID), dialogue_line (DialogueLine),
    /// dialogue_choices (List&lt;DialogueChoice&gt;).
    /// </summary>
    public class DialogueSystem : MonoBehaviour
    {
        /// <summary>
        /// Set by every Awake, so the last instance to wake becomes Instance.
        /// </summary>
        public static DialogueSystem Instance { get; private set; }

        [Header("Камера разговора")]
        [Tooltip("Камера, которая смотрит на собеседника. В монологе не включается")]
        [SerializeField] private CinemachineCamera talkCam;
        [Tooltip("Приоритет talkCam во время разговора — выше камеры игрока")]
        [SerializeField] private int talkPriority = 20;

        public bool IsPlaying { get; private set; }

        private DialogueSO _dialogue;
        private DialogueNodeSO _node;
        /// <summary>
        /// Reaches the line count once a node's lines run out, while its choices wait or the walk
        /// moves to the next node.
        /// </summary>
        private int _lineIndex;
        private bool _waitingChoice;
        private float _autoTimer;
        private Transform _talkTarget;
        private bool _talkCamOn;
        /// <summary>
        /// _locked and _cursorShown record what Play changed, so EndDialogue undoes only that.
        /// </summary>
        private bool _locked;
        private bool _cursorShown;
        private PlayerMovement _playerMovement;
        private MouseLook _mouseLook;

        private void Awake() => Instance = this;
        private void OnDestroy() { if (Instance == this) Instance = null; }

        public void SetTalkTarget(Transform target) => _talkTarget = target;

        public void Play(DialogueSO dialogue)
        {
            // Новый диалог не прерывает текущий
            if (dialogue == null || IsPlaying) return;
            _dialogue = dialogue;
            IsPlaying = true;

            // Монолог: камера не переключается, игрок ходит, курсор не трогаем
            if (!dialogue.isMonologue)
            {
                if (dialogue.lockPlayer) LockPlayer(true);
                if (dialogue.showCursor)
                {
                    _cursorShown = true;
                    Cursor.lockState = CursorLockMode.None;
                    Cursor.visible = true;
                }
            }

            GameEventBus.Raise("dialogue_started", dialogue.dialogueID);
            // A null start node ends the dialogue at once, still raising both dialogue_started and
            // dialogue_ended.
            EnterNode(dialogue.startNode);
        }

        /// <summary>
        /// Next line; ignored while choices wait for SelectChoice.
        /// </summary>
        public void Advance()
        {
            if (!IsPlaying || _waitingChoice || _node == null) return;
            // The flag of the line being left is set here, before the next one shows; on the last
            // line Advance sets its flag and then moves to choices or the next node.
            var line = _node.lines[_lineIndex];
            if (!string.IsNullOrEmpty(line.setFlagKey)) GameFlags.Set(line.setFlagKey, line.setFlagValue);
            _lineIndex++;
            ShowLine();
        }

        public void SelectChoice(int index)
        {
            // _waitingChoice is only true while _node has choices, so _node is not null here.
            if (!IsPlaying || !_waitingChoice || index < 0 || index >= _node.choices.Count) return;
            _waitingChoice = false;
            var next = _node.choices[index].nextNode;
            // The current node's end effects run before the chosen node is entered.
            EndNode(_node);
            EnterNode(next);
        }

        private void Update()
        {
            if (!IsPlaying) return;
            // Re-aimed every frame so the camera follows a moving target.
            AimTalkCam();

            // Авто-переход считается после того, как строка допечатана
            if (_waitingChoice || _dialogue.autoAdvanceDelay <= 0f) return;
            if (DialogueUI.Instance != null && DialogueUI.Instance.IsTyping) return;
            _autoTimer += Time.deltaTime;
            // Example: with autoAdvanceDelay 2 a line moves on 2 seconds after it finishes typing;
            // ShowLine resets the timer for each new line.
            if (_autoTimer >= _dialogue.autoAdvanceDelay) Advance();
        }

        private void EnterNode(DialogueNodeSO node)
        {
            _node = node;
            _lineIndex = 0;
            if (node == null) { EndDialogue(); return; }

            if (!string.IsNullOrEmpty(node.cameraTargetID))
            {
                var target = PersistentObject.FindTransformByID(node.cameraTargetID);
                // An unknown target ID keeps the previous talk target.
                if (target != null) _talkTarget = target;
            }
            AimTalkCam();
            ShowLine();
        }

        private void ShowLine()
        {
            _autoTimer = 0f;
            if (_lineIndex < _node.lines.Count)
            {
                GameEventBus.Raise("dialogue_line", _node.lines[_lineIndex]);
                return;
            }
            if (_node.HasChoices)
            {
                _waitingChoice = true;
                GameEventBus.Raise("dialogue_choices", _node.choices);
                return;
            }
            // With lines and choices used up, the node's effects run and the walk continues with
            // nextNode; a null next ends the dialogue, so the last node's effects come before
            // dialogue_ended.
            var next = _node.nextNode;
            EndNode(_node);
            EnterNode(next);
        }

        private void EndNode(DialogueNodeSO n) => ApplyEffects(n.enableTriggersOnEnd, n.disableTriggersOnEnd,
            n.activateObjectNamesOnEnd, n.deactivateObjectNamesOnEnd, n.startQuestOnEnd, n.setFlagOnEnd,
            n.setFlagValueOnEnd, n.changeTime, n.targetTime, n.changeWeather, n.targetWeather);

        private void EndDialogue()
        {
            var d = _dialogue;
            // Cleared before the event and the effects, so Play accepts a new dialogue started
            // from a dialogue_ended listener.
            IsPlaying = false;
            _waitingChoice = false;
            _dialogue = null;

            if (_locked) LockPlayer(false);
            if (_cursorShown)
            {
                _cursorShown = false;
                Cursor.lockState = CursorLockMode.Locked;
                Cursor.visible = false;
            }
            // Priority 0 hands the view back to the player camera.
            if (_talkCamOn) talkCam.Priority = 0;
            _talkCamOn = false;
            _talkTarget = null;

            // Сначала конец диалога (TalkTo у квестов), потом его эффекты — они могут начать новый диалог
            GameEventBus.Raise("dialogue_ended", d.dialogueID);
            ApplyEffects(d.enableTriggersOnEnd, d.disableTriggersOnEnd, d.activateObjectNamesOnEnd,
                d.deactivateObjectNamesOnEnd, d.startQuestOnEnd, d.setFlagOnEnd, d.setFlagValueOnEnd,
                d.changeTime, d.targetTime, d.changeWeather, d.targetWeather);
        }

        private void ApplyEffects(List<string> enable, List<string> disable, List<string> activate,
            List<string> deactivate, QuestSO quest, string flag, bool flagValue,
            bool changeTime, float time, bool changeWeather, EnvironmentController.WeatherType weather)
        {
            if (TriggerManager.Instance != null)
            {
                // Enables run before disables, so an ID in both lists ends disabled; without a
                // TriggerManager both lists are skipped.
                foreach (var id in enable) TriggerManager.Instance.Enable(id);
                foreach (var id in disable) TriggerManager.Instance.Disable(id);
            }
            // Объекты — по persistentID (PersistentObject), так выключение переживает смену сцены
            foreach (var id in activate) PersistentObject.Activate(id);
            foreach (var id in deactivate) PersistentObject.Deactivate(id);

            if (quest != null && QuestManager.Instance != null) QuestManager.Instance.StartQuest(quest);
            if (!string.IsNullOrEmpty(flag)) GameFlags.Set(flag, flagValue);

            var env = EnvironmentController.Instance;
            if (env == null) return;
            // Time jumps without animation and weather changes at once, raising OnWeatherChanged;
            // both are skipped when no EnvironmentController exists.
            if (changeTime) env.SetTime(time, false);
            if (changeWeather) env.SetWeatherImmediate(weather);
        }

        /// <summary>
        /// Как MonsterChaseAction: PlayerMovement.canMove и MouseLook.canLook.
        /// </summary>
        private void LockPlayer(bool on)
        {
            _locked = on;
            if (on)
            {
                // Components are looked up only when locking, and the cached ones are reused to
                // unlock, so the same objects get canMove and canLook back.
                _playerMovement = GameObject.FindWithTag("Player")?.GetComponent<PlayerMovement>();
                _mouseLook = Camera.main?.GetComponent<MouseLook>();
            }
            if (_playerMovement != null) _playerMovement.canMove = !on;
            if (_mouseLook != null) _mouseLook.canLook = !on;
        }

        /// <summary>
        /// Камера разговора встаёт на место глаз игрока и смотрит на собеседника, как камера
        /// головоломки (BoxPuzzle) — через приоритет Cinemachine.
        /// </summary>
        private void AimTalkCam()
        {
            if (talkCam == null || _dialogue.isMonologue || _talkTarget == null) return;
            if (!_talkCamOn)
            {
                _talkCamOn = true;
                // Placed at the main camera only when first turned on in a dialogue; later frames
                // only rotate it.
                if (Camera.main != null) talkCam.transform.position = Camera.main.transform.position;
                talkCam.Priority = talkPriority;
            }
            talkCam.transform.LookAt(_talkTarget);
        }
    }
}
