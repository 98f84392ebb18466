/*
 * On scene start, recreates each WorldState.droppedItems entry whose sceneID matches the active
 * scene and whose itemID is not in pickedItems. Each is spawned from ItemDatabase's prefab for its
 * type at the saved position and rotation. Nothing spawns if either singleton is missing, and
 * entries with no prefab are skipped. Spawned pickups receive the saved itemID and are marked
 * isSpawnedAsHeld.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class SceneItemSpawner : MonoBehaviour
{
    void Start()
    {
        if (WorldState.Instance == null || ItemDatabase.Instance == null) return;

        string currentScene = SceneManager.GetActiveScene().name;

        foreach (var entry in WorldState.Instance.droppedItems)
        {
            DroppedItemData data = entry.Value;

            // спавним только предметы этой сцены
            if (data.sceneID != currentScene) continue;
            // уже подобранные не спавним
            if (WorldState.Instance.pickedItems.Contains(data.itemID)) continue;

            GameObject prefab = ItemDatabase.Instance.GetPrefab(data.type);
            if (prefab == null) continue;

            GameObject go = Instantiate(prefab, data.position, data.rotation);
            var pickup = go.GetComponent<ItemPickup>();
            if (pickup != null)
            {
                pickup.itemID = data.itemID;
                pickup.isSpawnedAsHeld = true;
            }
        }
    }
}
