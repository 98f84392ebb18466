/*
 * Runs the player's hand: each frame it outlines what lies under the screen centre within
 * interactionRange, and on key presses it picks up, swaps, drops, throws or uses the held item, or
 * routes E to code locks and furnaces. Held state lives in heldItem and in InventoryManager's type
 * and ID, which PickUpItem, DropItem and ThrowItem set or clear together, while WorldState's
 * pickedItems and droppedItems record where items ended up. The right-arm IK is on while something
 * is held. At start a held item saved in InventoryManager is rebuilt from its prefab.
 */
using PSXGame.Triggers;
using UnityEngine;
using UnityEngine.Animations.Rigging;
using UnityEngine.SceneManagement;
using UnityEngine.InputSystem;
using System.Collections;

public class PlayerInteraction : MonoBehaviour
{
    [Header("Камера для прицела")]
    public Camera playerCamera;

    [Header("Кость руки")]
    public Transform rightHand;

    [Header("IK")]
    public TwoBoneIKConstraint rightArmIK;
    public Transform rightHandTarget;

    [Header("Настройки взаимодействия")]
    public float interactionRange = 3f;

    /// <summary>
    /// The item in the hand, or null; each path here that empties the hand also calls DisableIK.
    /// </summary>
    private ItemPickup heldItem;
    /// <summary>
    /// Set only when the outlined object is an ItemPickup; stays null for outlined locks and doors.
    /// </summary>
    private ItemPickup currentHighlighted; // что подсвечено сейчас

    // === Аксессоры для NewDialogueManager ===
    public ItemPickup HeldItem => heldItem;
    public bool HasItem => heldItem != null;
    /// <summary>
    /// Kept so the previous outline can be switched off once the aimed-at object changes.
    /// </summary>
    private Outline currentOutline; // ссылка на Outline которая сейчас включена

    void Start()
    {
        // IK starts off; RestoreHeldItem turns it on only if it actually rebuilds an item.
        if (rightArmIK != null)
            rightArmIK.weight = 0f;

        RestoreHeldItem();
    }

    /// <summary>
    /// Instantiates the prefab for InventoryManager's held type, gives it the saved ID so later
    /// drop and pick records match, and puts it in the hand; any missing piece leaves the hand
    /// empty.
    /// </summary>
    void RestoreHeldItem()
    {
        if (InventoryManager.Instance == null) return;
        if (!InventoryManager.Instance.heldItemType.HasValue) return;
        if (InventoryManager.Instance.heldItemID == null) return;

        GameObject prefab = ItemDatabase.Instance.GetPrefab(
            InventoryManager.Instance.heldItemType.Value);
        if (prefab == null) return;

        GameObject newItem = Instantiate(prefab);
        ItemPickup currentItem = newItem.GetComponent<ItemPickup>();

        // Используем ID из инвентаря, чтобы потом можно было правильно удалить
        currentItem.itemID = InventoryManager.Instance.heldItemID;
        currentItem.isSpawnedAsHeld = true;

        heldItem = currentItem;
        heldItem.PickUp(rightHand);

        EnableIK();
    }


    void Update()
    {
        if (Time.timeScale == 0f) return;
        Debug.DrawRay(transform.position, transform.forward * interactionRange, Color.red);
        // Order matters within one frame: if Q and the left button are both pressed, the drop runs
        // first and empties the hand, so no throw follows.
        if (Keyboard.current.eKey.wasPressedThisFrame)
            HandleInteraction();

        if (Keyboard.current.qKey.wasPressedThisFrame && heldItem != null)
            DropItem();

        if (Keyboard.current.fKey.wasPressedThisFrame)
            HandleUseItem();

        if (Mouse.current.leftButton.wasPressedThisFrame && heldItem != null)
            ThrowItem();
        UpdateOutline();
    }

    void LateUpdate()
    {
        // Keeps the IK target on the held item's position after animation each frame.
        if (heldItem != null && rightHandTarget != null)
            rightHandTarget.position = heldItem.transform.position;
    }

    void EnableIK()
    {
        if (rightArmIK != null)
            rightArmIK.weight = 1f;
    }

    void DisableIK()
    {
        if (rightArmIK != null)
            rightArmIK.weight = 0f;
    }

    void UpdateOutline()
    {
        if (playerCamera == null) return;

        Ray ray = playerCamera.ScreenPointToRay(
            new Vector3(Screen.width / 2, Screen.height / 2, 0));

        // Every layer except Player, so the player's own colliders never block the ray.
        int layerMask = ~LayerMask.GetMask("Player");

        Outline outlineToSet = null;
        ItemPickup itemToSet = null;

        // Priority: an unheld ItemPickup on the hit collider or a parent, else a code lock that is
        // still locked, else an unlocked door's outline; anything else leaves outlineToSet null
        // and clears the highlight.
        if (Physics.Raycast(ray, out RaycastHit hit, interactionRange, layerMask))
        {
            // ✅ Ищем ItemPickup на объекте или родителе
            var pickup = hit.collider.GetComponent<ItemPickup>();
            if (pickup == null)
                pickup = hit.collider.GetComponentInParent<ItemPickup>();

            if (pickup != null && !pickup.IsHeld)
            {
                outlineToSet = pickup.GetComponent<Outline>();
                itemToSet = pickup;
            }
            else
            {
                CodeLock codeLock = hit.collider.GetComponentInParent<CodeLock>();
                if (codeLock != null && !codeLock.IsUnlocked)
                {
                    outlineToSet = hit.collider.GetComponent<Outline>();
                    if (outlineToSet == null)
                        outlineToSet = hit.collider.GetComponentInParent<Outline>();
                }
                else
                {
                    DoorOpen door = hit.collider.GetComponentInParent<DoorOpen>();
                    if (door != null && !door.isLocked)
                        outlineToSet = door.outline;
                }
            }
        }

        // Выключаем предыдущий — только если меняется объект
        if (currentOutline != null && currentOutline != outlineToSet)
        {
            // Runs only when the target changed, so an outline kept on the same object is not
            // toggled off and on each frame.
            currentOutline.enabled = false;
            currentOutline = null;
            currentHighlighted = null;
        }

        // Включаем новый
        if (outlineToSet != null)
        {
            outlineToSet.enabled = true;
            currentOutline = outlineToSet;
            currentHighlighted = itemToSet;
        }
    }

    void HandleInteraction()
    {
        // This ray starts at this transform along its forward axis, not the camera-centre ray used
        // for outlines, so the outlined object and the one E acts on can differ.
        int layerMask = ~LayerMask.GetMask("Player");

        if (!Physics.Raycast(transform.position, transform.forward,
            out RaycastHit hit, interactionRange, layerMask))
            return;

        // Checks in order: code lock, then furnace, then loose item; the first one found handles
        // the press.
        CodeLock lockObj = hit.collider.GetComponent<CodeLock>();
        if (lockObj == null)
            lockObj = hit.collider.GetComponentInParent<CodeLock>();

        if (lockObj != null)
        {
            lockObj.OpenLock();
            return;
        }

        Furnace furnace = hit.collider.GetComponent<Furnace>();
        if (furnace == null)
            furnace = hit.collider.GetComponentInParent<Furnace>();

        if (furnace != null)
        {
            HandleFurnaceInteraction(furnace);
            return;
        }

        // Only a pickup on the hit collider itself counts here, while the outline search also
        // looks at parents.
        ItemPickup item = hit.collider.GetComponent<ItemPickup>();
        if (item != null && !item.IsHeld)
        {
            NumberCube numberCube = item.GetComponent<NumberCube>();
            // A cube sitting in a slot is released from it before it is taken.
            if (numberCube != null && numberCube.currentSlot != null)
                numberCube.currentSlot.ReleaseCube();

            if (heldItem != null)
                SwapItem(item);
            else
                PickUpItem(item);
        }
    }

    void HandleFurnaceInteraction(Furnace furnace)
    {
        if (heldItem == null) return;

        switch (heldItem.itemType)
        {
            case ItemType.Lighter:
                LighterController lighter = heldItem.GetComponent<LighterController>();
                furnace.TryIgnite(lighter);
                break;

            case ItemType.Log:
                // Only a log the furnace accepts leaves the hand; a refused log stays held.
                if (furnace.TryAddLog(heldItem))
                {
                    heldItem = null;
                    DisableIK();
                }
                break;

            default:
                Debug.Log($"Нельзя использовать «{heldItem.itemName}» с печью");
                break;
        }
    }

    void PickUpItem(ItemPickup item)
    {
        // RestoreHeldItem rebuilds the item from these two fields, and DropItem and ThrowItem read
        // them back.
        InventoryManager.Instance.heldItemType = item.itemType;
        InventoryManager.Instance.heldItemID = item.itemID; // ← сохраняем ID

        // Помечаем как подобранный в текущей сессии
        // Если предмет был брошен — удаляем из droppedItems (больше не в мире)
        WorldState.Instance.droppedItems.Remove(item.itemID);
        WorldState.Instance.pickedItems.Add(item.itemID);
        GameEventBus.Raise("item_picked_up", item.itemID);
        heldItem = item;
        heldItem.PickUp(rightHand);
        EnableIK();
    }

    void DropItem()
    {
        if (!InventoryManager.Instance.heldItemType.HasValue) return;

        // Lights are switched off while heldItem still points at the item.
        TurnOffHeldItem();

        ItemPickup dropping = heldItem;
        // ID and type are captured before the inventory is cleared, because the coroutine needs
        // them to record the resting place.
        string itemID = InventoryManager.Instance.heldItemID;
        ItemType itemType = InventoryManager.Instance.heldItemType.Value;

        Vector3 dropPos = transform.position + transform.forward * 1.2f;
        dropping.Drop(dropPos);
        dropping.isSpawnedAsHeld = true;

        InventoryManager.Instance.heldItemType = null;
        InventoryManager.Instance.heldItemID = null;
        heldItem = null;
        DisableIK();

        StartCoroutine(SavePositionWhenStopped(dropping, itemID, itemType));
    }

    void ThrowItem()
    {
        TurnOffHeldItem();

        ItemPickup item = heldItem;
        string itemID = InventoryManager.Instance.heldItemID;
        // No HasValue check here: Value throws InvalidOperationException if the inventory holds no
        // type.
        ItemType itemType = InventoryManager.Instance.heldItemType.Value;

        item.isSpawnedAsHeld = true;
        item.Throw(transform.forward);
        InventoryManager.Instance.heldItemType = null;
        InventoryManager.Instance.heldItemID = null;
        heldItem = null;
        DisableIK();

        // Запускаем корутину — она сохранит позицию когда предмет остановится
        StartCoroutine(SavePositionWhenStopped(item, itemID, itemType));
    }

    /// <summary>
    /// Waits for a dropped or thrown item's Rigidbody to come to rest, then records its scene,
    /// position, rotation and type in droppedItems under its ID and removes it from pickedItems;
    /// items without a Rigidbody, or destroyed while waiting, are never recorded.
    /// </summary>
    IEnumerator SavePositionWhenStopped(ItemPickup item, string itemID, ItemType itemType)
    {
        Rigidbody rb = item.GetComponent<Rigidbody>();
        if (rb == null) yield break;

        // Ждём пока предмет остановится
        yield return new WaitForSeconds(0.5f);
        // After the fixed half second, waits until speed falls under 0.05 units per second; the rb
        // == null test also ends the wait if the object is destroyed, since Unity compares
        // destroyed objects equal to null.
        yield return new WaitUntil(() => rb == null || rb.linearVelocity.magnitude < 0.05f);
        if (item == null || rb == null) yield break;

        // Сохраняем финальную позицию
        string sceneName = SceneManager.GetActiveScene().name;
        WorldState.Instance.droppedItems[itemID] = new DroppedItemData
        {
            sceneID  = sceneName,
            position = item.transform.position,
            rotation = item.transform.rotation,
            type     = itemType,
            itemID   = itemID
        };
        WorldState.Instance.pickedItems.Remove(itemID);
    }

    void SwapItem(ItemPickup newItem)
    {
        TurnOffHeldItem();

        // The old item goes where the new one lay, then PickUpItem overwrites the inventory type
        // and ID with the new item's.
        Vector3 oldItemPos = newItem.transform.position;
        heldItem.Swap(oldItemPos);
        PickUpItem(newItem);

        Debug.Log($"Обмен → в руке: {heldItem.itemName}");
    }

    void HandleUseItem()
    {
        if (heldItem == null) return;

        // Only flashlights and lighters have a use action; other types just log.
        switch (heldItem.itemType)
        {
            case ItemType.Flashlight:
                FlashlightController flashlight = heldItem.GetComponent<FlashlightController>();
                if (flashlight != null) flashlight.Toggle();
                break;

            case ItemType.Lighter:
                LighterController lighter = heldItem.GetComponent<LighterController>();
                if (lighter != null) lighter.Toggle();
                break;

            default:
                Debug.Log($"«{heldItem.itemName}» нельзя использовать");
                break;
        }
    }

    /// <summary>
    /// Switches off a held flashlight or lighter before it leaves the hand; other types and an
    /// empty hand are left as they are.
    /// </summary>
    void TurnOffHeldItem()
    {
        if (heldItem == null) return;

        switch (heldItem.itemType)
        {
            case ItemType.Flashlight:
                FlashlightController flashlight = heldItem.GetComponent<FlashlightController>();
                if (flashlight != null) flashlight.TurnOff();
                break;
            case ItemType.Lighter:
                LighterController lighter = heldItem.GetComponent<LighterController>();
                if (lighter != null) lighter.TurnOff();
                break;
        }
    }
}
