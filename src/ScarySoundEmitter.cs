/*
 * Plays a short scary sound from an AudioSource on this object whenever its chosen trigger fires.
 * Awake prepares the source and builds one procedural fallback clip. Start looks up the player by
 * tag once and starts the coroutine for periodic or delayed modes; proximity is polled in Update,
 * and zone entry arrives through OnTriggerEnter. Every path ends in Play, which applies the
 * maxPlays limit, picks a random assigned clip or the procedural one, and raises onPlay.
 * Procedural clips are built sample by sample from noise, sines and envelopes at 44.1 kHz mono.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Точечный эмиттер пугающих звуков. Цепляется на любой объект в сцене:
/// дерево из Local 3 (трещит ветка), трещина в руинах, проходной подвал,
/// вентиляционный люк и так далее.
///
/// Режимы срабатывания:
///  - Periodic          — случайные интервалы между проигрываниями, можно ограничить
///                        их общим числом (maxPlays);
///  - OnPlayerEnterZone — триггер-коллайдер, срабатывание при входе игрока;
///  - OnPlayerProximity — проигрывание, когда игрок подходит ближе N метров;
///  - Manual            — только вызовом Play();
///  - OnStartDelay      — один раз через заданную задержку после старта.
///
/// Звук: либо набор клипов из массива clips (выбирается случайный), либо
/// встроенный процедурный clip — он генерируется в Awake, чтобы сцена не
/// зависела от внешних аудиофайлов.
/// </summary>
[DisallowMultipleComponent]
[RequireComponent(typeof(AudioSource))]
public class ScarySoundEmitter : MonoBehaviour
{
    /// <summary>
    /// Periodic and OnStartDelay start a coroutine in Start, OnPlayerProximity is checked in
    /// Update, OnPlayerEnterZone relies on OnTriggerEnter, and Manual fires only through external
    /// Play calls.
    /// </summary>
    public enum TriggerMode
    {
        Periodic,
        OnPlayerEnterZone,
        OnPlayerProximity,
        Manual,
        OnStartDelay,
    }

    /// <summary>
    /// Read once in Awake to build the fallback clip, so changing it later at runtime has no
    /// effect.
    /// </summary>
    public enum BuiltinSound
    {
        BranchSnap,    // короткий «хруст + низкий удар»
        Whisper,       // шёпот-маска
        DistantScream, // далёкий писк
    }

    [Header("Когда играет")]
    public TriggerMode triggerMode = TriggerMode.Periodic;

    /// <summary>
    /// Re-arming needs 1.25 times this distance; the default 6 m fires at 6 m or closer and re-arms
    /// beyond 7.5 m.
    /// </summary>
    [Tooltip("Радиус срабатывания для режима OnPlayerProximity (метры).")]
    public float proximityRadius = 6f;

    [Tooltip("Задержка для режима OnStartDelay (секунды).")]
    public float startDelay = 6f;

    /// <summary>
    /// The player is looked up once in Start; if no object has this tag then, proximity mode never
    /// fires.
    /// </summary>
    [Tooltip("Тег игрока.")]
    public string playerTag = "Player";

    [Header("Периодичность (режим Periodic)")]
    [Tooltip("Минимум секунд между проигрываниями.")]
    public float intervalMin = 8f;
    [Tooltip("Максимум секунд между проигрываниями.")]
    public float intervalMax = 18f;

    [Header("Сколько раз")]
    [Tooltip("Максимум проигрываний всего. 0 = бесконечно.")]
    public int maxPlays = 0;

    [Header("Звук")]
    [Tooltip("Свои клипы — выбирается случайный. Если пусто, берётся builtinSound.")]
    public AudioClip[] clips;
    [Tooltip("Встроенный процедурный звук, если список clips пуст.")]
    public BuiltinSound builtinSound = BuiltinSound.BranchSnap;
    [Range(0f, 1f)] public float volume = 0.9f;

    [Header("Событие")]
    [Tooltip("Вызывается в момент проигрывания звука.")]
    public UnityEvent onPlay;

    AudioSource _audio;
    Transform _player;
    int _count;
    AudioClip _proc;
    bool _armed = true; // для режима OnPlayerProximity: чтобы не повторилось каждый кадр

    /// <summary>
    /// Unity calls this in the editor when the component is added or reset, setting up a 3D source
    /// that fades linearly between 2 and 25 m.
    /// </summary>
    void Reset()
    {
        var a = GetComponent<AudioSource>();
        a.playOnAwake = false;
        a.spatialBlend = 1f;
        a.minDistance = 2f;
        a.maxDistance = 25f;
        a.rolloffMode = AudioRolloffMode.Linear;
    }

    void Awake()
    {
        _audio = GetComponent<AudioSource>();
        // Normally RequireComponent guarantees the source; this branch repeats the Reset settings
        // for a source created at runtime.
        if (_audio == null)
        {
            _audio = gameObject.AddComponent<AudioSource>();
            _audio.spatialBlend = 1f;
            _audio.minDistance = 2f;
            _audio.maxDistance = 25f;
            _audio.rolloffMode = AudioRolloffMode.Linear;
        }
        _audio.playOnAwake = false;
        AudioRouter.RouteToSFX(_audio);

        // Each emitter builds its own clip, so two emitters with the same builtinSound get
        // different random noise.
        _proc = BuildProceduralClip(builtinSound);
    }

    void Start()
    {
        var go = GameObject.FindGameObjectWithTag(playerTag);
        if (go != null) _player = go.transform;

        switch (triggerMode)
        {
            case TriggerMode.Periodic:
                StartCoroutine(PeriodicRoutine());
                break;
            case TriggerMode.OnStartDelay:
                StartCoroutine(StartDelayRoutine());
                break;
        }
    }

    void Update()
    {
        if (triggerMode != TriggerMode.OnPlayerProximity) return;
        if (_player == null) return;

        float d = Vector3.Distance(_player.position, transform.position);
        // Hysteresis: between proximityRadius and 1.25 times it, neither branch runs, so a player
        // hovering at the edge cannot re-trigger every frame.
        if (d <= proximityRadius && _armed)
        {
            _armed = false;
            Play();
        }
        else if (d > proximityRadius * 1.25f)
        {
            _armed = true; // даём снова сработать, если игрок отошёл
        }
    }

    /// <summary>
    /// Unity calls this only for trigger colliders with a Rigidbody on one of the two objects.
    /// </summary>
    void OnTriggerEnter(Collider other)
    {
        if (triggerMode != TriggerMode.OnPlayerEnterZone) return;
        if (!other.CompareTag(playerTag)) return;
        Play();
    }

    IEnumerator PeriodicRoutine()
    {
        while (true)
        {
            // WaitForSeconds uses scaled time, so this timer stops while Time.timeScale is 0.
            yield return new WaitForSeconds(Random.Range(intervalMin, intervalMax));
            // The loop ends once Play reports that the maxPlays limit has been reached.
            if (!Play()) yield break;
        }
    }

    IEnumerator StartDelayRoutine()
    {
        // This delay is scaled time too, and the routine plays exactly once.
        yield return new WaitForSeconds(startDelay);
        Play();
    }

    public bool Play()
    {
        // Returns false only when the limit is reached; with maxPlays 3, the fourth call is
        // refused.
        if (maxPlays > 0 && _count >= maxPlays) return false;
        _count++;

        AudioClip clip = PickClip();
        if (clip != null)
        {
            _audio.PlayOneShot(clip, volume);
            onPlay?.Invoke();
        }
        return true;
    }

    AudioClip PickClip()
    {
        if (clips != null && clips.Length > 0)
        {
            var c = clips[Random.Range(0, clips.Length)];
            if (c != null) return c;
        }
        return _proc;
    }

    void OnDrawGizmosSelected()
    {
        if (triggerMode == TriggerMode.OnPlayerProximity)
        {
            Gizmos.color = new Color(0.6f, 0.3f, 1f, 0.9f);
            Gizmos.DrawWireSphere(transform.position, proximityRadius);
        }
    }

    /// <summary>
    /// BranchSnap and any unlisted value fall through to the default branch.
    /// </summary>
    static AudioClip BuildProceduralClip(BuiltinSound kind)
    {
        switch (kind)
        {
            case BuiltinSound.Whisper:        return MakeWhisper();
            case BuiltinSound.DistantScream:  return MakeScream();
            default:                          return MakeBranch();
        }
    }

    static AudioClip ToClip(string name, float[] data, int sr)
    {
        // Builds a mono, non-streamed clip whose length in samples equals data.Length.
        var ac = AudioClip.Create(name, data.Length, 1, sr, false);
        ac.SetData(data, 0);
        return ac;
    }

    static AudioClip MakeBranch()
    {
        const int sr = 44100;
        // At 0.22 s this gives 9702 samples.
        int samples = (int)(sr * 0.22f);
        var data = new float[samples];
        for (int i = 0; i < samples; i++)
        {
            float t = (float)i / sr;
            // The fast decay leaves exp(-7.92), about 0.00036, by the last sample, so the snap
            // dies out within the clip.
            float env = Mathf.Exp(-t * 36f);
            float noise = Random.value * 2f - 1f;
            // The pitch term slides from 190 Hz toward 55 Hz over the clip, giving a falling low
            // thump under the noise.
            float drop = Mathf.Sin(2f * Mathf.PI * Mathf.Lerp(190f, 55f, t / 0.22f) * t);
            data[i] = Mathf.Clamp((noise * 0.7f + drop * 0.5f) * env, -1f, 1f) * 0.9f;
        }
        return ToClip("Scary_Branch", data, sr);
    }

    static AudioClip MakeWhisper()
    {
        const int sr = 44100;
        float dur = 1.8f;
        int samples = (int)(sr * dur);
        var data = new float[samples];
        float prev = 0f;
        for (int i = 0; i < samples; i++)
        {
            float t = (float)i / sr;
            float n = Random.value * 2f - 1f;
            // тупой low—pass, чтобы шёпот был «глиняным»
            prev = Mathf.Lerp(prev, n, 0.07f);
            // The absolute sine gives 3.4 amplitude peaks per second.
            float trem = Mathf.Abs(Mathf.Sin(2f * Mathf.PI * 1.7f * t));
            // Rises over the first 0.25 s and falls over the last third of a second, so the clip
            // starts and ends silently.
            float env = Mathf.Clamp01(t * 4f) * Mathf.Clamp01((dur - t) * 3f);
            data[i] = prev * trem * env * 0.6f;
        }
        return ToClip("Scary_Whisper", data, sr);
    }

    static AudioClip MakeScream()
    {
        const int sr = 44100;
        float dur = 1.35f;
        int samples = (int)(sr * dur);
        var data = new float[samples];
        for (int i = 0; i < samples; i++)
        {
            float t = (float)i / sr;
            // sin(6t) sweeps the base pitch between 420 and 660 Hz about once every 1.05 s.
            float freq = Mathf.Lerp(420f, 660f, Mathf.Sin(t * 6f) * 0.5f + 0.5f);
            // The second partial sits 1.26 times higher, for example at 529.2 Hz when the base is
            // 420 Hz.
            float s = Mathf.Sin(2f * Mathf.PI * freq * t) + Mathf.Sin(2f * Mathf.PI * (freq * 1.26f) * t);
            float n = (Random.value * 2f - 1f) * 0.3f;
            float env = Mathf.Clamp01(t * 8f) * Mathf.Clamp01((dur - t) * 3f);
            // The tones can reach 2 × 0.3 = 0.6 and the noise 0.3, so the peak before the clamp is
            // 0.9, scaled to 0.54 at most.
            data[i] = Mathf.Clamp((s * 0.3f + n) * env, -1f, 1f) * 0.6f;
        }
        return ToClip("Scary_Scream", data, sr);
    }
}
