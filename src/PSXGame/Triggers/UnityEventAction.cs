/*
 * Invokes the inspector-assigned onExecute or onUndo event. The null-conditional calls skip an
 * event that was never assigned.
 */
using UnityEngine;
using UnityEngine.Events;

namespace PSXGame.Triggers
{
	public class UnityEventAction : MonoBehaviour, IAction
	{
		[SerializeField] private UnityEvent onExecute;
		[SerializeField] private UnityEvent onUndo;

		public void Execute(GameObject source)
		{
			onExecute?.Invoke();
		}

		public void Undo()
		{
			onUndo?.Invoke();
		}
	}
}
