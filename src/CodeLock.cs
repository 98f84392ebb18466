/*
 * Runs a three-wheel combination lock UI. Interactor calls OpenLock, which shows the panel and
 * disables the player's and camera's scripts. While the panel is open, Update reads keys to pick a
 * wheel and roll its digit, and each roll compares the digits with correctCode. A match colors the
 * digits, plays a sound and shows a hint. Pressing Space then unlocks: ambient loops stop, the
 * chain is handed to physics, the door unlocks, outlines turn off, and the panel closes after a
 * delay. Escape closes the lock without unlocking.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class CodeLock : MonoBehaviour
{
    [Header("Настройки")]
    public string correctCode = "851";

    [Header("Колёсики")]
    public TMP_Text digit1, digit2, digit3;
    /// <summary>
    /// digits[i] is wheel i's value; every change wraps modulo 10, so each stays in 0–9, starting
    /// at 0.
    /// </summary>
    private int[] digits = new int[3];
    /// <summary>
    /// Index of the selected wheel, 0 to 2, where 0 is digit1 (the left wheel).
    /// </summary>
    private int activeWheel = 0;

    [Header("Анимация выделения")]
    public float normalScale = 1f;
    public float activeScale = 1.3f;

    [Header("Подсветка правильного кода")]
    public Color normalColor = Color.white;
    public Color correctColor = new Color(0.4f, 1f, 0.4f);

    public GameObject lockPanel;
    public AudioSource chainFallSfx;
    public AudioSource dripLoop;
    public AudioSource breathingLoop;
    public AudioSource codeCorrectSfx;
    public GameObject chainObject;

    [Header("Управление игроком")]
    public GameObject playerCameraObject;
    public GameObject playerObject;

    [Header("Дверь")]
    public DoorOpen bathroomDoor;

    [Header("Подсказка")]
    public GameObject confirmHint;

    [Header("Аутлайн замка (опционально)")]
    public Outline lockOutline;

    /// <summary>
    /// Once set it is never cleared, so OpenLock and Update both return early for good.
    /// </summary>
    private bool unlocked = false;
    public bool IsUnlocked => unlocked;
    /// <summary>
    /// Set when the digits equal correctCode; it waits for Space and is cleared by the next digit
    /// change.
    /// </summary>
    private bool codeMatched = false;

    void Start()
    {
        UpdateDisplay();

        if (lockPanel) lockPanel.SetActive(false);
        if (confirmHint) confirmHint.SetActive(false);
    }

    void Update()
    {
        // Keys act only while the lock panel is shown and the lock is not yet open.
        if (!lockPanel.activeSelf || unlocked) return;

        // The cursor is re-locked and hidden every frame the panel is open.
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;

        if (codeMatched)
        {
            if (Input.GetKeyDown(KeyCode.Space))
            {
                Unlock();
                return;
            }
            // A digit change withdraws the match, but the same key press still rolls the wheel
            // below, and CheckCode may match again.
            if (AnyDigitInputThisFrame())
            {
                codeMatched = false;
                if (confirmHint) confirmHint.SetActive(false);
                ResetDigitColors();
            }
        }

        if (Input.GetKeyDown(KeyCode.LeftArrow) || Input.GetKeyDown(KeyCode.A))
        {
            // Adding 2 modulo 3 steps left with wrap-around: 0 becomes 2, and 2 becomes 1.
            activeWheel = (activeWheel + 2) % 3;
            UpdateHighlight();
        }
        if (Input.GetKeyDown(KeyCode.RightArrow) || Input.GetKeyDown(KeyCode.D))
        {
            activeWheel = (activeWheel + 1) % 3;
            UpdateHighlight();
        }
        if (Input.GetKeyDown(KeyCode.UpArrow) || Input.GetKeyDown(KeyCode.W))
        {
            digits[activeWheel] = (digits[activeWheel] + 1) % 10;
            UpdateDisplay();
            CheckCode();
        }
        if (Input.GetKeyDown(KeyCode.DownArrow) || Input.GetKeyDown(KeyCode.S))
        {
            // Adding 9 modulo 10 decrements without going negative: 0 becomes 9, and 5 becomes 4.
            digits[activeWheel] = (digits[activeWheel] + 9) % 10;
            UpdateDisplay();
            CheckCode();
        }
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            CloseLock();
        }
    }

    /// <summary>
    /// Only up/down keys count, so moving the selection left or right keeps a match.
    /// </summary>
    bool AnyDigitInputThisFrame()
    {
        return Input.GetKeyDown(KeyCode.UpArrow)
            || Input.GetKeyDown(KeyCode.DownArrow)
            || Input.GetKeyDown(KeyCode.W)
            || Input.GetKeyDown(KeyCode.S);
    }

    public void OpenLock()
    {
        if (unlocked) return;

        lockPanel.SetActive(true);

        // Turning off every MonoBehaviour on these objects stops their movement and look scripts
        // while the lock is open; CloseLock turns them all back on.
        if (playerCameraObject) DisableScripts(playerCameraObject);
        if (playerObject) DisableScripts(playerObject);

        // Каждый раз при входе активная цифра = левая
        activeWheel = 0;
        UpdateHighlight();
    }

    public void CloseLock()
    {
        lockPanel.SetActive(false);
        if (confirmHint) confirmHint.SetActive(false);

        // The cursor is left locked and hidden because control returns to the player.
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;

        if (playerCameraObject) EnableScripts(playerCameraObject);
        if (playerObject) EnableScripts(playerObject);
    }

    void DisableScripts(GameObject go)
    {
        MonoBehaviour[] scripts = go.GetComponents<MonoBehaviour>();
        foreach (MonoBehaviour script in scripts)
            if (script != null) script.enabled = false;
    }

    void EnableScripts(GameObject go)
    {
        MonoBehaviour[] scripts = go.GetComponents<MonoBehaviour>();
        foreach (MonoBehaviour script in scripts)
            if (script != null) script.enabled = true;
    }

    void UpdateDisplay()
    {
        digit1.text = digits[0].ToString();
        digit2.text = digits[1].ToString();
        digit3.text = digits[2].ToString();
    }

    void UpdateHighlight()
    {
        digit1.transform.localScale = Vector3.one * (activeWheel == 0 ? activeScale : normalScale);
        digit2.transform.localScale = Vector3.one * (activeWheel == 1 ? activeScale : normalScale);
        digit3.transform.localScale = Vector3.one * (activeWheel == 2 ? activeScale : normalScale);
    }

    void ResetDigitColors()
    {
        digit1.color = normalColor;
        digit2.color = normalColor;
        digit3.color = normalColor;
    }

    void SetCorrectColors()
    {
        digit1.color = correctColor;
        digit2.color = correctColor;
        digit3.color = correctColor;
    }

    void CheckCode()
    {
        // The leading empty string makes + join text instead of adding numbers: digits 3, 0, 7
        // give "307". correctCode can only match if it is exactly three digit characters.
        string entered = "" + digits[0] + digits[1] + digits[2];
        if (entered == correctCode)
        {
            codeMatched = true;
            SetCorrectColors();
            if (codeCorrectSfx) codeCorrectSfx.Play();
            if (confirmHint) confirmHint.SetActive(true);
        }
    }

    void Unlock()
    {
        unlocked = true;

        // Invoke calls CloseLock by name after 0.8 s; meanwhile Update ignores input because
        // unlocked is already true.
        Invoke("CloseLock", 0.8f);

        if (dripLoop) dripLoop.Stop();
        if (breathingLoop) breathingLoop.Stop();
        if (chainFallSfx) chainFallSfx.Play();

        if (chainObject)
        {
            Rigidbody rb = chainObject.GetComponent<Rigidbody>();
            // Clearing isKinematic hands the chain to the physics simulation, so it can fall.
            if (rb) rb.isKinematic = false;
        }

        if (bathroomDoor) bathroomDoor.Unlock();

        // Выключаем аутлайн — замок разблокирован
        if (lockOutline) lockOutline.enabled = false;
        // Besides the assigned lockOutline, any Outline on this object is also disabled.
        Outline ownOutline = GetComponent<Outline>();
        if (ownOutline) ownOutline.enabled = false;
    }
}
