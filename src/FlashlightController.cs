/*
 * Keeps a Light's enabled state matching a private flag: the light starts off in Start, Toggle
 * flips it, and TurnOff only acts while it is on.
 */
using UnityEngine;

/// <summary>
/// Фонарик: F включает и выключает свет.
/// </summary>
public class FlashlightController : MonoBehaviour
{
    [Header("Свет")]
    public Light flashlight;

    private bool isOn;

    void Start()
    {
        if (flashlight != null) flashlight.enabled = isOn;
    }

    public void Toggle() => SetOn(!isOn);

    public void TurnOff()
    {
        if (isOn) SetOn(false);
    }

    void SetOn(bool on)
    {
        isOn = on;
        if (flashlight != null) flashlight.enabled = on;
    }
}
