/*
 * Turns a trigger collider into a delivery spot for ItemPickup objects and draws a pulsing outline
 * of its box footprint. An unheld item entering it, if not already delivered anywhere and matching
 * the type filter, has its itemID recorded in this zone's set and in WorldState.deliveredItems,
 * and "item_delivered" is raised. Unless items are destroyed on delivery, an accepted item leaving
 * the zone undoes both records and raises "item_removed".
 */
using System.Collections.Generic;
using UnityEngine;
using PSXGame.Triggers;

namespace PSXGame.Quests
{
    /// <summary>
    /// Триггер-зона доставки. Принимает только ItemPickup нужного типа.
    /// Уведомляет WorldState и EventBus через "item_delivered".
    /// </summary>
    [RequireComponent(typeof(Collider))]
    public class DeliveryZone : MonoBehaviour
    {
        [Tooltip("Какой тип предметов принимать. Пусто = любой ItemPickup")]
        [SerializeField] private string watchItemType = "";
        [Tooltip("Уничтожать предмет после доставки?")]
        [SerializeField] private bool destroyOnDelivery = false;

        [Header("Подсветка")]
        [SerializeField] private Color emptyColor = new Color(1, 0.8f, 0, 1);
        [SerializeField] private Color completeColor = new Color(0, 1, 0.3f, 1);
        [SerializeField] private float pulseSpeed = 2f;

        /// <summary>
        /// Holds the itemIDs this zone has accepted; any entry switches the outline from emptyColor
        /// to completeColor.
        /// </summary>
        private readonly HashSet<string> _itemsInZone = new HashSet<string>();
        private LineRenderer _line;

        private void Start()
        {
            _line = gameObject.AddComponent<LineRenderer>();
            _line.loop = true;
            _line.positionCount = 4;
            _line.startWidth = 0.05f;
            _line.endWidth = 0.05f;
            _line.useWorldSpace = false;

            // Half extents give the footprint corners, so a size of (4, 2, 6) places them at x ±2
            // and z ±3, lifted 0.01 in local space.
            Vector3 size = GetComponent<BoxCollider>().size * 0.5f;
            _line.SetPositions(new Vector3[]
            {
        new Vector3(-size.x, 0.01f, -size.z),
        new Vector3(-size.x, 0.01f, size.z),
        new Vector3(size.x, 0.01f, size.z),
        new Vector3(size.x, 0.01f, -size.z),
            });
            _line.material = new Material(Shader.Find("Sprites/Default"));
        }

        private void Update()
        {
            if (_line == null) return;
            // t swings between 0 and 1, so alpha pulses between 0.3 and 1; at t = 0.5 alpha is
            // 0.65.
            float t = (Mathf.Sin(Time.time * pulseSpeed) + 1f) / 2f;
            Color c = _itemsInZone.Count > 0 ? completeColor : emptyColor;
            c.a = Mathf.Lerp(0.3f, 1f, t);
            _line.startColor = c;
            _line.endColor = c;
        }

        private void Awake()
        {
            // Makes contacts reach OnTriggerEnter and OnTriggerExit rather than acting as physical
            // collisions.
            GetComponent<Collider>().isTrigger = true;
        }

        private void OnTriggerEnter(Collider other)
        {
            ItemPickup item = other.GetComponent<ItemPickup>();
            if (item == null) return;

            if (item.IsHeld) return;

            // Уже принят в этой зоне?
            if (_itemsInZone.Contains(item.itemID)) return;

            // Уже доставлен глобально?
            if (WorldState.Instance.deliveredItems.Contains(item.itemID)) return;

            // Фильтр по типу
            if (!string.IsNullOrEmpty(watchItemType) &&
                item.itemType.ToString() != watchItemType) return;

            // Recording the ID globally as well makes the global check in other zones reject this
            // item until it leaves here.
            _itemsInZone.Add(item.itemID);
            WorldState.Instance.deliveredItems.Add(item.itemID);

            // Уведомляем любые слушатели
            GameEventBus.Raise("item_delivered", item.itemType.ToString());

            if (destroyOnDelivery)
                Destroy(other.gameObject);
        }

        private void OnTriggerExit(Collider other)
        {
            // With destroyOnDelivery set, exits never undo a delivery.
            if (destroyOnDelivery) return;

            ItemPickup item = other.GetComponent<ItemPickup>();
            if (item == null) return;

            // Only items this zone accepted are undone, so passing out of another zone cannot
            // clear a delivery made here.
            if (!_itemsInZone.Contains(item.itemID)) return;

            _itemsInZone.Remove(item.itemID);
            WorldState.Instance.deliveredItems.Remove(item.itemID);
            GameEventBus.Raise("item_removed", item.itemType.ToString());
        }
    }
}
