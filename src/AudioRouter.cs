using UnityEngine;
using UnityEngine.Audio;

/// <summary>
/// Направляет звуки в SFX-группу микшера. Lives in the Bootstrap scene.
/// </summary>
public class AudioRouter : MonoBehaviour
{
    public static AudioRouter Instance { get; private set; }

    [Tooltip("Группа микшера для звуковых эффектов")]
    public AudioMixerGroup sfxGroup;

    void Awake()
    {
        if (Instance != null && Instance != this) { Destroy(gameObject); return; }
        Instance = this;
        DontDestroyOnLoad(gameObject);
    }

    /// <summary>No router or no group leaves the source as it is.</summary>
    public static void RouteToSFX(AudioSource source)
    {
        if (source == null || Instance == null || Instance.sfxGroup == null) return;
        source.outputAudioMixerGroup = Instance.sfxGroup;
    }

    /// <summary>A one-shot source at that point, removed when the clip ends.</summary>
    public static void PlayClipAtPointSFX(AudioClip clip, Vector3 position, float volume = 1f)
    {
        if (clip == null) return;
        var go = new GameObject("OneShotSFX_" + clip.name);
        go.transform.position = position;
        var source = go.AddComponent<AudioSource>();
        source.clip = clip;
        source.volume = volume;
        source.spatialBlend = 1f;
        RouteToSFX(source);
        source.Play();
        Destroy(go, clip.length);
    }
}
