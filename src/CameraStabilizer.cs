/*
 * Pins this object to a stored copy of the target's position and moves it only when the target
 * drifts more than threshold from that copy, so smaller jitter is ignored.
 */
using UnityEngine;

public class CameraStabilizer : MonoBehaviour
{
    public Transform target;      // parent (который дергается)
    public float threshold = 0.01f;

    private Vector3 lastPosition;

    void Start()
    {
        lastPosition = target.position;
    }

    void LateUpdate()
    {
        // если движение слишком резкое
        if ((target.position - lastPosition).magnitude > threshold)
        {
            // Jumps straight to the new position with no easing; e.g. threshold 0.01 ignores a 5
            // mm shake but follows a 2 cm step.
            lastPosition = target.position;
        }

        transform.position = lastPosition;
    }
}
