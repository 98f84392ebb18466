using UnityEngine;
using PSXGame.Triggers;

namespace PSXGame.Dialogue
{
    /// <summary>
    /// Action: запускает диалог через DialogueSystem.
    /// Для камеры зума к NPC — назначь NPC голову в talkTarget (опционально).
    /// </summary>
    public class StartDialogueAction : MonoBehaviour, IAction
    {
        [SerializeField] private DialogueSO dialogue;

        [Tooltip("Кость головы NPC для камеры зума. Для монолога оставь пустым")]
        [SerializeField] private Transform talkTarget;

        public void Execute(GameObject source)
        {
            // With no dialogue assigned this only logs a warning, and nothing plays.
            if (dialogue == null)
            {
                Debug.LogWarning($"[StartDialogueAction] No DialogueSO on '{gameObject.name}'");
                return;
            }

            // The talk target is set before Play so it is in place when the dialogue starts.
            if (talkTarget != null)
                DialogueSystem.Instance.SetTalkTarget(talkTarget);

            DialogueSystem.Instance.Play(dialogue);
        }

        /// <summary>
        /// Starting a dialogue has nothing to reverse, so Undo does nothing.
        /// </summary>
        public void Undo() { }
    }
}
