using UnityEngine;

namespace PSXGame.Dialogue
{
    /// <summary>
    /// Проигрывает DialogueSO по нодам и строкам; DialogueUI показывает его события. One per scene.
    /// </summary>
    public class DialogueSystem : MonoBehaviour
    {
        public static DialogueSystem Instance { get; private set; }

        public bool IsPlaying { get; private set; }

        private void Awake() => Instance = this;
        private void OnDestroy() { if (Instance == this) Instance = null; }

        public void Play(DialogueSO dialogue) { }
        public void Advance() { }
        public void SelectChoice(int index) { }
        public void SetTalkTarget(Transform target) { }
    }
}
