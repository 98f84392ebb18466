using UnityEngine;

/// <summary>
/// Зажигалка: F зажигает и гасит пламя.
/// </summary>
public class LighterController : MonoBehaviour
{
    [Header("Пламя")]
    public GameObject flame;
    public Light flameLight;

    [Header("Звук чирка")]
    public AudioSource audioSource;
    public AudioClip flickSound;

    public bool IsLit { get; private set; }

    void Start() => Show();

    public void Toggle()
    {
        IsLit = !IsLit;
        if (IsLit && audioSource != null && flickSound != null) audioSource.PlayOneShot(flickSound);
        Show();
    }

    public void TurnOff()
    {
        IsLit = false;
        Show();
    }

    void Show()
    {
        if (flame != null) flame.SetActive(IsLit);
        if (flameLight != null) flameLight.enabled = IsLit;
    }
}
