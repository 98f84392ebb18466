/*
 * Moves a world item between lying in the scene with physics and sitting in a hand transform
 * without it. PickUp, Drop, Throw and Swap all go through SetPhysics, and Swap also writes the
 * item into WorldState as dropped, so Start in a later load destroys the copy placed in the scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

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

    [Header("В руке")]
    [Tooltip("Смещение и поворот относительно кости руки")]
    public Vector3 holdPosition;
    public Vector3 holdRotation;

    [Header("Бросок")]
    public float throwForce = 5f;

    public bool IsHeld { get; private set; }

    private Rigidbody rb;
    private Collider[] colliders;

    void Awake()
    {
        rb = GetComponent<Rigidbody>();
        colliders = GetComponentsInChildren<Collider>(true);
    }

    void Start()
    {
        // Предмет сцены, который уже взят или брошен, восстанавливается из WorldState (SceneItemSpawner)
        if (isSpawnedAsHeld || WorldState.Instance == null) return;
        if (WorldState.Instance.pickedItems.Contains(itemID) || WorldState.Instance.droppedItems.ContainsKey(itemID))
            Destroy(gameObject);
    }

    public void PickUp(Transform hand)
    {
        IsHeld = true;
        SetPhysics(false);
        // The parent is set without keeping the world pose, then the hold offsets place the item
        // relative to the hand.
        transform.SetParent(hand, false);
        transform.localPosition = holdPosition;
        transform.localRotation = Quaternion.Euler(holdRotation);
    }

    public void Drop(Vector3 position)
    {
        IsHeld = false;
        transform.SetParent(null, true);
        transform.position = position;
        SetPhysics(true);
    }

    public void Throw(Vector3 direction)
    {
        Drop(transform.position);
        // The direction is normalized, so the impulse always has throwForce magnitude; a zero
        // direction gives no push.
        if (rb != null) rb.AddForce(direction.normalized * throwForce, ForceMode.Impulse);
    }

    /// <summary>The item swapped out lies where the new one lay and is recorded as dropped there.</summary>
    public void Swap(Vector3 position)
    {
        Drop(position);
        isSpawnedAsHeld = true;
        if (WorldState.Instance == null) return;
        // Keyed by itemID, so this replaces any earlier dropped entry for the item, and the item
        // then leaves pickedItems.
        WorldState.Instance.droppedItems[itemID] = new DroppedItemData
        {
            sceneID  = SceneManager.GetActiveScene().name,
            position = position,
            rotation = transform.rotation,
            type     = itemType,
            itemID   = itemID
        };
        WorldState.Instance.pickedItems.Remove(itemID);
    }

    void SetPhysics(bool on)
    {
        // Colliders include inactive children found in Awake; velocities are cleared only when
        // physics comes back, so a dropped item starts at rest.
        foreach (var c in colliders) c.enabled = on;
        if (rb == null) return;
        rb.isKinematic = !on;
        if (!on) return;
        rb.linearVelocity = Vector3.zero;
        rb.angularVelocity = Vector3.zero;
    }
}
