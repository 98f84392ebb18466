/*
 * Records each listed finger's local rotation at start and writes it back after animation every
 * frame, so those bones stay in their start pose.
 */
using UnityEngine;

public class FingerLocker : MonoBehaviour
{
    public Transform[] fingers;
    private Quaternion[] defaultRotations;

    private void Start()
    {
        // The fingers array must keep its length after Start, since the restore loop indexes both
        // arrays with one counter.
        defaultRotations = new Quaternion[fingers.Length];
        for (int i = 0; i < fingers.Length; i++)
        {
            defaultRotations[i] = fingers[i].localRotation;
        }
    }

    private void LateUpdate()
    {
        for (int i = 0; i < fingers.Length; i++)
        {
            fingers[i].localRotation = defaultRotations[i];
        }
    }
}
