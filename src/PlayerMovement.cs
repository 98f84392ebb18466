/*
 * Moves a first-person player with a CharacterController using rebindable movement keys, running
 * on Left Shift, gravity, timed footsteps and an optional looping breathing sound. Each frame,
 * Update reads input, lets StaminaBar decide whether running is allowed, moves horizontally and
 * then vertically, and drives footsteps and breathing from the resulting moving and running state.
 * canMove, which other components such as BoxPuzzle clear, freezes all of this and sends breathing
 * toward silence. A pose saved in PlayerPrefs under the scene name is applied once in Start.
 */
using UnityEngine;

[RequireComponent(typeof(CharacterController))]
public class PlayerMovement : MonoBehaviour
{
    [Header("Скорости")]
    public float walkSpeed = 3f;
    public float runSpeed = 7f;

    [Header("Гравитация и прыжок")]
    public float gravity = -9.81f;
    public float jumpHeight = 1.5f;
    /// <summary>
    /// When other scripts clear this, Update skips both movement and gravity entirely.
    /// </summary>
    public bool canMove = true;

    [Header("Шаги")]
    public float stepInterval = 0.5f;
    public float runStepInterval = 0.3f;

    [Header("Дыхание при беге")]
    [Tooltip("Включить/выключить звук дыхания во время бега. Можно выключить если не понадобится.")]
    public bool breathingEnabled;

    [Tooltip("Отдельный AudioSource для дыхания. Loop=true, PlayOnAwake=false, желательно 2D (spatialBlend=0).")]
    public AudioSource breathingAudioSource;
    [Tooltip("Зацикленный клип дыхания (выдох-вдох). Подбирается под темп бега.")]
    public AudioClip breathingClip;

    private CharacterController controller;
    private Vector3 velocity;
    private StaminaBar staminaBar;
    private FootstepSystem footstepSystem;

    private float stepTimer;

    /// <summary>
    /// Seconds of continuous running, used to delay the start of breathing.
    /// </summary>
    private float _runTime;       
    /// <summary>
    /// Seconds of breathing left after a run ends. Every running frame resets it to
    /// breathingTailTime.
    /// </summary>
    private float _breathTailLeft; 
    private float _currentBreathVol;

    void Start()
    {
        controller = GetComponent<CharacterController>();
        staminaBar = GetComponent<StaminaBar>();
        footstepSystem = GetComponent<FootstepSystem>();

        // Поза, сохранённая переходом при уходе из этой сцены (_ry уже развёрнут на 180°).
        // CharacterController перезаписывает прямую смену позиции, поэтому на время он выключен.
        string scene = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
        if (PlayerPrefs.HasKey(scene + "_px"))
        {
            controller.enabled = false;
            transform.SetPositionAndRotation(new Vector3(PlayerPrefs.GetFloat(scene + "_px"),
                PlayerPrefs.GetFloat(scene + "_py"), PlayerPrefs.GetFloat(scene + "_pz")),
                Quaternion.Euler(0f, PlayerPrefs.GetFloat(scene + "_ry"), 0f));
            controller.enabled = true;
        }

        // The source is set up only when breathing is enabled. Playback itself starts in
        // UpdateBreathing once the volume rises.
        if (breathingEnabled && breathingAudioSource != null)
        {
            breathingAudioSource.loop = true;
            breathingAudioSource.playOnAwake = false;
            breathingAudioSource.volume = 0f;
            if (breathingClip != null)
                breathingAudioSource.clip = breathingClip;
        }
    }

    void Update()
    {
        // When timeScale is 0, deltaTime is also 0, so the breathing volume and tail stay frozen
        // until the game resumes instead of fading.
        if (!canMove || Time.timeScale == 0)
        {
            UpdateBreathing(false, false);
            return;
        }

        SettingsManager s = SettingsManager.Instance;

        bool grounded = controller.isGrounded;
        if (grounded && velocity.y < 0)
        {
            // A small downward speed, rather than zero, keeps the controller pressed into the
            // ground so isGrounded stays true on the next Move.
            velocity.y = -2f;
        }

        float moveHorizontal = 0f;
        float moveVertical = 0f;
        // If opposite keys are held together, the later check wins: right beats left and forward
        // beats backward.
        if (s.GetKeyHeld("MoveLeft"))
        {
            moveHorizontal = -1f;
        }
        if (s.GetKeyHeld("MoveRight"))
        {
            moveHorizontal = 1f;
        }
        if (s.GetKeyHeld("MoveBackward"))
        {
            moveVertical = -1f;
        }
        if (s.GetKeyHeld("MoveForward"))
        {
            moveVertical = 1f;
        }

        bool runPressed = Input.GetKey(KeyCode.LeftShift);
        if (staminaBar != null)
        {
            // Stamina is updated from the Shift key alone before running is decided, so CanRun
            // already reflects this frame's drain.
            staminaBar.UpdateStamina(runPressed);
        }

        bool isMoving = moveHorizontal != 0f || moveVertical != 0f;
        // Running needs all three: Shift held, some movement input, and stamina that allows it (or
        // no StaminaBar at all).
        bool actuallyRunning = runPressed && isMoving && (staminaBar == null || staminaBar.CanRun);

        Vector3 move = transform.right * moveHorizontal + transform.forward * moveVertical;
        
        float currentSpeed = actuallyRunning ? runSpeed : walkSpeed;
        
        controller.Move(move * currentSpeed * Time.deltaTime);

        if (isMoving && grounded)
        {
            stepTimer -= Time.deltaTime;

            // The timer counts down only while moving on the ground. With the defaults, walking
            // plays a footstep every 0.5 s and running every 0.3 s.
            if (stepTimer <= 0f)
            {
                if (footstepSystem != null)
                    footstepSystem.Footstep(actuallyRunning);

                stepTimer = actuallyRunning ? runStepInterval : stepInterval;
            }
        }
        else
        {
            // Setting the timer to zero makes the first step sound play as soon as movement
            // resumes.
            stepTimer = 0f;

            if (footstepSystem != null)
                footstepSystem.StopFootstep();
        }
        
        UpdateBreathing(actuallyRunning, isMoving);

        // Gravity builds up in velocity.y across frames and is applied in a second Move, separate
        // from horizontal movement.
        velocity.y += gravity * Time.deltaTime;
        controller.Move(velocity * Time.deltaTime);
    }

    private void UpdateBreathing(bool isRunning, bool isMoving)
    {
        if (!breathingEnabled || breathingAudioSource == null || breathingClip == null)
        {
            // Stops the source only if it is playing the breathing clip, leaving any other clip
            // alone, and then clears all breathing state.
            if (breathingEnabled && breathingAudioSource != null
                && breathingAudioSource.isPlaying
                && breathingAudioSource.clip == breathingClip)
            {
                breathingAudioSource.Stop();
            }
            _runTime = 0f;
            _breathTailLeft = 0f;
            _currentBreathVol = 0f;
            return;
        }

        if (isRunning)
        {
            _runTime += Time.deltaTime;
            _breathTailLeft = breathingTailTime;
        }
        else
        {
            _runTime = 0f;
            if (_breathTailLeft > 0f)
                _breathTailLeft -= Time.deltaTime;
        }

        float targetVol;
        // With the defaults, after 1.2 s of running the target is 0.7. Once running stops with
        // 1.25 s of the 2.5 s tail left, the target is 0.7 × 0.5 = 0.35, and it falls linearly to
        // 0.
        if (isRunning && _runTime >= breathingStartDelay)
            targetVol = breathingMaxVolume;
        else if (!isRunning && _breathTailLeft > 0f)
            targetVol = breathingMaxVolume * Mathf.Clamp01(_breathTailLeft / breathingTailTime);
        else
            targetVol = 0f;

        // Volume moves toward the target at a fixed rate, so with speed 1.2 it rises from 0 to 0.7
        // in about 0.58 s.
        _currentBreathVol = Mathf.MoveTowards(_currentBreathVol, targetVol, breathingFadeSpeed * Time.deltaTime);

        breathingAudioSource.volume = _currentBreathVol;

        // Playback starts and stops at a near-zero threshold so a silent source is not left
        // playing.
        if (_currentBreathVol > 0.001f)
        {
            if (!breathingAudioSource.isPlaying)
            {
                if (breathingAudioSource.clip != breathingClip)
                    breathingAudioSource.clip = breathingClip;
                breathingAudioSource.Play();
            }
        }
        else
        {
            if (breathingAudioSource.isPlaying)
                breathingAudioSource.Stop();
        }
    }

    [Range(0f, 1f)]
    [Tooltip("Максимальная громкость дыхания на бегу.")]
    public float breathingMaxVolume = 0.7f;
    [Tooltip("Сколько секунд нужно бежать, прежде чем дыхание начнёт нарастать.")]
    public float breathingStartDelay = 1.2f;
    [Tooltip("Скорость нарастания/затухания громкости (в единицах громкости в секунду).")]
    public float breathingFadeSpeed = 1.2f;
    [Tooltip("Сколько секунд дыхание звучит после прекращения бега (медленное затухание).")]
    public float breathingTailTime = 2.5f;
}
