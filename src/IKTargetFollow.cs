/*
 * Moves this object to a camera-relative offset and copies the camera's rotation after animation
 * each frame.
 */
using UnityEngine;

public class IKTargetFollow : MonoBehaviour
{
    public Transform cam;
    public Vector3 localOffset = new Vector3(0.3f, -0.3f, 0.5f);

    void LateUpdate()
    {
        transform.position = cam.position + cam.TransformDirection(localOffset);
        transform.rotation = cam.rotation;
    }
}
