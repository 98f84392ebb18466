/*
 * Acts as a snap socket for NumberCube objects. When a cube enters a free slot, the slot freezes
 * it, moves it to snapPoint and records its digit and symbol. When the slot is occupied, it knocks
 * the newcomer away instead. The cube's currentSlot and the slot's recorded values form a two-way
 * link, which OnTriggerExit and ReleaseCube break. CubePuzzle reads IsCorrect.
 */
using UnityEngine;

public class CubeSlot : MonoBehaviour
{
    public string expectedSymbol;
    public Transform snapPoint;

    [HideInInspector]
    public int currentDigit = -1;

    [HideInInspector]
    public string currentSymbol = "";

    void OnTriggerEnter(Collider other)
    {
        NumberCube cube = other.GetComponent<NumberCube>();
        if (cube == null) return;

        // Слот уже занят — кубик отталкивается
        if (currentDigit != -1)
        {
            Rigidbody pushedRb = cube.GetComponent<Rigidbody>();
            if (pushedRb)
            {
                // Применяем импульс отталкивания
                Vector3 pushDir = (cube.transform.position - transform.position).normalized;
                // The push points from the slot centre to the cube, tilted upward by half a unit
                // before the impulse is scaled by 2.
                pushDir += Vector3.up * 0.5f;
                pushedRb.AddForce(pushDir * 2.0f, ForceMode.Impulse);
            }
            return;
        }

        // Слот свободен — проверяем что кубик ещё не в другом слоте
        if (cube.currentSlot != null) return;

        // Устанавливаем кубик
        Rigidbody rb = cube.GetComponent<Rigidbody>();
        if (rb)
        {
            rb.linearVelocity = Vector3.zero;
            rb.angularVelocity = Vector3.zero;
            // Zeroing velocity and making the body kinematic keeps physics from moving the cube
            // off the snap point.
            rb.isKinematic = true;
        }

        cube.transform.position = snapPoint ? snapPoint.position : transform.position;
        cube.transform.rotation = snapPoint ? snapPoint.rotation : transform.rotation;

        currentDigit = cube.digit;
        currentSymbol = cube.symbolID;
        cube.currentSlot = this;
    }

    /// <summary>
    /// Only the cube held by this slot clears it when it leaves; a cube that was pushed away does not.
    /// </summary>
    void OnTriggerExit(Collider other)
    {
        NumberCube cube = other.GetComponent<NumberCube>();
        if (cube == null || cube.currentSlot != this) return;

        Rigidbody rb = cube.GetComponent<Rigidbody>();
        if (rb) rb.isKinematic = false;

        cube.currentSlot = null;
        currentDigit = -1;
        currentSymbol = "";
    }

    public bool IsCorrect()
    {
        // An empty slot holds "", so it counts as correct only if expectedSymbol is also empty.
        return currentSymbol == expectedSymbol;
    }

    public void ReleaseCube()
    {
        // Finds cubes inside the slot's box collider, converting its centre and half-size to world
        // space, and returns them to physics. The slot is cleared even if no cube is found.
        BoxCollider box = GetComponent<BoxCollider>();
        Collider[] hits = Physics.OverlapBox(
            transform.TransformPoint(box.center),
            Vector3.Scale(box.size, transform.lossyScale) / 2,
            transform.rotation
        );

        foreach (Collider hit in hits)
        {
            NumberCube cube = hit.GetComponent<NumberCube>();
            if (cube == null) continue;

            Rigidbody rb = cube.GetComponent<Rigidbody>();
            if (rb) rb.isKinematic = false;

            cube.currentSlot = null;
        }

        currentDigit = -1;
        currentSymbol = "";
    }
}
