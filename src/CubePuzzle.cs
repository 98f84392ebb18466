/*
 * Polls three slots each frame, and the first time all hold their expected symbols, plays a sound
 * and reveals the mirror hint.
 */
using UnityEngine;

public class CubePuzzle : MonoBehaviour
{
    public CubeSlot slot1;
    public CubeSlot slot2;
    public CubeSlot slot3;

    public AudioSource correctSfx;
    public GameObject mirrorHint;

    private bool puzzleSolved = false;

    void Update()
    {
        // puzzleSolved never resets, so taking a cube out afterwards does not undo the reveal or
        // replay the sound.
        if (puzzleSolved) return;

        if (slot1.IsCorrect() && slot2.IsCorrect() && slot3.IsCorrect())
        {
            puzzleSolved = true;

            if (correctSfx)
                correctSfx.Play();

            if (mirrorHint)
                mirrorHint.SetActive(true);
        }
    }
}
