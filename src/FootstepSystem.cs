/*
 * Plays one footstep per call: casts a ray down from rayStart, matches the hit collider's tag to a
 * SurfaceFootsteps entry, and plays a clip from its walk or run pool on the single audioSource
 * with a random pitch. Clip choice avoids repeating the last index per surface and per gait. When
 * no entry matches, a lone snow clip is used for colliders tagged snow. Each call sets a new clip
 * and calls Play, so a new step cuts off the previous one.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FootstepSystem : MonoBehaviour
{
    [Header("Источник звука")]
    [Tooltip("Один AudioSource. Spatial Blend = 0 (2D), Loop = false, PlayOnAwake = false.")]
    public AudioSource audioSource;

    [Header("Поверхности")]
    public SurfaceFootsteps[] surfaces;

    [Header("Луч под игрока")]
    public Transform rayStart;
    public float range = 1.5f;
    public LayerMask layerMask = ~0;

    [Header("Legacy / Fallback")]
    [Tooltip("Используется только если массив surfaces пустой и игрок стоит на теге 'snow'.")]
    public AudioClip snow;

    private RaycastHit _hit;
    /// <summary>
    /// Last picked index per surface entry, keyed by the entry object, kept apart for walk and run
    /// pools.
    /// </summary>
    private readonly Dictionary<SurfaceFootsteps, int> _lastWalkIndex = new Dictionary<SurfaceFootsteps, int>();
    private readonly Dictionary<SurfaceFootsteps, int> _lastRunIndex = new Dictionary<SurfaceFootsteps, int>();

    [Serializable]
    public class SurfaceFootsteps
    {
        [Tooltip("Тег коллайдера земли, к которому применяются эти звуки.")]
        public string surfaceTag = "snow";

        [Tooltip("Клипы для обычной ходьбы (выбирается случайный без повтора подряд).")]
        public AudioClip[] walkClips;

        [Tooltip("Клипы для бега. Лучше брать другие клипы (тяжелее), а не walk с ускорением.")]
        public AudioClip[] runClips;

        [Header("Громкость")]
        [Range(0f, 1f)] public float walkVolume = 0.7f;
        [Range(0f, 1f)] public float runVolume = 0.9f;

        [Header("Питч (мягкий рандом, чтобы не звучало роботом)")]
        public Vector2 walkPitchRange = new Vector2(0.95f, 1.05f);
        public Vector2 runPitchRange = new Vector2(0.95f, 1.05f);
    }

    // Вызывается из анимации (одна кнопка = один шаг)
    public void footstepSound()
    {
        Footstep(false);
    }

    // Основной вызов. running = true для бега.
    public void Footstep(bool running)
    {
        if (audioSource == null || rayStart == null) return;
        if (!Physics.Raycast(rayStart.position, Vector3.down, out _hit, range, layerMask)) return;

        var data = FindSurface(_hit.collider.tag);

        AudioClip clip;
        float volume;
        Vector2 pitchRange;

        // This fallback applies whenever no entry matches the tag, not only when surfaces is
        // empty; volume and pitch are fixed values here.
        if (data == null)
        {
            // Legacy fallback — только для snow
            if (!_hit.collider.CompareTag("snow") || snow == null) return;
            clip = snow;
            volume = running ? 0.9f : 0.7f;
            pitchRange = new Vector2(0.95f, 1.05f);
        }
        else
        {
            clip = PickClip(data, running);
            if (clip == null) return;
            volume = running ? data.runVolume : data.walkVolume;
            pitchRange = running ? data.runPitchRange : data.walkPitchRange;
        }

        audioSource.clip = clip;
        audioSource.volume = volume;
        // The float overload of Random.Range can return either end, so (0.95, 1.05) gives any
        // pitch from 0.95 to 1.05.
        audioSource.pitch = UnityEngine.Random.Range(pitchRange.x, pitchRange.y);
        audioSource.Play();
    }

    public void StopFootstep()
    {
        if (audioSource != null && audioSource.isPlaying)
            audioSource.Stop();
    }

    private SurfaceFootsteps FindSurface(string tag)
    {
        if (surfaces == null) return null;
        for (int i = 0; i < surfaces.Length; i++)
        {
            var s = surfaces[i];
            // The first entry with an exactly equal tag wins; null entries are skipped.
            if (s != null && s.surfaceTag == tag) return s;
        }
        return null;
    }

    private AudioClip PickClip(SurfaceFootsteps s, bool running)
    {
        // Выбираем пул клипов: бег — если задан, иначе ходьба
        AudioClip[] pool = running ? s.runClips : s.walkClips;
        // If the wanted pool is empty the other gait's pool is used, still with the requested
        // gait's volume, pitch and last-index record.
        if (pool == null || pool.Length == 0)
            pool = running ? s.walkClips : s.runClips;
        if (pool == null || pool.Length == 0) return null;
        if (pool.Length == 1) return pool[0];

        // Рандом без повтора предыдущего выбора
        var dict = running ? _lastRunIndex : _lastWalkIndex;
        int last = dict.TryGetValue(s, out int lastIdx) ? lastIdx : -1;

        int idx = UnityEngine.Random.Range(0, pool.Length);
        // The integer overload of Random.Range excludes the top, so idx is 0..Length-1; a repeat
        // steps forward with wraparound, e.g. length 3, last 2, roll 2 gives 0.
        if (idx == last) idx = (idx + 1) % pool.Length; // гарантируем разницу
        dict[s] = idx;
        return pool[idx];
    }
}
