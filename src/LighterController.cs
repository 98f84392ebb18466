using UnityEngine;

/// <summary>
/// Зажигалка: F зажигает и гасит пламя.
/// </summary>
public class LighterController : MonoBehaviour
{
    public bool IsLit { get; private set; }

    public void Toggle() { }
    public void TurnOff() { }
}
