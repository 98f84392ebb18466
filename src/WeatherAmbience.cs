using System.Collections;
using UnityEngine;

/// <summary>
/// Плавный кроссфейд амбиент-звука под текущую погоду.
/// Цепляется на любой объект в основной сцене (например, на тот же, где лежит
/// EnvironmentController или на AudioManager).
///
/// Работает через два источника: активный играет клип текущей погоды,
/// резервный запускает следующий клип с нулевой громкостью. За время кроссфейда
/// активный убавляется до нуля, резервный поднимается до своей громкости,
/// затем старый останавливается и роли меняются.
///
/// Маркеры погод берутся из EnvironmentController.WeatherType.
/// Если для какой-то погоды в массиве нет записи или clip == null —
/// текущий источник плавно уходит в 0 и останавливается (тишина).
/// </summary>
[DisallowMultipleComponent]
public class WeatherAmbience : MonoBehaviour
{
    [System.Serializable]
    public class Entry
    {
        public EnvironmentController.WeatherType weather;
        [Tooltip("Зацикленный клип амбиента. Если null — тишина для этой погоды.")]
        public AudioClip clip;
        [Range(0f, 1f)] public float volume = 0.6f;
        [Range(0.5f, 2f)] public float pitch = 1f;
    }

    [Header("Связь с погодой")]
    [Tooltip("Если не указан — будет найден через FindFirstObjectByType<EnvironmentController>().")]
    public EnvironmentController environment;

    [Header("Список амбиент-клипов по типам погоды")]
    public Entry[] entries;

    [Header("AudioSources (auto-created if null)")]
    public AudioSource sourceA;
    public AudioSource sourceB;
    [Tooltip("Группа AudioMixer для амбиент-источников. Обычно 'Ambience'. Если не указан — Output останется None.")]
    public UnityEngine.Audio.AudioMixerGroup mixerGroup;

    [Header("Кроссфейд")]
    [Tooltip("Время плавного перехода между клипами (секунды).")]
    [Range(0.1f, 10f)] public float fadeDuration = 2.5f;
    [Tooltip("Общий множитель громкости (Master). Можно крутить из настроек.")]
    [Range(0f, 1f)] public float masterVolume = 1f;

    AudioSource _active;
    AudioSource _inactive;
    Coroutine _fadeCo;
    EnvironmentController.WeatherType _currentWeather;
    float _activeTargetVol;

    void Awake()
    {
        if (sourceA == null) sourceA = CreateSource("WeatherAmbience_A");
        if (sourceB == null) sourceB = CreateSource("WeatherAmbience_B");

        ConfigureSource(sourceA);
        ConfigureSource(sourceB);

        _active = sourceA;
        _inactive = sourceB;
    }

    /// <summary>
    /// The event is static, so the handler must be removed on disable or the event keeps calling
    /// into this component.
    /// </summary>
    void OnEnable()  => EnvironmentController.OnWeatherChanged += HandleWeatherChanged;
    void OnDisable() => EnvironmentController.OnWeatherChanged -= HandleWeatherChanged;

    void Start()
    {
        if (environment == null)
            environment = FindFirstObjectByType<EnvironmentController>();

        if (environment != null)
        {
            _currentWeather = environment.currentWeather;
            var e = Find(_currentWeather);
            if (e != null && e.clip != null)
            {
                _active.clip = e.clip;
                _active.pitch = e.pitch;
                // The first clip starts at full volume with no fade. The entry volume is scaled by
                // masterVolume, e.g. 0.6 × 0.5 = 0.3.
                _activeTargetVol = e.volume * masterVolume;
                _active.volume = _activeTargetVol;
                _active.Play();
            }
        }
    }

    void Update()
    {
        // Если мастер-громкость поменяли, не во время кроссфейда — плавно
        // подтягиваем активный источник к целевой громкости.
        if (_fadeCo == null && _active != null)
        {
            var e = Find(_currentWeather);
            float targetActive = e != null ? e.volume * masterVolume : 0f;
            // Runs only between crossfades. It moves at 2 volume units per second, so 0 to 0.6
            // takes 0.3 s. A missing entry pulls the source down to 0.
            if (Mathf.Abs(_active.volume - targetActive) > 0.001f)
                _active.volume = Mathf.MoveTowards(_active.volume, targetActive, Time.deltaTime * 2f);
        }
    }

    void HandleWeatherChanged(EnvironmentController.WeatherType type)
    {
        // Repeated events for the same weather are ignored, so they never restart the fade.
        if (type == _currentWeather) return;
        _currentWeather = type;

        var e = Find(type);
        AudioClip nextClip = e != null ? e.clip : null;
        // The target volume is fixed at event time. A masterVolume change made during the fade is
        // picked up by Update once the fade ends.
        float nextVol = e != null ? e.volume * masterVolume : 0f;
        float nextPitch = e != null ? e.pitch : 1f;

        // A new change cuts the running fade. The reserve is reloaded from zero, while the active
        // source fades from whatever volume it had reached.
        if (_fadeCo != null) StopCoroutine(_fadeCo);
        _fadeCo = StartCoroutine(CrossfadeTo(nextClip, nextVol, nextPitch));
    }

    /// <summary>
    /// Readies the reserve source with the next clip at zero volume, then fades both sources over
    /// fadeDuration and swaps their roles. With a null clip the reserve is stopped, only the active
    /// source fades out, and the silent reserve becomes the new active source.
    /// </summary>
    IEnumerator CrossfadeTo(AudioClip nextClip, float nextVol, float nextPitch)
    {
        // Готовим резервный источник
        if (nextClip != null)
        {
            _inactive.clip = nextClip;
            _inactive.pitch = nextPitch;
            _inactive.volume = 0f;
            _inactive.Play();
        }
        else _inactive.Stop();

        float startActiveVol = _active.volume;
        float t = 0f;
        while (t < fadeDuration)
        {
            t += Time.deltaTime;
            // Clamping makes the last frame land exactly on 0 and nextVol, even when t overshoots
            // fadeDuration.
            float k = Mathf.Clamp01(t / fadeDuration);
            _active.volume = Mathf.Lerp(startActiveVol, 0f, k);
            if (nextClip != null)
                _inactive.volume = Mathf.Lerp(0f, nextVol, k);
            yield return null;
        }

        // The faded source is stopped and cleared so it can be reused as the next reserve.
        _active.Stop();
        _active.clip = null;

        // Меняем роли
        var tmp = _inactive;
        _inactive = _active;
        _active = tmp;

        _activeTargetVol = nextVol;
        _fadeCo = null;
    }

    /// <summary>Принудительный переход (например, по таймеру в скриптовом событии).</summary>
    public void ForceWeather(EnvironmentController.WeatherType type) => HandleWeatherChanged(type);

    /// <summary>
    /// Null entries are skipped. When several entries share a weather, the first one wins.
    /// </summary>
    Entry Find(EnvironmentController.WeatherType type)
    {
        if (entries == null) return null;
        for (int i = 0; i < entries.Length; i++)
            if (entries[i] != null && entries[i].weather == type) return entries[i];
        return null;
    }

    AudioSource CreateSource(string goName)
    {
        var go = new GameObject(goName);
        go.transform.SetParent(transform, false);
        return go.AddComponent<AudioSource>();
    }

    void ConfigureSource(AudioSource src)
    {
        src.loop = true;
        src.playOnAwake = false;
        src.spatialBlend = 0f; // 2D ambience — играет одинаково вне зависимости от точки
        src.volume = 0f;
        if (mixerGroup != null)
        {
            src.outputAudioMixerGroup = mixerGroup;
        }
        else
        {
            // Without a mixer group, the sources are routed through AudioRouter.
            AudioRouter.RouteToSFX(src);
        }
    }
}
