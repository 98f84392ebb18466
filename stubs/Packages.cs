// Part of the engine stand-in (not Unity): the packages the scripts use: Cinemachine cameras and brain,
// Animation Rigging components, and the Quick Outline asset's Outline component.
using System.Linq;
using UnityEngine;

namespace Unity.Cinemachine
{
    public class CinemachineCamera : MonoBehaviour
    {
        static int _enableCount;
        internal int _enabledAt;
        public int Priority { get; set; }
        void OnEnable() => _enabledAt = ++_enableCount;
    }

    // Puts its camera at the pose of the live virtual camera with the highest Priority (ties: the one
    // enabled last). Cuts only: no blends, no follow or aim of its own.
    public class CinemachineBrain : MonoBehaviour
    {
        internal CinemachineCamera Live() => FindObjectsByType<CinemachineCamera>(FindObjectsSortMode.None)
            .Where(c => c.isActiveAndEnabled).OrderByDescending(c => c.Priority).ThenByDescending(c => c._enabledAt).FirstOrDefault();

        void LateUpdate()
        {
            var cam = Live();
            if (cam != null) transform.SetPositionAndRotation(cam.transform.position, cam.transform.rotation);
        }
    }
}

namespace UnityEngine.Animations.Rigging
{
    public class RigBuilder : MonoBehaviour { public bool Build() => true; }
    public class TwoBoneIKConstraint : MonoBehaviour
    {
        float _weight = 1f;
        public float weight { get => _weight; set => _weight = Mathf.Clamp01(value); }
    }
}

public class Outline : MonoBehaviour
{
    public Color OutlineColor { get; set; } = Color.white;
    public float OutlineWidth { get; set; } = 2f;
}
