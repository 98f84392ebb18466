/*
 * Holds IsLit and mirrors it onto the flame object and its light; Start shows the initial unlit
 * state, Toggle flips it and TurnOff forces it off.
 */
using UnityEngine;

/// <summary>
/// Зажигалка: F зажигает и гасит пламя.
/// </summary>
public class LighterController : MonoBehaviour
{
    [Header("Пламя")]
    public GameObject flame;
    public Light flameLight;

    public bool IsLit { get; private set; }

    void Start() => Show();

    public void Toggle()
    {
        IsLit = !IsLit;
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
