/*
 * Tracks a stamina value that drains while running and regenerates otherwise. It draws the value
 * as two fills spreading out from the centre, inside a canvas group that fades in while stamina is
 * in use. PlayerMovement calls UpdateStamina once per frame and reads CanRun to decide whether to
 * run.
 */
using UnityEngine;

public class StaminaBar : MonoBehaviour
{
    [Header("Настройки стамины")]
    public float maxStamina = 100f;
    public float drainSpeed = 20f;
    public float regenSpeed = 10f;
    public float exhaustedCooldown = 2f;

    [Header("UI")]
    public RectTransform fillLeft;
    public RectTransform fillRight;
    public CanvasGroup barGroup;

    private float stamina;
    /// <summary>
    /// Set when stamina reaches zero. It blocks running until the cooldown ends, even though
    /// stamina is already refilling.
    /// </summary>
    private bool isExhausted;
    private float exhaustedTimer;

    private float targetAlpha;
    private float currentAlpha;

    public bool CanRun => !isExhausted && stamina > 0f;

    void Start()
    {
        stamina = maxStamina;
        if (barGroup) barGroup.alpha = 0f;
    }

    public void UpdateStamina(bool isRunning)
    {
        // With the defaults, a drain of 20/s empties 100 stamina in 5 s and a regen of 10/s
        // refills it in 10 s.
        if (isRunning && CanRun)
        {
            stamina -= drainSpeed * Time.deltaTime;

            if (stamina <= 0f)
            {
                stamina = 0f;
                isExhausted = true;
                exhaustedTimer = exhaustedCooldown;
            }

            targetAlpha = 1f;
        }
        else
        {
            stamina += regenSpeed * Time.deltaTime;

            if (stamina >= maxStamina)
                stamina = maxStamina;

            if (isExhausted)
            {
                exhaustedTimer -= Time.deltaTime;

                // The flag clears at 0.1 s rather than 0, so the default 2 s cooldown lasts about
                // 1.9 s.
                if (exhaustedTimer <= 0.1f)
                    isExhausted = false;

                targetAlpha = 1f;
            }
            else
            {
                // The bar hides only when stamina is full and the player is not exhausted.
                targetAlpha = stamina >= maxStamina ? 0f : 1f;
            }
        }

        UpdateUI();
        FadeBar();
    }

    void UpdateUI()
    {
        float percent = stamina / maxStamina;

        if (fillLeft)
        {
            // With percent 0.5, the left fill spans anchors 0.25..0.5 and the right fill
            // 0.5..0.75, so both halves grow outward from the centre.
            fillLeft.anchorMin = new Vector2(0.5f - percent * 0.5f, 0f);
            fillLeft.anchorMax = new Vector2(0.5f, 1f);
        }

        if (fillRight)
        {
            fillRight.anchorMin = new Vector2(0.5f, 0f);
            fillRight.anchorMax = new Vector2(0.5f + percent * 0.5f, 1f);
        }
    }

    void FadeBar()
    {
        // Alpha closes a fraction of the remaining gap each frame, at a rate of 5 per second.
        currentAlpha = Mathf.Lerp(currentAlpha, targetAlpha, Time.deltaTime * 5f);

        if (barGroup)
            barGroup.alpha = currentAlpha;
    }
}
