/*
 * Feeds the Animator from held movement keys each frame: direction axes with damping, a run flag
 * from Left Shift, and the grounded state of the movement object's CharacterController. While
 * movement is disabled all inputs read as zero and running as false, so the blend eases back to
 * idle.
 */
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class PlayerAnimator : MonoBehaviour
{
    [Header("Ссылки")]
    public PlayerMovement movement;

    [Header("Сглаживание")]
    public float dampTime = 0.1f;

    private Animator animator;
    private CharacterController controller;

    // Кэшируем хэши параметров — не парсим строки каждый кадр
    private static readonly int SpeedX = Animator.StringToHash("speedX");
    private static readonly int SpeedZ = Animator.StringToHash("speedZ");
    private static readonly int IsRunning = Animator.StringToHash("isRunning");
    private static readonly int IsGrounded = Animator.StringToHash("isGrounded");

    void Start()
    {
        animator = GetComponent<Animator>();
        // The CharacterController comes from the movement object, not from this one.
        controller = movement.GetComponent<CharacterController>();
    }

    void Update()
    {
        // Уважаем паузу: при Time.timeScale = 0 анимация не обновляется.
        if (Time.timeScale == 0f) return;

        float x = 0f, z = 0f;
        bool running = false;

        if (movement.canMove)
        {
            SettingsManager settings = SettingsManager.Instance;

            // Later checks override earlier ones: holding MoveLeft and MoveRight gives x = 1, and
            // MoveBackward with MoveForward gives z = 1.
            if (settings.GetKeyHeld("MoveLeft")) x = -1f;
            if (settings.GetKeyHeld("MoveRight")) x = 1f;
            if (settings.GetKeyHeld("MoveBackward")) z = -1f;
            if (settings.GetKeyHeld("MoveForward")) z = 1f;

            running = Input.GetKey(KeyCode.LeftShift);
        }

        // The damped overload moves the parameter toward its target over about dampTime seconds
        // instead of jumping.
        animator.SetFloat(SpeedX, x, dampTime, Time.deltaTime);
        animator.SetFloat(SpeedZ, z, dampTime, Time.deltaTime);
        animator.SetBool(IsRunning, running);
        animator.SetBool(IsGrounded, controller.isGrounded);
    }
}
