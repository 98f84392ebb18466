/*
 * Shows dialogue in response to GameEventBus events, subscribing in OnEnable and unsubscribing in
 * OnDisable. A started event opens the talk panel. Each line event restarts a coroutine that types
 * the text one character at a time. A choices event builds one button per choice, and an ended
 * event hides the panels and clears the buttons. While DialogueSystem is playing, Update turns a
 * left click or E into either finishing the current line at once or asking DialogueSystem to
 * advance; it ignores that input while choices are shown. A separate hint panel is shown and
 * hidden through public methods.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using PSXGame.Triggers;

namespace PSXGame.Dialogue
{
    public class DialogueUI : MonoBehaviour
    {
        [Header("Панели")]
        [SerializeField] private GameObject talkPanel;
        [SerializeField] private GameObject interactionPanel;
        [SerializeField] private Text interactionHintText;

        [Header("Текст диалога")]
        [SerializeField] private Text speakerText;
        [SerializeField] private Text bodyText;

        [Header("Настройки печати")]
        [SerializeField] private float charDelay = 0.05f;

        [Header("Выборы")]
        [SerializeField] private GameObject choiceContainer;
        [SerializeField] private Button choiceButtonPrefab;

        /// <summary>
        /// Buttons for the current choice set; ClearChoices destroys and empties them before every
        /// new line, choice set, start or end.
        /// </summary>
        private readonly List<Button> _choiceButtons = new List<Button>();
        private bool _typing;
        private bool _skipRequested;
        private Coroutine _typeCoroutine;
        /// <summary>
        /// Set from a choices event until a button is clicked, a new line arrives or the dialogue
        /// ends, so a click or E cannot advance past an open choice.
        /// </summary>
        private bool _waitingForChoiceInput;

        public bool IsTyping => _typing;
        public static DialogueUI Instance { get; private set; }

        private void Awake()
        {
            Instance = this;
        }

        private void OnEnable()
        {
            GameEventBus.Subscribe("dialogue_started", OnDialogueStarted);
            GameEventBus.Subscribe("dialogue_line", OnDialogueLine);
            GameEventBus.Subscribe("dialogue_choices", OnDialogueChoices);
            GameEventBus.Subscribe("dialogue_ended", OnDialogueEnded);
        }

        private void OnDisable()
        {
            GameEventBus.Unsubscribe("dialogue_started", OnDialogueStarted);
            GameEventBus.Unsubscribe("dialogue_line", OnDialogueLine);
            GameEventBus.Unsubscribe("dialogue_choices", OnDialogueChoices);
            GameEventBus.Unsubscribe("dialogue_ended", OnDialogueEnded);
        }

        private void Start()
        {
            talkPanel.SetActive(false);
            choiceContainer.SetActive(false);
            if (interactionPanel) interactionPanel.SetActive(false);
        }

        private void Update()
        {
            // DialogueSystem.Instance is read every frame, so one must exist whenever this
            // component updates.
            if (!DialogueSystem.Instance.IsPlaying) return;

            // Блокируем advance пока ждём выбор
            if (_waitingForChoiceInput) return;

            // Глобальный Update — ловит клик в любом месте экрана
            if (Input.GetMouseButtonDown(0) || Input.GetKeyDown(KeyCode.E))
            {
                // The first press while typing only sets a flag that TypeLine checks before its
                // next character; a later press, once typing has finished, advances.
                if (_typing)
                {
                    _skipRequested = true;
                }
                else
                {
                    DialogueSystem.Instance.Advance();
                }
            }
        }

        private void OnDialogueStarted(object data)
        {
            talkPanel.SetActive(true);
            choiceContainer.SetActive(false);
            ClearChoices();
        }

        private void OnDialogueLine(object data)
        {
            if (!(data is DialogueLine line)) return;
            _waitingForChoiceInput = false;
            ClearChoices();
            choiceContainer.SetActive(false);
            // Stops any earlier typing so that two coroutines never write bodyText at the same
            // time when lines arrive quickly.
            if (_typeCoroutine != null) StopCoroutine(_typeCoroutine);
            _typeCoroutine = StartCoroutine(TypeLine(line));
        }

        private void OnDialogueChoices(object data)
        {
            if (!(data is List<DialogueChoice> choices)) return;
            _waitingForChoiceInput = true;  
            ClearChoices();
            choiceContainer.SetActive(true);

            for (int i = 0; i < choices.Count; i++)
            {
                // Copies the loop index so that each lambda keeps its own value; capturing i
                // directly would give every button choices.Count.
                int idx = i;
                var btn = Instantiate(choiceButtonPrefab, choiceContainer.transform);
                // The prefab must have a Text child, or GetComponentInChildren returns null and
                // this line throws.
                btn.GetComponentInChildren<Text>().text = choices[i].label;
                btn.onClick.AddListener(() =>
                {
                    _waitingForChoiceInput = false;    
                    DialogueSystem.Instance.SelectChoice(idx);
                });
                _choiceButtons.Add(btn);
            }
        }

        private void OnDialogueEnded(object data)
        {
            talkPanel.SetActive(false);
            choiceContainer.SetActive(false);
            _waitingForChoiceInput = false;
            ClearChoices();
        }

        private IEnumerator TypeLine(DialogueLine line)
        {
            _typing = true;
            _skipRequested = false;

            speakerText.text = line.speaker + ":";
            bodyText.text = "";

            // Example: "Hi" with charDelay 0.05 takes about 0.1 s. A skip is seen at the next
            // check, up to one delay after the press. Empty text ends typing at once.
            foreach (char c in line.text)
            {
                if (_skipRequested)
                {
                    bodyText.text = line.text;   // ← показываем весь текст сразу
                    break;
                }
                bodyText.text += c;
                yield return new WaitForSeconds(charDelay);
            }

            // Clears the flags so that a leftover skip cannot cut the next line short.
            _typing = false;
            _skipRequested = false;
        }   

        // ── Подсказка взаимодействия ──

        public void ShowInteractionHint(string text)
        {
            if (interactionPanel) interactionPanel.SetActive(true);
            if (interactionHintText) interactionHintText.text = text;
        }

        public void HideInteractionHint()
        {
            if (interactionPanel) interactionPanel.SetActive(false);
            if (interactionHintText) interactionHintText.text = "";
        }

        private void ClearChoices()
        {
            foreach (var b in _choiceButtons)
                if (b != null) Destroy(b.gameObject);
            _choiceButtons.Clear();
        }
    }
}
