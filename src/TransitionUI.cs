using System.Collections;
using UnityEngine;

/// <summary>
/// Экран перехода: подсказка, виньетка, затемнение. One per scene.
/// </summary>
public class TransitionUI : MonoBehaviour
{
    [Header("Подсказка")]
    [Tooltip("Надпись «Нажмите E», пока игрок в зоне перехода")]
    public GameObject hint;

    [Header("Виньетка")]
    public GameObject vignette;

    [Header("Затемнение")]
    [Tooltip("CanvasGroup на чёрном полноэкранном Image")]
    public CanvasGroup fadeGroup;
    public float fadeDuration = 1f;

    void Awake()
    {
        ShowHint(false);
        SetVignette(false);
        if (fadeGroup != null) fadeGroup.alpha = 0f;
    }

    public void ShowHint(bool show) { if (hint != null) hint.SetActive(show); }
    public void SetVignette(bool on) { if (vignette != null) vignette.SetActive(on); }

    /// <summary>Screen to black.</summary>
    public IEnumerator FadeIn() => Fade(1f);
    /// <summary>Back from black.</summary>
    public IEnumerator FadeOut() => Fade(0f);

    // От текущей альфы, так что прерванное затемнение продолжается без скачка
    IEnumerator Fade(float target)
    {
        if (fadeGroup == null) yield break;
        while (!Mathf.Approximately(fadeGroup.alpha, target))
        {
            fadeGroup.alpha = Mathf.MoveTowards(fadeGroup.alpha, target, Time.deltaTime / fadeDuration);
            yield return null;
        }
        fadeGroup.alpha = target;
    }
}
