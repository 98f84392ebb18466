using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Префабы предметов по типу: restores held and dropped items in a newly loaded scene.
/// </summary>
public class ItemDatabase : MonoBehaviour
{
    [System.Serializable]
    public class Entry
    {
        public ItemType type;
        public GameObject prefab;
    }

    public static ItemDatabase Instance { get; private set; }

    [Header("Префабы предметов")]
    public List<Entry> items = new();

    void Awake()
    {
        if (Instance != null && Instance != this) { Destroy(gameObject); return; }
        Instance = this;
        DontDestroyOnLoad(gameObject);
    }

    /// <summary>Null when no prefab is listed for the type.</summary>
    public GameObject GetPrefab(ItemType type)
    {
        foreach (var e in items)
            if (e.type == type) return e.prefab;
        return null;
    }
}
