/*
 * Raises "quest_action" with the tuple (questID, actionType, objectiveID) for quest listeners and
 * logs it. Undo does nothing.
 */
using UnityEngine;

namespace PSXGame.Triggers
{
	public class QuestAction : MonoBehaviour, IAction
	{
		public enum QuestActionType { Start, Complete, Fail, UpdateObjective }

		[SerializeField] private QuestActionType actionType;
		[SerializeField] private string questID;
		[SerializeField] private string objectiveID;

		public void Execute(GameObject source)
		{
			// objectiveID is sent with every action type, not only UpdateObjective.
			GameEventBus.Raise("quest_action", (questID, actionType, objectiveID));
			Debug.Log($"[QuestAction] {actionType} quest '{questID}'");
		}

		public void Undo() { }
	}
}
