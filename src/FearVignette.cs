/*
 * Draws a full-screen tinted vignette over everything and animates its alpha through a fade-in, a
 * wobbling hold and a fade-out. Ensure returns one shared instance: the cached one, else one found
 * in the scene, else a new object kept across scene loads and built on the spot. Build creates the
 * overlay canvas, a stretched RawImage and a procedural texture whose alpha grows toward the
 * edges. Play then tints that white texture with the requested colour and runs PlayRoutine on
 * unscaled time, replacing any run already in progress.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Глобальная виньетка по краям экрана для эффекта страха: плавное появление,
/// удержание с лёгкой пульсацией альфы и плавное исчезновение.
///
/// Один экземпляр на всю игру, ленивый — создаётся по первому вызову Ensure().
/// Сам объект лежит под DontDestroyOnLoad, и переживает смены сцен.
/// </summary>
public class FearVignette : MonoBehaviour
{
    /// <summary>
    /// Cached shared instance, filled by Ensure on first use and returned directly on later calls.
    /// </summary>
    private static FearVignette _instance;

    Canvas _canvas;
    RawImage _image;
    Texture2D _tex;
    Coroutine _co;

    public static FearVignette Ensure()
    {
        if (_instance != null) return _instance;
        // A scene instance is reused as it is; if its visuals were never built, Play builds them
        // on first use because _image is still null.
        var existing = FindFirstObjectByType<FearVignette>();
        if (existing != null) { _instance = existing; return _instance; }

        var go = new GameObject("[FearVignette]");
        DontDestroyOnLoad(go);
        _instance = go.AddComponent<FearVignette>();
        _instance.Build();
        return _instance;
    }

    void Build()
    {
        _canvas = gameObject.AddComponent<Canvas>();
        _canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        // A high sorting order keeps this overlay above screen-space canvases that use lower
        // orders.
        _canvas.sortingOrder = 9999;
        gameObject.AddComponent<CanvasScaler>();

        var imgGo = new GameObject("Vignette");
        imgGo.transform.SetParent(transform, false);
        _image = imgGo.AddComponent<RawImage>();
        // Turning raycasts off lets clicks pass through the overlay to the UI underneath it.
        _image.raycastTarget = false;
        var rt = _image.rectTransform;
        // Stretch anchors with zero offsets make the image cover the whole canvas at any
        // resolution.
        rt.anchorMin = Vector2.zero; rt.anchorMax = Vector2.one;
        rt.offsetMin = Vector2.zero; rt.offsetMax = Vector2.zero;

        // Виньетка: «пустая» внутри (alpha=0), по краям — непрозрачная.
        // Цвет задаётся через color картинки.
        _tex = BuildVignetteTexture(256, 256);
        _image.texture = _tex;

        // The image starts fully transparent, so nothing shows until Play raises its alpha.
        _image.color = new Color(0, 0, 0, 0);
    }

    public void Play(Color color, float maxAlpha, float fadeIn, float hold, float fadeOut, float pulseAmplitude)
    {
        if (_image == null) Build();
        // A new call cuts off the running effect, and the fade-in below starts again from alpha 0.
        if (_co != null) StopCoroutine(_co);
        _co = StartCoroutine(PlayRoutine(color, maxAlpha, fadeIn, hold, fadeOut, pulseAmplitude));
    }

    IEnumerator PlayRoutine(Color color, float maxAlpha, float fadeIn, float hold, float fadeOut, float pulse)
    {
        // Fade-in
        float t = 0f;
        while (t < fadeIn)
        {
            t += Time.unscaledDeltaTime;
            // Mathf.Lerp clamps its factor, so overshooting t on the last frame still gives
            // exactly maxAlpha; a fadeIn of 0 or less skips this loop entirely.
            float a = Mathf.Lerp(0f, maxAlpha, t / Mathf.Max(fadeIn, 0.0001f));
            _image.color = new Color(color.r, color.g, color.b, a);
            yield return null;
        }
        // Hold с лёгким «дыханием» альфы
        t = 0f;
        while (t < hold)
        {
            t += Time.unscaledDeltaTime;
            // Perlin noise mapped to about -1..1 gives a smooth wobble. For example, maxAlpha 0.65
            // with pulse 0.12 lets alpha drift roughly between 0.53 and 0.77.
            float jitter = pulse > 0f ? Mathf.PerlinNoise(Time.unscaledTime * 3.7f, 0.123f) * 2f - 1f : 0f;
            float a = Mathf.Clamp01(maxAlpha + jitter * pulse);
            _image.color = new Color(color.r, color.g, color.b, a);
            yield return null;
        }
        // Fade-out
        t = 0f;
        // The fade-out starts from whatever alpha the hold left, including its last wobble, so the
        // alpha does not jump.
        float startA = _image.color.a;
        while (t < fadeOut)
        {
            t += Time.unscaledDeltaTime;
            float a = Mathf.Lerp(startA, 0f, t / Mathf.Max(fadeOut, 0.0001f));
            _image.color = new Color(color.r, color.g, color.b, a);
            yield return null;
        }
        // Forces exact transparency at the end; this also covers a fadeOut of 0, where the loop
        // never runs.
        _image.color = new Color(color.r, color.g, color.b, 0f);
        _co = null;
    }

    static Texture2D BuildVignetteTexture(int w, int h)
    {
        var tex = new Texture2D(w, h, TextureFormat.RGBA32, false);
        tex.wrapMode = TextureWrapMode.Clamp;
        var center = new Vector2(w * 0.5f, h * 0.5f);
        // Distance is divided by half the shorter side, so edge midpoints reach 1 and corners
        // about 1.41, which the clamp below turns into full opacity.
        float maxDist = Mathf.Min(w, h) * 0.5f;
        var colors = new Color[w * h];
        for (int y = 0; y < h; y++)
        {
            for (int x = 0; x < w; x++)
            {
                float d = Vector2.Distance(new Vector2(x, y), center) / maxDist;
                // Рампа: чистый центр до ~35%, плавное нарастание
                // непрозрачности к краю.
                float v = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01((d - 0.35f) / 0.65f));
                // Ramp example: d of 0.35 or less gives alpha 0, d 0.675 maps to 0.5 and
                // smoothstep keeps 0.5, and d of 1 or more gives 1. The colour stays white, so the
                // RawImage colour does the tinting.
                colors[y * w + x] = new Color(1f, 1f, 1f, v);
            }
        }
        tex.SetPixels(colors);
        // Apply uploads the pixel array; until it runs, the SetPixels data is not shown.
        tex.Apply();
        return tex;
    }
}
