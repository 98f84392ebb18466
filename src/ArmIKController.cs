/*
 * After animation each frame, puts the right-arm IK target at a camera-relative offset with the
 * camera's rotation, then rebuilds any RigBuilder on this object.
 */
using UnityEngine;

public class ArmIKController : MonoBehaviour
{
    public Transform cam;
    public Transform rightArmTarget;
    public Vector3 localOffset = new Vector3(0.3f, -0.3f, 0.5f);

    void LateUpdate()
    {
        rightArmTarget.position = cam.position + cam.TransformDirection(localOffset);
        rightArmTarget.rotation = cam.rotation;
        GetComponent<UnityEngine.Animations.Rigging.RigBuilder>()?.Build();
    }
}
