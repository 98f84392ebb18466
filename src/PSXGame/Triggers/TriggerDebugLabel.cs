using UnityEngine;

namespace PSXGame.Triggers
{
    /// <summary>
    /// Memberless component that Unity runs in edit mode as well as play mode.
    /// </summary>
    [ExecuteAlways]
    public class TriggerDebugLabel : MonoBehaviour 
    {
        
    }
}
