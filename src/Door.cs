/*
 * Teleports the object tagged Player to destination when the player is inside this object's
 * trigger and presses the Interact action. The jump is hidden behind a full-screen black fade.
 * Start caches the player, adds a 2D audio source and builds an overlay canvas holding a
 * transparent image. The trigger callbacks keep _inRange current, Update starts TeleportRoutine on
 * a press, and _busy blocks further presses until the routine ends. playSoundBeforeTeleport
 * chooses whether the sound plays before the fade-out or right after the move.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class Door : MonoBehaviour
{
    [Header("Teleport")]
    public Transform destination;

    [Header("Fade")]
    public float fadeDuration = 0.5f;

    [Header("Sound")]
    public AudioClip teleportSound;
    [Range(0f, 1f)] public float soundVolume = 1f;
    public bool playSoundBeforeTeleport = true;

    Transform _player;
    CharacterController _cc;
    Image _fadeImage;
    bool _busy;
    bool _inRange;
    AudioSource _audioSource;

    void Start()
    {
        // The player is looked up once; its CharacterController may be absent, which the teleport
        // step checks before use.
        _player = GameObject.FindWithTag("Player").transform;
        _cc = _player.GetComponent<CharacterController>();

        _audioSource = gameObject.AddComponent<AudioSource>();
        _audioSource.playOnAwake = false;
        _audioSource.spatialBlend = 0f;
        _audioSource.volume = soundVolume;
        AudioRouter.RouteToSFX(_audioSource);

        GameObject canvasGO = new GameObject("FadeCanvas");
        Canvas canvas = canvasGO.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        canvas.sortingOrder = 999;
        // The fade canvas survives scene loads until its Door is destroyed. Every Door creates its
        // own canvas.
        DontDestroyOnLoad(canvasGO);

        GameObject imgGO = new GameObject("FadeImage");
        _fadeImage = imgGO.AddComponent<Image>();
        imgGO.transform.SetParent(canvasGO.transform, false);
        _fadeImage.color = new Color(0, 0, 0, 0);

        // Anchors spanning 0 to 1 with zero offsets stretch the image over the whole screen.
        RectTransform rt = _fadeImage.rectTransform;
        rt.anchorMin = Vector2.zero;
        rt.anchorMax = Vector2.one;
        rt.offsetMin = Vector2.zero;
        rt.offsetMax = Vector2.zero;
    }

    void OnDestroy()
    {
        // The canvas is a separate root object, so it is removed through the image's parent.
        if (_fadeImage != null) Destroy(_fadeImage.transform.parent.gameObject);
    }

    void Update()
    {
        if (_busy || !_inRange) return;

        bool pressed = SettingsManager.Instance.GetKeyDown("Interact");
        if (pressed)
            StartCoroutine(TeleportRoutine());
    }

    void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            _inRange = true;
            Debug.Log("ENTER");
        }
    }
    void OnTriggerExit(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            _inRange = false;
        }
    }

    /// <summary>
    /// With fadeDuration 0.5 the routine runs about 0.5 + 0.1 + 0.5 + 0.5 = 1.6 s before _busy
    /// clears.
    /// </summary>
    IEnumerator TeleportRoutine()
    {
        _busy = true;
        // Only OnTriggerEnter sets _inRange again, so clearing it here means another teleport
        // needs a fresh entry into the trigger.
        _inRange = false;

        if (playSoundBeforeTeleport)
            PlayTeleportSound();

        yield return StartCoroutine(Fade(0f, 1f));

        // An enabled CharacterController can override a direct position change, so it is switched
        // off around the move.
        if (_cc) _cc.enabled = false;
        _player.position = destination.position;
        if (_cc) _cc.enabled = true;

        if (!playSoundBeforeTeleport)
            PlayTeleportSound();

        yield return new WaitForSeconds(0.1f);

        yield return StartCoroutine(Fade(1f, 0f));
        yield return new WaitForSeconds(0.5f);
        _busy = false;
    }

    void PlayTeleportSound()
    {
        if (teleportSound == null || _audioSource == null) return;
        _audioSource.volume = soundVolume;
        _audioSource.PlayOneShot(teleportSound);
    }

    /// <summary>
    /// Alpha follows t / fadeDuration. With fadeDuration 0.5 and 0.1 s frames, a 0-to-1 fade reads
    /// 0.2, 0.4 and so on. The final assignment sets the exact end value, and a fadeDuration of
    /// zero or less skips the loop entirely.
    /// </summary>
    IEnumerator Fade(float from, float to)
    {
        float t = 0;
        while (t < fadeDuration)
        {
            t += Time.deltaTime;
            _fadeImage.color = new Color(0, 0, 0, Mathf.Lerp(from, to, t / fadeDuration));
            yield return null;
        }

        _fadeImage.color = new Color(0, 0, 0, to);
    }

    void OnDrawGizmosSelected()
    {
        if (!destination) return;
        Gizmos.color = Color.yellow;
        Gizmos.DrawLine(transform.position, destination.position);
        Gizmos.DrawSphere(destination.position, 0.2f);
    }
}
