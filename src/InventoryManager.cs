using UnityEngine;

/// <summary>
/// Что игрок держит в руке. Lives in the Bootstrap scene, so the held item survives scene loads.
/// </summary>
public class InventoryManager : MonoBehaviour
{
    public static InventoryManager Instance { get; private set; }

    [Tooltip("Тип предмета в руке (null = пусто)")]
    public ItemType? heldItemType;
    [Tooltip("ID предмета в руке")]
    public string heldItemID;

    void Awake()
    {
        if (Instance != null && Instance != this) { Destroy(gameObject); return; }
        Instance = this;
        DontDestroyOnLoad(gameObject);
    }
}
