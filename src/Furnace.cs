using UnityEngine;

/// <summary>
/// Печь: принимает поленья и разжигается зажжённой зажигалкой.
/// </summary>
public class Furnace : MonoBehaviour
{
    public bool TryAddLog(ItemPickup log) { return false; }
    public void TryIgnite(LighterController lighter) { }
}
