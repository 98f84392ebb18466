/*
 * Drives a directional light from an hour value and switches weather effect objects, in one
 * controller kept across scene loads. Update rebuilds the sun's rotation and intensity every frame
 * from currentTime and _sunFactor, so the time and weather code only change those two values. Each
 * setter stops its own coroutine first, so at most one time animation and one weather transition
 * run at once.
 */
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Время суток и погода. One instance lives on across scene loads, as the Bootstrap managers do;
/// a copy placed in a later scene gives way to it.
/// Солнце (directional light) следует за currentTime: поворот по часу, ночью приглушается.
/// Погода включает свои объекты эффектов (дождь, снег, туман) и плавно меняет яркость солнца.
/// </summary>
public class EnvironmentController : MonoBehaviour
{
    public enum WeatherType { Clear, Rain, Snow, Fog, Storm }

    [Serializable]
    public class WeatherPreset
    {
        public WeatherType weather;
        [Tooltip("Корневой объект эффектов этой погоды (частицы, туман). Может быть пустым.")]
        public GameObject effects;
        [Tooltip("Множитель яркости солнца при этой погоде")]
        [Range(0f, 1f)] public float sunFactor = 1f;
    }

    public static EnvironmentController Instance { get; private set; }
    public static event Action<WeatherType> OnWeatherChanged;

    [Header("Время")]
    [Tooltip("Час суток 0..24")]
    [Range(0f, 24f)] public float currentTime = 12f;
    [Tooltip("За сколько секунд SetTime(hour, true) докручивает время")]
    public float timeAnimationDuration = 3f;

    [Header("Солнце")]
    public Light sun;
    [Tooltip("Азимут солнца (градусы)")]
    public float sunAzimuth = 30f;
    public float dayIntensity = 1f;
    public float nightIntensity = 0.05f;

    [Header("Погода")]
    public WeatherType currentWeather;
    public WeatherPreset[] presets;
    [Tooltip("Длительность плавной смены погоды (сек)")]
    public float weatherTransitionDuration = 3f;

    Coroutine _timeCo;
    Coroutine _weatherCo;
    float _sunFactor = 1f;

    void Awake()
    {
        // A later copy destroys itself, and its OnDestroy leaves Instance alone because Instance
        // is not that copy.
        if (Instance != null && Instance != this) { Destroy(gameObject); return; }
        Instance = this;
        DontDestroyOnLoad(gameObject);
    }
    void OnDestroy() { if (Instance == this) Instance = null; }

    /// <summary>
    /// Applies the starting weather at once without raising OnWeatherChanged.
    /// </summary>
    void Start() => ApplyWeather(currentWeather);

    void Update()
    {
        if (sun == null) return;
        // 6 ч — восход (0°), 12 ч — зенит (90°), 18 ч — закат, ночью солнце под горизонтом
        float angle = currentTime / 24f * 360f - 90f;
        sun.transform.rotation = Quaternion.Euler(angle, sunAzimuth, 0f);
        // Example: at 9 h the angle is 45°, the sine is about 0.71, so intensity is about 0.72
        // with the default 0.05 and 1, times _sunFactor; from 18 h to 6 h the sine is zero or
        // negative and clamps to nightIntensity.
        float daylight = Mathf.Clamp01(Mathf.Sin(angle * Mathf.Deg2Rad));
        sun.intensity = Mathf.Lerp(nightIntensity, dayIntensity, daylight) * _sunFactor;
    }

    public void SetTime(float hour, bool animate)
    {
        if (_timeCo != null) StopCoroutine(_timeCo);
        _timeCo = null;
        if (animate) _timeCo = StartCoroutine(AnimateTime(hour));
        else currentTime = hour;
    }

    // Время идёт только вперёд: с 22 до 6 — через полночь
    IEnumerator AnimateTime(float hour)
    {
        float from = currentTime;
        // Repeat gives the forward distance: from 22 to 6 it is Repeat(-16, 24) = 8, so to = 30
        // and the % 24 below wraps 24..30 into 0..6. A target equal to the current hour gives 0,
        // and the clock stands still for the duration.
        float to = from + Mathf.Repeat(hour - from, 24f);
        for (float t = 0f; t < timeAnimationDuration; t += Time.deltaTime)
        {
            currentTime = Mathf.Lerp(from, to, t / timeAnimationDuration) % 24f;
            yield return null;
        }
        // The last loop frame stops short of the target, so the exact hour is set here; with a
        // duration of 0 or less the loop never runs and the time jumps.
        currentTime = hour;
        _timeCo = null;
    }

    public void SetWeather(WeatherType type)
    {
        if (_weatherCo != null) StopCoroutine(_weatherCo);
        currentWeather = type;
        OnWeatherChanged?.Invoke(type);
        // WeatherTransition starts from whatever _sunFactor an interrupted transition left, so the
        // sun fades on without a jump.
        _weatherCo = StartCoroutine(WeatherTransition(type));
    }

    public void SetWeatherImmediate(WeatherType type)
    {
        if (_weatherCo != null) StopCoroutine(_weatherCo);
        _weatherCo = null;
        currentWeather = type;
        ApplyWeather(type);
        OnWeatherChanged?.Invoke(type);
    }

    // Новые эффекты включаются сразу, солнце меняется плавно, старые эффекты гаснут в конце
    IEnumerator WeatherTransition(WeatherType to)
    {
        // If this transition is stopped early, effects it or an earlier one switched on stay
        // active until a later ApplyWeather call.
        ShowEffects(to);
        float startFactor = _sunFactor, targetFactor = SunFactor(to);
        for (float t = 0f; t < weatherTransitionDuration; t += Time.deltaTime)
        {
            _sunFactor = Mathf.Lerp(startFactor, targetFactor, t / weatherTransitionDuration);
            yield return null;
        }
        ApplyWeather(to);
        _weatherCo = null;
    }

    void ApplyWeather(WeatherType type)
    {
        if (presets != null)
            foreach (var p in presets)
                if (p.effects != null) p.effects.SetActive(p.weather == type);
        _sunFactor = SunFactor(type);
    }

    void ShowEffects(WeatherType type)
    {
        if (presets == null) return;
        foreach (var p in presets)
            if (p.weather == type && p.effects != null) p.effects.SetActive(true);
    }

    float SunFactor(WeatherType type)
    {
        if (presets != null)
            foreach (var p in presets)
                if (p.weather == type) return p.sunFactor;
        return 1f;
    }
}
