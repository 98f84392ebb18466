/*
 * Switches a trigger, looked up by ID in the shared TriggerManager, on or off when executed as an
 * action, and makes the opposite call when undone.
 */
using UnityEngine;

namespace PSXGame.Triggers
{
    public class ToggleTriggerAction : MonoBehaviour, IAction
    {
        [SerializeField]
        string triggerID;

        [SerializeField]
        bool enable = true;

        public void Execute(GameObject source)
        {
            if (enable)
            {
                TriggerManager.Instance.Enable(triggerID);
            }
            else
            {
                TriggerManager.Instance.Disable(triggerID);
            }
        }

        /// <summary>
        /// Undo makes the opposite call to Execute for the same ID and records no earlier trigger
        /// state.
        /// </summary>
        public void Undo()
        {
            if (enable) 
            {
                TriggerManager.Instance.Disable(triggerID);
            }
            else
            {
                TriggerManager.Instance.Enable(triggerID);
            }
        }
    }
}
