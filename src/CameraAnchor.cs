/*
 * Keeps this object at the head bone's position plus a fixed world-space offset, after animation
 * each frame.
 */
using UnityEngine;

public class CameraAnchor : MonoBehaviour
{
    public Transform headBone; // сюда Head из ри
    public Vector3 offset = new Vector3(0f, 0.1f, 0.05f);

    private void LateUpdate()
    {
        transform.position = headBone.position + offset;
    }
}
