/*
 * Eases this object toward a point offset in the target's local space and toward the target's
 * rotation turned about Y, updating after animation each frame.
 */
using UnityEngine;

public class CameraFollow : MonoBehaviour
{
    public Transform target; 
    // Плавность
    public float positionSmoothing = 10f;
    public float rotationSmoothing = 10f;

    // Смещение камеры относительно персонажа
    public Vector3 positionOffset = new Vector3(0f, 0.1f, 0.1f);

    private void LateUpdate()
    {
        // Позиция с учетом смещения
        Vector3 targetPosition = target.position + target.TransformDirection(positionOffset);
        // The lerp factor is smoothing times frame time, e.g. 10 × 0.016 = 0.16 of the remaining
        // gap per frame; at frame times of 0.1 s or more it reaches 1 and snaps.
        transform.position = Vector3.Lerp(transform.position, targetPosition, positionSmoothing * Time.deltaTime);

        // Multiplying on the right applies the -90° turn about the target's own local Y axis.
        Quaternion targetRotation = target.rotation * Quaternion.Euler(0f, -90f, 0f);
        transform.rotation = Quaternion.Slerp(transform.rotation, targetRotation, rotationSmoothing * Time.deltaTime);
    }
}
