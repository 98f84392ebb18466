/*
 * Lets the player start an interaction by looking at it. Each frame it casts a ray from this
 * object along its forward axis. If the hit collider carries an InteractTrigger that reports the
 * player in range, it stores that trigger and shows its prompt, and pressing E calls Interact on
 * it. While a dialogue is playing, the hint is hidden and nothing is scanned.
 */
using Unity.Cinemachine;
using UnityEngine;
using PSXGame.Triggers;
using UnityEngine.EventSystems;

namespace PSXGame.Dialogue
{
    public class CameraInteraction : MonoBehaviour
    {
        [SerializeField] private CinemachineCamera playerVCam;
        [SerializeField] private PlayerMovement    playerMovement;
        [SerializeField] private DialogueUI        dialogueUI;
        /// <summary>
        /// Ray length in world units. A hit must also pass the trigger's own IsInRange, which
        /// measures from the Player-tagged transform, so both limits apply.
        /// </summary>
        [SerializeField] private float interactDistance = 5f;

        private InteractTrigger _currentTrigger;

        private void Update()
        {
            // Returning before the scan keeps the hint hidden and ignores E for the whole
            // dialogue. Clearing the stored trigger means a stale target cannot be used when the
            // dialogue ends.
            if (DialogueSystem.Instance != null && DialogueSystem.Instance.IsPlaying)
            {
                dialogueUI?.HideInteractionHint();
                _currentTrigger = null;
                return;
            }

            ScanForInteractable();

            if (_currentTrigger != null && Input.GetKeyDown(KeyCode.E))
                _currentTrigger.Interact(gameObject);
        }

        private void ScanForInteractable()
        {
            Ray ray = new Ray(transform.position, transform.forward);
            // Only the nearest collider is examined, so any object between the camera and a
            // trigger hides that trigger.
            if (Physics.Raycast(ray, out var hit, interactDistance))
            {
                var trigger = hit.collider.GetComponent<InteractTrigger>();
                if (trigger != null && trigger.IsInRange())
                {
                    _currentTrigger = trigger;
                    dialogueUI?.ShowInteractionHint(trigger.GetPromptText());
                    return;
                }
            }
            // Reached on a miss, on a hit without an InteractTrigger, or when the player is out of
            // that trigger's range.
            _currentTrigger = null;
            dialogueUI?.HideInteractionHint();
        }
    }
}
