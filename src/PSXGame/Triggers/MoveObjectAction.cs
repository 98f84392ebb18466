/*
 * Slides a target in local space by targetOffset over duration seconds, eased by curve. Undo
 * slides it from wherever it currently is back to the position recorded by the last Execute.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace PSXGame.Triggers
{
	public class MoveObjectAction : MonoBehaviour, IAction
	{
		[SerializeField] private Transform target;
		[SerializeField] private Vector3 targetOffset;
		[SerializeField] private float duration = 0.5f;
		[SerializeField] private AnimationCurve curve = AnimationCurve.EaseInOut(0, 0, 1, 1);

		private Vector3 _originalPosition;

		public void Execute(GameObject source)
		{
			if (target == null) return;
			// Recorded again on every Execute. After a finished move from y 0 with an offset of y
			// 1, a second Execute goes from 1 to 2, and Undo then returns to 1.
			_originalPosition = target.localPosition;
			// Stops any running move so two coroutines never fight over the position.
			StopAllCoroutines();
			StartCoroutine(Move(_originalPosition, _originalPosition + targetOffset));
		}

		public void Undo()
		{
			if (target == null) return;
			StopAllCoroutines();
			StartCoroutine(Move(target.localPosition, _originalPosition));
		}

		private IEnumerator Move(Vector3 from, Vector3 to)
		{
			float elapsed = 0f;
			while (elapsed < duration)
			{
				elapsed += Time.deltaTime;
				float t = curve.Evaluate(elapsed / duration);
				// Unclamped interpolation lets curve values outside 0 to 1 overshoot, and the
				// final line snaps to the exact end.
				target.localPosition = Vector3.LerpUnclamped(from, to, t);
				yield return null;
			}
			target.localPosition = to;
		}
	}
}
