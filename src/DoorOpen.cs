/*
 * Swings this object around its Y axis between its starting rotation and one turned by openAngle.
 * The swing is toggled by interactKey while the main camera aims at the door within
 * interactDistance. Update runs CheckLook first so the key press uses this frame's aim, then eases
 * toward the chosen rotation every frame. A locked door plays lockedSfx instead and shows no
 * outline; Unlock only clears the flag.
 */
using UnityEngine;

public class DoorOpen : MonoBehaviour
{
    [Header("Settings")]
    public float openAngle = 90f;
    public float speed = 3f;
    public KeyCode interactKey = KeyCode.E;
    public float interactDistance = 2.5f;

    [Header("Lock")]
    public bool isLocked;
    public AudioSource lockedSfx;

    [Header("Outline")]
    public Outline outline;

    [Header("Дополнительная зона взаимодействия (опционально)")]
    public Collider interactZone;

    private bool _isOpen;
    private bool _isLooking;
    private Quaternion _closedRot;
    private Quaternion _openRot;
    private Transform _camera;

    void Start()
    {
        _closedRot = transform.rotation;
        // With a closed yaw of 30 and openAngle 90, the open yaw is 120.
        _openRot = Quaternion.Euler(transform.eulerAngles + new Vector3(0, openAngle, 0));
        _camera = Camera.main.transform;
        if (outline != null) outline.enabled = false;
    }

    void Update()
    {
        CheckLook();

        if (_isLooking && Input.GetKeyDown(interactKey))
        {
            if (isLocked)
            {
                if (lockedSfx) lockedSfx.Play();
            }
            else
            {
                _isOpen = !_isOpen;
            }
        }

        // Each frame covers the fraction Time.deltaTime * speed of the remaining turn, about 3 /
        // 60 = 5% at 60 fps, so the door slows as it nears its target.
        transform.rotation = Quaternion.Lerp(
            transform.rotation,
            _isOpen ? _openRot : _closedRot,
            Time.deltaTime * speed
        );
    }

    void CheckLook()
    {
        Ray ray = new Ray(_camera.position, _camera.forward);
        if (Physics.Raycast(ray, out RaycastHit hit, interactDistance))
        {
            // Only the first collider on the ray counts. A child collider counts as the door, and
            // interactZone lets a separate collider count as well.
            bool bodyHit = hit.transform == transform || hit.transform.IsChildOf(transform);
            bool zoneHit = interactZone != null && hit.collider == interactZone;
            if (bodyHit || zoneHit)
            {
                _isLooking = true;
                if (outline != null) outline.enabled = !isLocked;
                return;
            }
        }
        _isLooking = false;
        if (outline != null) outline.enabled = false;
    }

    public void Unlock()
    {
        isLocked = false;
    }
}
