using UnityEngine;

/// <summary>
/// Предмет, который можно взять в руку, бросить, кинуть или обменять.
/// </summary>
public class ItemPickup : MonoBehaviour
{
    [Header("Предмет")]
    [Tooltip("Уникальный ID предмета (для WorldState)")]
    public string itemID;
    public ItemType itemType;
    public string itemName;

    [Tooltip("Создан из сохранённого состояния, а не поставлен в сцене")]
    public bool isSpawnedAsHeld;

    public bool IsHeld { get; private set; }

    public void PickUp(Transform hand) { }
    public void Drop(Vector3 position) { }
    public void Throw(Vector3 direction) { }
    public void Swap(Vector3 position) { }
}
