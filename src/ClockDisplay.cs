/*
 * Shows the time string on a text element at startup and whenever SetTime is called.
 */
using TMPro;
using UnityEngine;

public class ClockDisplay : MonoBehaviour
{
    public TMP_Text display;

    public string time = "2:18";

    /// <summary>
    /// Runs in the editor when values change, so the null check lets it work before display is
    /// assigned.
    /// </summary>
    void OnValidate()
    {
        if (display)
        {
            display.text = time;
        }
    }

    void Start()
    {
        display.text = time;
    }

    public void SetTime(string newTime)
    {
        time = newTime;
        display.text = newTime;
    }
}
