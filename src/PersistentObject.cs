/*
 * Ties scene objects to string IDs and mirrors their active state through the shared WorldState.
 * The static Deactivate and Activate calls record the wanted state and apply it to a matching
 * object if one is loaded; each instance applies recorded state in its own Start, so objects
 * loaded later pick it up. Lookups scan every PersistentObject, inactive ones included, and log as
 * they go.
 */
using UnityEngine;

public class PersistentObject : MonoBehaviour
{
    [Tooltip("Уникальный ID — используется в диалогах и квестах")]
    public string persistentID;

    private void Start()
    {
        if (WorldState.Instance == null) return;

        // A deactivation wins over a pending activation, and the pending entry is then left in
        // place.
        if (WorldState.Instance.deactivatedObjects.Contains(persistentID))
        {
            gameObject.SetActive(false);
            return;
        }

        if (WorldState.Instance.pendingActivations.Contains(persistentID))
        {
            gameObject.SetActive(true);
            // The pending entry is consumed so it is applied once.
            WorldState.Instance.pendingActivations.Remove(persistentID);
        }
    }

    public static void Deactivate(string id)
    {
        Debug.Log($"[PersistentObject] Deactivate '{id}'");
        if (WorldState.Instance == null) { Debug.LogError("WorldState is NULL"); return; }
        // The ID is recorded even when no object is found, so an object loaded later disables
        // itself in its Start.
        WorldState.Instance.deactivatedObjects.Add(id);
        GameObject obj = FindByPersistentID(id);
        Debug.Log($"[PersistentObject] Found: {(obj != null ? obj.name : "NULL")}");
        if (obj != null) obj.SetActive(false);
    }

    public static void Activate(string id)
    {
        if (WorldState.Instance == null) return;
        // Clears the deactivation, then activates the object now if it is found, or leaves a
        // pending entry for its Start.
        WorldState.Instance.deactivatedObjects.Remove(id);
        GameObject obj = FindByPersistentID(id);
        if (obj != null)
            obj.SetActive(true);
        else
            WorldState.Instance.pendingActivations.Add(id);
    }

    public static bool IsDeactivated(string id)
    {
        if (WorldState.Instance == null) return false;
        return WorldState.Instance.deactivatedObjects.Contains(id);
    }

    public static Transform FindTransformByID(string id)
    {
        GameObject obj = FindByPersistentID(id);
        return obj != null ? obj.transform : null;
    }

    private static GameObject FindByPersistentID(string id)
    {
        PersistentObject[] all = Object.FindObjectsByType<PersistentObject>(
            FindObjectsInactive.Include,   // ← включаем неактивные
            FindObjectsSortMode.None);

        Debug.Log($"[PersistentObject] Searching '{id}', total PersistentObjects in scene: {all.Length}");
        foreach (var obj in all)
        {
            Debug.Log($"  - '{obj.persistentID}' on {obj.gameObject.name}");
            // The first match wins; scan order is unspecified because sorting is off.
            if (obj.persistentID == id)
                return obj.gameObject;
        }
        return null;
    }
}
