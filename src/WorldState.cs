using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Состояние мира между сценами: брошенные, подобранные и доставленные предметы, выключенные объекты.
/// Lives in the Bootstrap scene and survives scene loads.
/// </summary>
public class WorldState : MonoBehaviour
{
    public static WorldState Instance { get; private set; }

    public Dictionary<string, DroppedItemData> droppedItems = new();
    public HashSet<string> pickedItems        = new();
    public HashSet<string> deactivatedObjects = new();
    public HashSet<string> pendingActivations = new();
    public HashSet<string> deliveredItems     = new();

    void Awake()
    {
        // A second copy (the Bootstrap scene loaded again) is ignored.
        if (Instance != null && Instance != this) { Destroy(gameObject); return; }
        Instance = this;
        DontDestroyOnLoad(gameObject);
    }
}

[System.Serializable]
public class DroppedItemData
{
    public string sceneID;
    public Vector3 position;
    public Quaternion rotation;
    public ItemType type;
    public string itemID;
}
