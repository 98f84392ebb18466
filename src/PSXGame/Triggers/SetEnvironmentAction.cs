/*
 * Finds the EnvironmentController in the scene on every Execute and applies the chosen time,
 * optionally animated, and weather. Nothing happens without a controller. Undo does nothing.
 */
using UnityEngine;

namespace PSXGame.Triggers
{
	public class SetEnvironmentAction : MonoBehaviour, IAction
	{
		[Header("Время")]
		[SerializeField] private bool changeTime;
		[SerializeField] private float targetTime;
		[SerializeField] private bool animateTime = true;

		[Header("Погода")]
		[SerializeField] private bool changeWeather;
		[SerializeField] private EnvironmentController.WeatherType targetWeather;

		public void Execute(GameObject source)
		{
			// Searches the scene instead of using EnvironmentController.Instance.
			var env = Object.FindFirstObjectByType<EnvironmentController>();
			if (env == null) return;

			if (changeTime) env.SetTime(targetTime, animateTime);
			if (changeWeather) env.SetWeather(targetWeather);
		}

		public void Undo() { }
	}
}
