/*
 * Drives a code lock scene with simulated key taps, one frame per key. E opens the panel and
 * freezes movement and interaction, and Escape backs out. Entering 851 shows the confirm hint and
 * plays the correct sound. Space unlocks the chain and the bathroom door, and the panel then
 * closes by itself.
 */
using TMPro;
using UnityEngine;
using Xunit;

public class CodeLockTests : EngineTest
{
    [Fact]
    public void CodeLockOpensTakesTheCodeAndUnlocks()
    {
        CodeLock codeLock = null;
        GameObject camera = null, player = null;
        Rigidbody chain = null;
        DoorOpen door = null;
        EngineHost.Build(() =>
        {
            new GameObject("Settings").AddComponent<SettingsManager>();
            player = new GameObject("Player");
            player.AddComponent<PlayerMovement>();
            // The MainCamera tag and the eye offset put the camera at (0, 1.6, 0), so the lock at
            // (0, 1.6, 1.5) sits 1.5 units straight ahead of it.
            camera = new GameObject("Camera") { tag = "MainCamera" };
            camera.transform.SetParent(player.transform);
            camera.transform.localPosition = new Vector3(0, 1.6f, 0);
            camera.AddComponent<Camera>();
            camera.AddComponent<Interactor>();

            var lockGo = new GameObject("Lock");
            lockGo.transform.position = new Vector3(0, 1.6f, 1.5f);
            lockGo.AddComponent<BoxCollider>();
            codeLock = lockGo.AddComponent<CodeLock>();
            codeLock.playerObject = player;
            codeLock.playerCameraObject = camera;
            codeLock.lockPanel = new GameObject("Panel");
            codeLock.confirmHint = new GameObject("Hint");
            codeLock.digit1 = new GameObject("D1").AddComponent<TextMeshProUGUI>();
            codeLock.digit2 = new GameObject("D2").AddComponent<TextMeshProUGUI>();
            codeLock.digit3 = new GameObject("D3").AddComponent<TextMeshProUGUI>();
            codeLock.codeCorrectSfx = new GameObject("Correct").AddComponent<AudioSource>();
            // 44100 samples at 44100 Hz make a one-second clip.
            codeLock.codeCorrectSfx.clip = AudioClip.Create("correct", 44100, 1, 44100, false);
            chain = new GameObject("Chain").AddComponent<Rigidbody>();
            // Starts kinematic so the later assertion shows that unlocking is what releases it.
            chain.isKinematic = true;
            codeLock.chainObject = chain.gameObject;
            door = new GameObject("BathroomDoor").AddComponent<DoorOpen>();
            door.transform.position = new Vector3(10, 0, 0);
            door.isLocked = true;
            codeLock.bathroomDoor = door;
        });
        EngineHost.Step();
        // Each key gets its own tap and frame, so a list of keys is read one press at a time, in
        // order.
        void Press(params KeyCode[] keys) { foreach (var k in keys) { EngineHost.Tap(k); EngineHost.Step(); } }

        Press(KeyCode.E);
        Assert.True(codeLock.lockPanel.activeSelf);
        Assert.False(player.GetComponent<PlayerMovement>().enabled);
        Assert.False(camera.GetComponent<Interactor>().enabled);

        Press(KeyCode.Escape);
        Assert.False(codeLock.lockPanel.activeSelf);
        Assert.True(camera.GetComponent<Interactor>().enabled);

        // E reopens the panel, then arrow and WASD presses change the digits; the hint must stay
        // hidden until the last UpArrow makes the code 851.
        Press(KeyCode.E, KeyCode.DownArrow, KeyCode.S, KeyCode.RightArrow, KeyCode.W, KeyCode.W, KeyCode.W, KeyCode.W, KeyCode.W, KeyCode.D);
        Assert.False(codeLock.confirmHint.activeSelf);
        Press(KeyCode.UpArrow);
        Assert.Equal("851", codeLock.digit1.text + codeLock.digit2.text + codeLock.digit3.text);
        Assert.Equal(codeLock.correctColor, codeLock.digit2.color);
        Assert.True(codeLock.confirmHint.activeSelf);
        Assert.Contains(EngineHost.SoundsStarted, s => s.source == codeLock.codeCorrectSfx);

        Press(KeyCode.Space);
        Assert.True(codeLock.IsUnlocked);
        Assert.False(chain.isKinematic);
        Assert.False(door.isLocked);
        Assert.True(codeLock.lockPanel.activeSelf);
        // The panel stays open right after unlocking and must be gone 0.85 seconds later, with
        // movement back on.
        EngineHost.RunSeconds(0.85f);
        Assert.False(codeLock.lockPanel.activeSelf);
        Assert.True(player.GetComponent<PlayerMovement>().enabled);

        // Once unlocked, E no longer opens the panel.
        Press(KeyCode.E);
        Assert.False(codeLock.lockPanel.activeSelf);
    }
}
