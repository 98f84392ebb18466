using System;
using UnityEngine;

/// <summary>
/// Время суток и погода сцены. One per scene.
/// </summary>
public class EnvironmentController : MonoBehaviour
{
    public enum WeatherType { Clear, Rain, Snow, Fog, Storm }

    public static EnvironmentController Instance { get; private set; }
    public static event Action<WeatherType> OnWeatherChanged;

    [Header("Время")]
    [Tooltip("Час суток 0..24")]
    [Range(0f, 24f)] public float currentTime = 12f;

    [Header("Погода")]
    public WeatherType currentWeather;

    void Awake() => Instance = this;
    void OnDestroy() { if (Instance == this) Instance = null; }

    public void SetTime(float hour, bool animate)
    {
        currentTime = hour;
    }

    public void SetWeather(WeatherType type) { }

    public void SetWeatherImmediate(WeatherType type)
    {
        currentWeather = type;
        OnWeatherChanged?.Invoke(type);
    }
}
