/*
 * Runs a repeat-the-pattern puzzle. The first time the player comes within activationRange, it
 * flashes a random button sequence with tones, then waits for the player to aim at buttons and
 * press them in the same order. State moves Idle, Showing, WaitingInput; a wrong press blinks the
 * buttons in errorColor and replays the pattern, and the replay key shows it again on demand.
 * Completing the sequence sets Solved, lights the buttons in solvedColor, plays a rising four-note
 * clip and fires onSolved. Start builds per-button material, light, scale and tone arrays that
 * later methods index by button number.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Головоломка-повторялка: кнопки на пластине, игрок должен нажать
/// случайный узор в той же последовательности. Ошибка → узор показывается
/// заново. Узор показывается, когда игрок подходит ближе activationRange.
///
/// Кнопки: у каждой — своё тело с Collider и Renderer (Renderer ищется в
/// дочерних объектах). При решении вызывается onSolved (открыть дверь и т.п.).
/// </summary>
[DisallowMultipleComponent]
public class SequencePuzzle : MonoBehaviour
{
    [Header("Геймплей")]
    [Tooltip("Длина последовательности, которую нужно повторить.")]
    public int sequenceLength = 4;

    [Tooltip("Дистанция, на которой головоломка активируется и показывает узор.")]
    public float activationRange = 6f;

    [Tooltip("Дальность луча взаимодействия с кнопкой.")]
    public float interactDistance = 4.5f;

    [Tooltip("Клавиша «повторить показ». Само взаимодействие (нажать кнопку) " +
             "берётся из настроек игры — действие «Interact».")]
    public KeyCode replayKey = KeyCode.R;

    [Header("Кнопки (у каждой должен быть Renderer и Collider)")]
    public Transform[] buttons;

    [Header("Тайминги")]
    public float flashOnTime = 0.45f;
    public float flashGapTime = 0.22f;
    public float startDelay = 0.9f;

    /// <summary>
    /// ColorOf wraps indices around this palette: with the five default colours, button 5 reuses
    /// colour 0 and button 6 colour 1.
    /// </summary>
    [Header("Цвета")]
    public Color[] palette = {
        new Color(1f, 0.25f, 0.25f),
        new Color(0.3f, 1f, 0.35f),
        new Color(0.35f, 0.55f, 1f),
        new Color(1f, 0.85f, 0.2f),
        new Color(0.85f, 0.3f, 1f)
    };
    public Color errorColor = new Color(1f, 0.1f, 0.05f);
    public Color solvedColor = new Color(0.2f, 1f, 0.4f);

    [Header("Событие при решении")]
    public UnityEvent onSolved;

    enum State { Idle, Showing, WaitingInput, Solved }
    State _state = State.Idle;
    int[] _sequence;
    int _inputIndex;
    bool _shownOnce;
    int _hovered = -1;

    Material[] _mats;
    Light[] _lights;
    Vector3[] _baseScales;
    AudioSource _audio;
    AudioClip[] _tones;
    AudioClip _errorTone, _solveTone;

    Transform _player;
    int _rayMask;

    void Start()
    {
        // With fewer than two buttons the component disables itself, so Update never runs.
        if (buttons == null || buttons.Length < 2)
        {
            Debug.LogError("SequencePuzzle: нужно минимум 2 кнопки. Головоломка отключена.");
            enabled = false;
            return;
        }

        // Материалы кнопок — свои экземпляры, эмиссия задаётся вручную.
        _mats = new Material[buttons.Length];
        _lights = new Light[buttons.Length];
        _baseScales = new Vector3[buttons.Length];
        _tones = new AudioClip[buttons.Length];
        for (int i = 0; i < buttons.Length; i++)
        {
            Renderer r = buttons[i] != null ? buttons[i].GetComponentInChildren<Renderer>() : null;
            if (r != null)
            {
                _mats[i] = r.material; // .material = инстанс, sharedMaterial не трогаем
            }
            // Base scales are stored so each flash returns the button to its original size, even
            // when two flashes on it overlap.
            _baseScales[i] = buttons[i] != null ? buttons[i].localScale : Vector3.one;
            // An empty slot gets no light or tone: the pattern never uses it.
            if (buttons[i] == null) continue;

            // Точечный свет-индикатор над кнопкой.
            Light l = buttons[i].GetComponentInChildren<Light>();
            // A button without a child Light gets a shadowless point light 0.6 units above it.
            if (l == null)
            {
                var go = new GameObject("ButtonLight");
                go.transform.SetParent(buttons[i], false);
                go.transform.localPosition = Vector3.up * 0.6f;
                l = go.AddComponent<Light>();
                l.type = LightType.Point;
                l.range = 4.5f;
                l.shadows = LightShadows.None;
            }
            _lights[i] = l;

            // Each button's tone is 1.0595 squared, about 1.1225, times the previous one: button 0
            // gets 294 Hz, button 1 about 330 Hz and button 2 about 370 Hz.
            _tones[i] = MakeTone(294f * Mathf.Pow(1.0595f, i * 2));
        }
        _errorTone = MakeTone(65f, 0.65f, harsh: true);
        _solveTone = MakeChord();

        _audio = gameObject.AddComponent<AudioSource>();
        _audio.playOnAwake = false;
        _audio.spatialBlend = 0f;
        AudioRouter.RouteToSFX(_audio);

        // The pattern is kept between 2 and 16 steps, e.g. 1 becomes 2 and 20 becomes 16, and the
        // array is sized after the clamp.
        sequenceLength = Mathf.Clamp(sequenceLength, 2, 16);
        _sequence = new int[sequenceLength];
        for (int i = 0; i < sequenceLength; i++)
        {
            // Values may repeat, so the same button can appear several times in a row. Every index
            // is below buttons.Length, which keeps _tones and ColorOf lookups in range. Empty slots
            // are drawn again, so every step can be pressed.
            do _sequence[i] = Random.Range(0, buttons.Length);
            while (buttons[_sequence[i]] == null && System.Array.Exists(buttons, b => b != null));
        }

        GameObject playerGo = GameObject.FindGameObjectWithTag("Player");
        // Without a Player-tagged object, the main camera's position is used. With neither,
        // PlayerInRange stays false and the pattern is never shown.
        _player = playerGo != null ? playerGo.transform
                : Camera.main != null ? Camera.main.transform : null;
        // The ray skips the Player layer, so the player's own collider does not block aim at a
        // button.
        _rayMask = ~LayerMask.GetMask("Player");

        for (int i = 0; i < buttons.Length; i++) SetButtonLit(i, false, ColorOf(i));
    }

    void Update()
    {
        // A time scale of zero stops input and the first show while time is halted.
        if (Time.timeScale == 0f) return;
        if (_state == State.Solved) return;

        // _shownOnce limits the automatic show to one time; later shows come from the replay key
        // or a wrong press.
        if (_state == State.Idle && !_shownOnce && PlayerInRange())
        {
            _shownOnce = true;
            StartCoroutine(ShowSequence());
            return;
        }

        if (_state == State.WaitingInput)
        {
            HandleHover();
            if (Input.GetKeyDown(replayKey))
            {
                StartCoroutine(ShowSequence());
                return;
            }
            // Either the Interact action or the left mouse button presses the aimed button.
            if (_hovered >= 0 && (InteractDown() || Input.GetMouseButtonDown(0)))
            {
                PressButton(_hovered);
            }
        }
    }

    bool InteractDown()
    {
        var sm = SettingsManager.Instance;
        return sm != null ? sm.GetKeyDown("Interact") : Input.GetKeyDown(KeyCode.E);
    }

    bool PlayerInRange()
    {
        return _player != null && Vector3.Distance(_player.position, transform.position) <= activationRange;
    }

    // --- Наведение и нажатие (луч из центра экрана, как у рычага/кармана) ---

    void HandleHover()
    {
        Camera cam = Camera.main;
        int newHover = -1;
        if (cam != null &&
            Physics.Raycast(cam.transform.position, cam.transform.forward,
                            out RaycastHit hit, interactDistance, _rayMask))
        {
            for (int i = 0; i < buttons.Length; i++)
            {
                if (buttons[i] == null) continue;
                // Only the first collider on the ray is tested. A hit on a button or any of its
                // children selects that button, and the lowest matching index wins.
                if (hit.transform == buttons[i] || hit.transform.IsChildOf(buttons[i]))
                {
                    newHover = i;
                    break;
                }
            }
        }

        // Materials change only when the hovered index changes: the old button returns to its dim
        // look and the new one gets the hover look.
        if (newHover == _hovered) return;

        if (_hovered >= 0) SetButtonLit(_hovered, false, ColorOf(_hovered));
        _hovered = newHover;
        if (_hovered >= 0) SetButtonHover(_hovered);
    }

    void ClearHover()
    {
        if (_hovered >= 0) SetButtonLit(_hovered, false, ColorOf(_hovered));
        _hovered = -1;
    }

    void PressButton(int index)
    {
        // _inputIndex counts correct presses in this attempt. With sequence {2, 0, 2, 1}, pressing
        // 2 then 0 leaves it at 2; pressing 1 next starts WrongAnswer, which resets it to 0.
        if (index == _sequence[_inputIndex])
        {
            _inputIndex++;
            StartCoroutine(FlashButton(index, ColorOf(index), _tones[index]));
            if (_inputIndex >= _sequence.Length)
            {
                // The final flash starts before Solve relights every button in solvedColor in the
                // same frame. When the flash ends it only restores the scale, because the state is
                // then Solved.
                Solve();
            }
        }
        else
        {
            StartCoroutine(WrongAnswer());
        }
    }

    // --- Показ узора ---

    IEnumerator ShowSequence()
    {
        // Showing blocks input in Update, and resetting _inputIndex makes the player start from
        // the first step after any show.
        _state = State.Showing;
        _inputIndex = 0;
        ClearHover();

        for (int i = 0; i < buttons.Length; i++) SetButtonLit(i, false, ColorOf(i));
        // With the defaults, four steps take 0.9 + 4 × (0.45 + 0.22) = 3.58 s before input opens.
        yield return new WaitForSeconds(startDelay);

        foreach (int b in _sequence)
        {
            yield return FlashButton(b, ColorOf(b), _tones[b]);
            yield return new WaitForSeconds(flashGapTime);
        }

        _state = State.WaitingInput;
    }

    IEnumerator FlashButton(int index, Color color, AudioClip tone)
    {
        SetButtonLit(index, true, color);
        if (tone != null) _audio.PlayOneShot(tone);

        Transform t = buttons[index];
        Vector3 baseScale = _baseScales[index];
        t.localScale = baseScale * 1.12f;

        yield return new WaitForSeconds(flashOnTime);

        t.localScale = baseScale;
        if (_state != State.Solved)
            SetButtonLit(index, false, ColorOf(index));
    }

    IEnumerator WrongAnswer()
    {
        _state = State.Showing;
        _inputIndex = 0;
        ClearHover();

        if (_errorTone != null) _audio.PlayOneShot(_errorTone);

        // Three on-and-off blinks of 0.13 s per half take 0.78 s, followed by 0.35 s before the
        // replay.
        for (int pass = 0; pass < 3; pass++)
        {
            for (int i = 0; i < buttons.Length; i++) SetButtonLit(i, true, errorColor);
            yield return new WaitForSeconds(0.13f);
            for (int i = 0; i < buttons.Length; i++) SetButtonLit(i, false, ColorOf(i));
            yield return new WaitForSeconds(0.13f);
        }

        yield return new WaitForSeconds(0.35f);
        // The pattern is replayed through a nested yield, so WaitingInput is restored only after
        // the full show has finished.
        yield return ShowSequence();
    }

    void Solve()
    {
        _state = State.Solved;
        ClearHover();
        if (_solveTone != null) _audio.PlayOneShot(_solveTone);
        for (int i = 0; i < buttons.Length; i++) SetButtonLit(i, true, solvedColor);
        Debug.Log("SequencePuzzle: решено!");
        onSolved?.Invoke();
    }

    // --- Вид кнопок ---

    Color ColorOf(int index) => palette[index % palette.Length];

    void SetButtonLit(int index, bool on, Color color)
    {
        // An unlit button shows its colour at 22% with no emission and its light off. A lit one
        // shows full colour, emission at 1.7 times the colour and a light at intensity 3.8.
        Material m = _mats[index];
        if (m != null)
        {
            m.color = on ? color : color * 0.22f;
            SetEmission(m, on ? color * 1.7f : Color.black);
        }

        Light l = _lights[index];
        if (l != null)
        {
            l.color = color;
            l.intensity = on ? 3.8f : 0f;
            l.enabled = on;
        }
    }

    void SetButtonHover(int index)
    {
        // The hover look is a half-bright base with faint emission and leaves the light as it was.
        Material m = _mats[index];
        if (m != null)
        {
            m.color = ColorOf(index) * 0.5f;
            SetEmission(m, ColorOf(index) * 0.45f);
        }
    }

    static void SetEmission(Material m, Color c)
    {
        // The emission keyword is enabled only for a non-black colour, so dim states turn emission
        // off entirely. The None flag keeps emission out of global illumination.
        if (m == null || !m.HasProperty("_EmissionColor")) return;
        m.SetColor("_EmissionColor", c);
        if (c.maxColorComponent > 0.001f) m.EnableKeyword("_EMISSION");
        else m.DisableKeyword("_EMISSION");
        m.globalIlluminationFlags = MaterialGlobalIlluminationFlags.None;
    }

    // --- Процедурные звуки: мягкие тона и резкий сигнал ошибки ---

    static AudioClip MakeTone(float freq, float dur = 0.42f, bool harsh = false)
    {
        const int sr = 44100;
        // Max(1) keeps at least one sample for very short durations; the default 0.42 s gives
        // 18522 samples at 44100 Hz.
        int samples = Mathf.Max(1, (int)(sr * dur));
        var data = new float[samples];
        for (int i = 0; i < samples; i++)
        {
            float t = i / (float)sr;
            // The envelope rises over the first 1/45 s (about 22 ms) and falls over the last 1/7 s
            // (about 143 ms), so the clip starts and ends at zero.
            float env = Mathf.Clamp01(t * 45f) * Mathf.Clamp01((dur - t) * 7f);
            float s;
            if (harsh)
            {
                // Harsh mode sums two square waves at freq and 1.5 × freq. Soft mode is a sine
                // plus a 30% sine at twice the frequency, halved.
                s = Mathf.Sign(Mathf.Sin(2f * Mathf.PI * freq * t)) * 0.5f
                  + Mathf.Sign(Mathf.Sin(2f * Mathf.PI * freq * 1.5f * t)) * 0.3f;
            }
            else
            {
                s = (Mathf.Sin(2f * Mathf.PI * freq * t) + 0.3f * Mathf.Sin(2f * Mathf.PI * freq * 2f * t)) * 0.5f;
            }
            // The 0.55 gain keeps peaks at most about 0.36 for soft tones and 0.44 for harsh ones.
            data[i] = s * env * 0.55f;
        }
        var clip = AudioClip.Create("seqTone", samples, 1, sr, false);
        clip.SetData(data, 0);
        return clip;
    }

    static AudioClip MakeChord()
    {
        const int sr = 44100;
        float[] freqs = { 392f, 494f, 587f, 784f };
        const float dur = 1.0f;
        int samples = (int)(sr * dur);
        var data = new float[samples];
        for (int i = 0; i < samples; i++)
        {
            float t = i / (float)sr;
            // The four frequencies play in turn, a quarter second each; t = 0.3 s gives index 1,
            // and the clamp keeps the index inside the array.
            int f = Mathf.Clamp((int)(t / (dur / freqs.Length)), 0, freqs.Length - 1);
            float env = Mathf.Clamp01(t * 30f) * Mathf.Clamp01((dur - t) * 4f);
            data[i] = Mathf.Sin(2f * Mathf.PI * freqs[f] * t) * 0.4f * env;
        }
        var clip = AudioClip.Create("seqChord", samples, 1, sr, false);
        clip.SetData(data, 0);
        return clip;
    }
}
