/*
 * Counts logs fed into a furnace, shows one log visual per log, and switches fire effect, light
 * and sound on once a lit lighter ignites it. Show rebuilds every visual from LogCount and
 * IsBurning, so each state change ends by calling it.
 */
using UnityEngine;

/// <summary>
/// Печь: принимает поленья и разжигается зажжённой зажигалкой.
/// </summary>
public class Furnace : MonoBehaviour
{
    [Header("Поленья")]
    [Tooltip("Поленья внутри печи: по одному включается на каждое принятое")]
    public GameObject[] logVisuals;

    [Header("Огонь")]
    public GameObject fireEffect;
    public Light fireLight;
    [Tooltip("Зацикленный звук огня")]
    public AudioSource fireSound;

    public int LogCount { get; private set; }
    public bool IsBurning { get; private set; }

    void Start() => Show();

    /// <summary>The log leaves the hand and the inventory; PlayerInteraction only clears its own heldItem.</summary>
    public bool TryAddLog(ItemPickup log)
    {
        if (log == null || log.itemType != ItemType.Log) return false;

        // Logs are accepted while burning too; once LogCount passes logVisuals.Length all visuals
        // stay on and only the count rises.
        LogCount++;
        if (InventoryManager.Instance != null)
        {
            InventoryManager.Instance.heldItemType = null;
            InventoryManager.Instance.heldItemID = null;
        }
        Destroy(log.gameObject);
        Show();
        return true;
    }

    public void TryIgnite(LighterController lighter)
    {
        // The checks run in this order, so a burning furnace ignores the call silently, while an
        // unlit lighter or an empty furnace logs a message.
        if (IsBurning) return;
        if (lighter == null || !lighter.IsLit)
        {
            Debug.Log("Зажигалка не горит");
            return;
        }
        if (LogCount == 0)
        {
            Debug.Log("В печи нет дров");
            return;
        }

        IsBurning = true;
        Show();
        if (fireSound != null) fireSound.Play();
    }

    void Show()
    {
        if (logVisuals != null)
            for (int i = 0; i < logVisuals.Length; i++)
                if (logVisuals[i] != null) logVisuals[i].SetActive(i < LogCount);
        if (fireEffect != null) fireEffect.SetActive(IsBurning);
        if (fireLight != null) fireLight.enabled = IsBurning;
    }
}
