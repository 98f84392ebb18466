/*
 * Sets a game flag and remembers its prior value so Undo can put it back.
 */
using UnityEngine;

namespace PSXGame.Triggers
{
	public class SetGameFlagAction : MonoBehaviour, IAction
	{
		[SerializeField] private string flagKey;
		[SerializeField] private bool value = true;

		private bool _previousValue;

		public void Execute(GameObject source)
		{
			// Overwritten on each Execute, so Undo restores only the value from before the latest
			// Execute.
			_previousValue = GameFlags.Get(flagKey);
			GameFlags.Set(flagKey, value);
		}

		public void Undo()
		{
			GameFlags.Set(flagKey, _previousValue);
		}
	}
}
