using System.Collections;
using UnityEngine;
using UnityEngine.Audio;

/// <summary>
/// Глобальный ducking: временно понижает громкость «активных» миксерных групп игрока
/// и базового амбиента на фиксированную величину на время перехода между анимациями.
///
/// Где цеплять: на любой заметный объект сцены — например, на объект с BellScare,
/// на ScarySoundEmitter или на отдельный пустой AudioDuckManager в первой локации.
/// Компоненту достаточно одного экземпляра в сцене.
///
/// Использование: вызвать Duck() из любого места, например, на сигнал OnTransitionStart.
/// Параметры можно переопределить в инспекторе.
/// </summary>
public class AudioDucker : MonoBehaviour
{
    [Header("Что приглушаем — группы микшера")]
    public System.Collections.Generic.List<MixerTarget> mixerTargets = new System.Collections.Generic.List<MixerTarget>();

    [Header("Что приглушаем — отдельные AudioSource (опционально)")]
    public System.Collections.Generic.List<AudioSourceTarget> audioSourceTargets = new System.Collections.Generic.List<AudioSourceTarget>();

    [Header("Тайминги")]
    [Tooltip("Время плавного занижения, сек.")]
    public float fadeInDuration = 0.4f;
    [Tooltip("Время удержания пониженной громкости, сек.")]
    public float holdDuration = 3f;
    [Tooltip("Время плавного возврата к нормальной громкости, сек.")]
    public float fadeOutDuration = 1.8f;

    [Header("Поведение")]
    [Tooltip("Если уже идёт дак — игнорировать новый вызов (true) или перезапустить (false).")]
    public bool ignoreIfActive = true;

    [Header("Визуальный эффект страха")]
    [Tooltip("Полупрозрачная виньетка по краям экрана + лёгкая пульсация. Срабатывает синхронно с даком.")]
    public bool useVisualFearEffect = true;
    [Range(0f, 1f)]
    [Tooltip("Максимальная непрозрачность виньетки.")]
    public float fearVignetteAlpha = 0.65f;
    [Tooltip("Цвет виньетки. По умолчанию — тёмно-красный.")]
    public Color fearVignetteColor = new Color(0.08f, 0f, 0f, 1f);
    [Tooltip("Амплитуда лёгкого «дрожания» альфы (0 — без дрожи).")]
    [Range(0f, 0.3f)] public float fearVignettePulse = 0.12f;

    Coroutine _co;
    bool _isDucking;
    float[] _mixerBaselineDb;
    float[] _sourceBaselineVol;

    /// <summary>
    /// Restores levels when disabled mid-duck, so the mixer and sources do not stay lowered.
    /// </summary>
    void OnDisable()
    {
        if (_co != null) StopCoroutine(_co);
        _co = null;
        if (_isDucking) RestoreBaselines();
        _isDucking = false;
    }

    /// <summary>Запустить занижение звука. Использует параметры из инспектора.</summary>
    public void Duck() => Duck(fadeInDuration, holdDuration, fadeOutDuration);

    public void Duck(float fadeIn, float hold, float fadeOut)
    {
        // With ignoreIfActive false, a call during a duck stops the running routine and starts a
        // new one from the levels captured when the running duck began.
        if (_isDucking && ignoreIfActive) return;
        if (_co != null) StopCoroutine(_co);
        _co = StartCoroutine(DuckRoutine(fadeIn, hold, fadeOut));
    }

    IEnumerator DuckRoutine(float fadeIn, float hold, float fadeOut)
    {
        if (!_isDucking) CaptureBaselines();
        _isDucking = true;

        // Визуальный эффект — параллельно звуковому, на независимом таймере
        // (Time.unscaledDeltaTime), чтобы работать и при Time.timeScale = 0.
        if (useVisualFearEffect)
        {
            FearVignette.Ensure().Play(fearVignetteColor, fearVignetteAlpha, fadeIn, hold, fadeOut, fearVignettePulse);
        }

        // Fade in
        yield return Lerp(0f, 1f, fadeIn);
        // Hold (real time, so it ends during a pause too)
        yield return new WaitForSecondsRealtime(hold);
        // Fade out
        yield return Lerp(1f, 0f, fadeOut);

        RestoreBaselines();
        _isDucking = false;
        _co = null;
    }

    void CaptureBaselines()
    {
        // Baselines are stored by list index. ApplyK reads them with the same index, so the target
        // lists must not change size while a duck runs.
        _mixerBaselineDb = new float[mixerTargets != null ? mixerTargets.Count : 0];
        for (int i = 0; i < _mixerBaselineDb.Length; i++)
        {
            var t = mixerTargets[i];
            if (t == null || t.mixer == null) continue;
            string param = ResolveParam(t.mixer, t.exposedParam);
            // An unresolvable parameter gets baseline 0, and ApplyK skips it.
            if (param == null) { _mixerBaselineDb[i] = 0f; continue; }
            t.mixer.GetFloat(param, out _mixerBaselineDb[i]);
        }

        _sourceBaselineVol = new float[audioSourceTargets != null ? audioSourceTargets.Count : 0];
        for (int i = 0; i < _sourceBaselineVol.Length; i++)
        {
            var t = audioSourceTargets[i];
            if (t == null || t.source == null) continue;
            _sourceBaselineVol[i] = t.source.volume;
        }
    }

    void RestoreBaselines()
    {
        // Главный путь возврата — SettingsManager.ApplyAll: он сам подтянет и
        // AudioSource-ы, и группы микшера к настройкам пользователя.
        if (SettingsManager.Instance != null)
        {
            // When SettingsManager exists, its ApplyAll takes precedence over the captured mixer
            // values. Source volumes are still restored from the captures below.
            SettingsManager.Instance.ApplyAll();
        }
        else if (_mixerBaselineDb != null)
        {
            // Резерв, если SettingsManager почему-то нет: возвращаем значения,
            // захваченные в начале дака.
            for (int i = 0; i < _mixerBaselineDb.Length; i++)
            {
                var t = mixerTargets[i];
                if (t == null || t.mixer == null) continue;
                string param = ResolveParam(t.mixer, t.exposedParam);
                if (param != null) t.mixer.SetFloat(param, _mixerBaselineDb[i]);
            }
        }

        if (_sourceBaselineVol != null)
        {
            for (int i = 0; i < _sourceBaselineVol.Length; i++)
            {
                var t = audioSourceTargets[i];
                if (t == null || t.source == null) continue;
                t.source.volume = _sourceBaselineVol[i];
            }
        }
    }

    IEnumerator Lerp(float fromK, float toK, float duration)
    {
        // A zero or negative duration jumps straight to the end value.
        if (duration <= 0f) { ApplyK(toK); yield break; }
        float t = 0f;
        while (t < duration)
        {
            t += Time.unscaledDeltaTime; // работает и при паузе
            float k = Mathf.Lerp(fromK, toK, Mathf.Clamp01(t / duration));
            ApplyK(k);
            yield return null;
        }
        ApplyK(toK);
    }

    void ApplyK(float k)
    {
        if (mixerTargets != null)
        {
            for (int i = 0; i < mixerTargets.Count; i++)
            {
                var t = mixerTargets[i];
                if (t == null || t.mixer == null) continue;
                string param = ResolveParam(t.mixer, t.exposedParam);
                if (param == null) continue;
                // The dB offset is applied on top of the captured level. Example: baseline -5,
                // normal 0, ducked -20 gives -15 at k=0.5 and -25 at k=1.
                float offset = (t.duckedDb - t.normalDb) * k;
                t.mixer.SetFloat(param, _mixerBaselineDb[i] + offset);
            }
        }

        if (audioSourceTargets != null)
        {
            for (int i = 0; i < audioSourceTargets.Count; i++)
            {
                var t = audioSourceTargets[i];
                if (t == null || t.source == null) continue;
                // Lerps from the volume captured at duck start. normalVolume is never read.
                t.source.volume = Mathf.Lerp(_sourceBaselineVol[i], t.duckedVolume, k);
            }
        }
    }

    /// <summary>Подбирает фактическое имя экспозированного параметра.
    /// Если ты в инспекторе написал параметр 'SFX', а реальный параметр
    /// называется 'SFXVolume', добавь суффикс автоматически.</summary>
    static string ResolveParam(AudioMixer mixer, string exposedParam)
    {
        // GetFloat returns false for a name that is not exposed. The exact name is tried first,
        // then the name plus "Volume", so "SFX" resolves to "SFXVolume".
        if (string.IsNullOrEmpty(exposedParam)) return null;
        if (mixer.GetFloat(exposedParam, out _)) return exposedParam;
        string withSuffix = exposedParam + "Volume";
        if (mixer.GetFloat(withSuffix, out _)) return withSuffix;
        return null;
    }

    [System.Serializable]
    public class MixerTarget
    {
        [Tooltip("Микшер с exposed-параметром (например MainMixer).")]
        public AudioMixer mixer;
        [Tooltip("Базовая громкость в дБ (обычно 0). Используется как опорная точка.")]
        public float normalDb = 0f;
        [Tooltip("Имя exposed-параметра. Если у вас параметр называется 'SFXVolume', можно написать 'SFX' — суффикс Volume будет подставлен автоматически.")]
        public string exposedParam = "SFXVolume";
        [Tooltip("Громкость во время дака, в дБ. Может быть отрицательной (например -20).")]
        public float duckedDb = -20f;
    }

    [System.Serializable]
    public class AudioSourceTarget
    {
        public AudioSource source;
        [Range(0f, 1f)] public float duckedVolume = 0f;
        [Range(0f, 1f)] public float normalVolume = 1f; // информационное, реальное берётся из текущей громкости источника
    }
}
