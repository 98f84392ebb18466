/*
 * Keeps the player's key bindings and mixer volumes in one scene-surviving instance. Input is
 * queried by action name: KeyFor maps the name to a KeyCode and the GetKey methods pass it to the
 * legacy Input API. ApplyAll pushes the three 0..1 volumes into the mixer as decibels, in Start
 * and whenever it is called again.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

/// <summary>
/// Настройки игрока: назначения клавиш и громкость. Lives in the Bootstrap scene.
/// </summary>
public class SettingsManager : MonoBehaviour
{
    public static SettingsManager Instance { get; private set; }

    [System.Serializable]
    public class KeyBinding
    {
        public string action;
        public KeyCode key;
    }

    [Header("Клавиши")]
    public List<KeyBinding> bindings = new()
    {
        new KeyBinding { action = "MoveForward",  key = KeyCode.W },
        new KeyBinding { action = "MoveBackward", key = KeyCode.S },
        new KeyBinding { action = "MoveLeft",     key = KeyCode.A },
        new KeyBinding { action = "MoveRight",    key = KeyCode.D },
        new KeyBinding { action = "Interact",     key = KeyCode.E },
    };

    [Header("Громкость")]
    public AudioMixer mixer;
    [Range(0f, 1f)] public float masterVolume = 1f;
    [Range(0f, 1f)] public float sfxVolume = 1f;
    [Range(0f, 1f)] public float ambienceVolume = 1f;
    [Tooltip("Exposed-параметры микшера (дБ)")]
    public string masterParam = "MasterVolume";
    public string sfxParam = "SFXVolume";
    public string ambienceParam = "AmbienceVolume";

    void Awake()
    {
        // A later copy destroys itself and the first instance stays.
        if (Instance != null && Instance != this) { Destroy(gameObject); return; }
        Instance = this;
        DontDestroyOnLoad(gameObject);
    }

    void Start() => ApplyAll();

    KeyCode KeyFor(string action)
    {
        // The first binding with the action wins if names repeat.
        foreach (var b in bindings)
            if (b.action == action) return b.key;
        return KeyCode.None;
    }

    /// <summary>An unknown action is never pressed.</summary>
    public bool GetKeyHeld(string action)
    {
        KeyCode key = KeyFor(action);
        return key != KeyCode.None && Input.GetKey(key);
    }

    public bool GetKeyDown(string action)
    {
        KeyCode key = KeyFor(action);
        return key != KeyCode.None && Input.GetKeyDown(key);
    }

    /// <summary>Sets the volume settings (0..1) on the mixer's exposed parameters in dB.</summary>
    public void ApplyAll()
    {
        if (mixer == null) return;
        mixer.SetFloat(masterParam, ToDb(masterVolume));
        mixer.SetFloat(sfxParam, ToDb(sfxVolume));
        mixer.SetFloat(ambienceParam, ToDb(ambienceVolume));
    }

    /// <summary>
    /// Example: 1 gives 0 dB, 0.5 gives about -6 dB, and 0.0001 or less floors at -80 dB, which
    /// 20·log10 also gives at 0.0001, so the curve has no jump.
    /// </summary>
    static float ToDb(float volume) => volume > 0.0001f ? 20f * Mathf.Log10(volume) : -80f;
}
