/*
 * Holds a cube's digit and symbol and the slot currently holding it.
 */
using UnityEngine;

public class NumberCube : MonoBehaviour
{
    public int digit; // 0..9
    public string symbolID; // можно назвать 'a','b','c'

    [HideInInspector]
    public CubeSlot currentSlot = null;
}
