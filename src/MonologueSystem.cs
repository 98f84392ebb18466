using PSXGame.Dialogue;
using UnityEngine;

/// <summary>
/// Монолог героя: проигрывает свой DialogueSO через DialogueSystem. One per scene.
/// </summary>
public class MonologueSystem : MonoBehaviour
{
    [Tooltip("Диалог с isMonologue = true")]
    public DialogueSO monologue;

    public void StartMonologue()
    {
        if (monologue == null || DialogueSystem.Instance == null)
        {
            Debug.LogWarning($"[MonologueSystem] No monologue or DialogueSystem on '{gameObject.name}'");
            return;
        }
        DialogueSystem.Instance.Play(monologue);
    }
}
