using UnityEngine;

/// <summary>
/// Фонарик: F включает и выключает свет.
/// </summary>
public class FlashlightController : MonoBehaviour
{
    public void Toggle() { }
    public void TurnOff() { }
}
