/*
 * On the interact key press, casts a ray forward from this object up to maxDistance on
 * interactLayers, and opens the CodeLock found on the hit collider or its parents.
 */
using UnityEngine;

public class Interactor : MonoBehaviour
{
    public float maxDistance = 2.5f;
    public KeyCode interactKey = KeyCode.E;
    /// <summary>
    /// ~0 sets every bit, so all layers are hit by default.
    /// </summary>
    public LayerMask interactLayers = ~0;

    void Update()
    {
        if (!Input.GetKeyDown(interactKey)) return;

        Ray ray = new Ray(transform.position, transform.forward);
        if (Physics.Raycast(ray, out RaycastHit hit, maxDistance, interactLayers))
        {
            CodeLock lockScript = hit.collider.GetComponentInParent<CodeLock>();
            if (lockScript != null)
            {
                lockScript.OpenLock();
            }
        }
    }
}
