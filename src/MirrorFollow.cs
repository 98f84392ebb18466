/*
 * Each LateUpdate, after the camera has moved, places this object at the player camera's mirror
 * image across the plane whose normal is mirrorPlane.forward, with reflected forward and up
 * directions.
 */
using UnityEngine;

public class MirrorFollow : MonoBehaviour
{
    public Transform playerCamera;
    public Transform mirrorPlane;

    void LateUpdate()
    {
        Vector3 normal = mirrorPlane.forward;

        // Позиция игрока относительно плоскости
        Vector3 playerToPlane = playerCamera.position - mirrorPlane.position;

        // Отражение позиции
        Vector3 reflectedPos = playerCamera.position - 2 * Vector3.Dot(playerToPlane, normal) * normal;

        transform.position = reflectedPos;

        // Отражение направления взгляда
        Vector3 reflectedForward = Vector3.Reflect(playerCamera.forward, normal);
        Vector3 reflectedUp = Vector3.Reflect(playerCamera.up, normal);

        transform.rotation = Quaternion.LookRotation(reflectedForward, reflectedUp);
    }
}
