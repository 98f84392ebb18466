/*
 * Sets every non-null object in targets active or inactive according to setActive. Undo sets the
 * opposite value, whatever each object's state was before.
 */
using UnityEngine;
using System.Collections.Generic;

namespace PSXGame.Triggers
{
	public class ToggleObjectAction : MonoBehaviour, IAction
	{
		[SerializeField] private List<GameObject> targets = new List<GameObject>();
		[SerializeField] private bool setActive = true;

		public void Execute(GameObject source)
		{
			foreach (GameObject target in targets)
			{
				if (target != null)
					target.SetActive(setActive);
			}
		}

		public void Undo()
		{
			foreach (GameObject target in targets)
			{
				if (target != null)
					target.SetActive(!setActive);
			}
		}
	}
}
