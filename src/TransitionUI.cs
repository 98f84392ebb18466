using System.Collections;
using UnityEngine;

/// <summary>
/// Экран перехода: подсказка, виньетка, затемнение. One per scene.
/// </summary>
public class TransitionUI : MonoBehaviour
{
    public void ShowHint(bool show) { }
    public void SetVignette(bool on) { }
    /// <summary>Screen to black.</summary>
    public IEnumerator FadeIn() { yield break; }
    /// <summary>Back from black.</summary>
    public IEnumerator FadeOut() { yield break; }
}
