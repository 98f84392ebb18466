/*
 * Plays a clip once through AudioRouter, either at this object's position or at the position of
 * the object that triggered the action.
 */
using UnityEngine;

namespace PSXGame.Triggers
{
    public class PlaySoundAction : MonoBehaviour, IAction
    {
        [SerializeField] private AudioClip clip;
        [SerializeField] private float volume = 1f;
        [SerializeField] private bool atTriggerPosition = true;

        public void Execute(GameObject source)
        {
            // When atTriggerPosition is false, the position comes from source.
            var pos = atTriggerPosition ? transform.position : source.transform.position;
            AudioRouter.PlayClipAtPointSFX(clip, pos, volume);
        }

        public void Undo() { }
    }
}
