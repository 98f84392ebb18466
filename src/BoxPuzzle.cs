/*
 * Runs a ring-lock puzzle on a box: the player looks at the box, presses the interact key to take
 * control through a dedicated Cinemachine camera, turns rings in fixed steps, and submits with
 * Space. Update sends each frame to one of three modes, in this order of precedence: solved (lid
 * animation only), active (input and ring easing), or idle (look check). Entering and leaving
 * switch off player movement and mouse look through flags on other components. Leaving or solving
 * starts a coroutine that glides the main camera back to the pose saved on entry.
 */
using UnityEngine;
using Unity.Cinemachine;
using System.Collections;

public class BoxPuzzle : MonoBehaviour
{
    [Header("Settings")]
    public KeyCode interactKey = KeyCode.E;
    public float interactDistance = 2.5f;
    public float ringSnapSpeed = 8f;
    public float ringRotateStep = 45f;
    public float lidOpenAngle = 110f;
    public float lidOpenSpeed = 2f;

    [Header("Ring Highlight")]
    public Color selectedOutlineColor = Color.yellow;
    public float selectedOutlineWidth = 5f;
    /// <summary>
    /// -1 means no ring outline is shown. HandlePuzzleInput compares this with _selectedRing so the
    /// outline moves only when the selection changes.
    /// </summary>
    private int _prevSelectedRing = -1;

    [Header("Refs")]
    public Outline outline;
    public Transform[] rings;
    public Transform lid;
    public GameObject lockObject;

    [Header("Solution")]
    public float[] targetAngles;

    [Header("Camera")]
    public CinemachineCamera puzzleCam;
    public CinemachineCamera playerCam;

    private Transform _camera;
    private bool _isLooking;
    private bool _isPuzzleActive;
    private bool _isSolved;

    private int _selectedRing;
    /// <summary>
    /// These are the ring angles in degrees, changed in whole steps by input. The ring transforms
    /// ease toward them each frame in SmoothRings.
    /// </summary>
    private float[] _currentAngles;
    private bool _lidOpening;
    private Quaternion _lidClosedRot;
    private Quaternion _lidOpenRot;

    private PlayerMovement _playerMovement;
    private MouseLook _mouseLook;
    private Vector3 _savedCamPosition;
    private Quaternion _savedCamRotation;

    void Start()
    {
        // Start expects a Player-tagged object with PlayerMovement and a main camera with
        // MouseLook, and does not check either for null.
        GameObject playerObj = GameObject.FindWithTag("Player");
        _playerMovement = playerObj.GetComponent<PlayerMovement>();
        _mouseLook = Camera.main.GetComponent<MouseLook>();

        _camera = Camera.main.transform;

        if (outline != null)
            outline.enabled = false;

        // A missing solution array, or one of the wrong length, is replaced by zeros, so each ring
        // must then be turned back to 0 degrees.
        if (targetAngles == null || targetAngles.Length != rings.Length)
            targetAngles = new float[rings.Length];

        _currentAngles = new float[rings.Length];

        for (int i = 0; i < rings.Length; i++)
        {
            // Integer Random.Range excludes its upper bound. With a 45 degree step this gives
            // 1..7, so each ring starts 45 to 315 degrees from zero and never at zero.
            int deviation = Random.Range(1, Mathf.RoundToInt(360f / ringRotateStep));
            _currentAngles[i] = deviation * ringRotateStep;

            rings[i].localRotation = Quaternion.Euler(0, _currentAngles[i], 0);

            Outline o = rings[i].GetComponent<Outline>();
            if (o != null)
                o.enabled = false;
        }

        _lidClosedRot = lid.localRotation;
        _lidOpenRot = Quaternion.Euler(0, 0, lidOpenAngle);
    }

    void Update()
    {
        // Once solved, puzzle input and the look check stop for good, and only the lid keeps
        // moving.
        if (_isSolved)
        {
            AnimateLid();
            return;
        }

        if (_isPuzzleActive)
        {
            HandlePuzzleInput();
            SmoothRings();
            return;
        }

        CheckLook();

        // EnterPuzzle runs after the active branch has been skipped, so HandlePuzzleInput first
        // reads input on the next frame and the same key press does not exit at once.
        if (_isLooking && Input.GetKeyDown(interactKey))
            EnterPuzzle();
    }

    void CheckLook()
    {
        Ray ray = new Ray(_camera.position, _camera.forward);

        if (Physics.Raycast(ray, out RaycastHit hit, interactDistance))
        {
            // A hit on any child, such as a ring or the lid, counts as looking at the box.
            if (hit.transform == transform || hit.transform.IsChildOf(transform))
            {
                _isLooking = true;

                if (outline != null)
                    outline.enabled = true;

                return;
            }
        }

        _isLooking = false;

        if (outline != null)
            outline.enabled = false;
    }

    void HandlePuzzleInput()
    {
        if (Input.GetKeyDown(interactKey))
        {
            ExitPuzzle();
            return;
        }

        if (Input.GetKeyDown(KeyCode.W))
            _selectedRing = (_selectedRing - 1 + rings.Length) % rings.Length;

        if (Input.GetKeyDown(KeyCode.S))
            _selectedRing = (_selectedRing + 1) % rings.Length;

        if (Input.GetKeyDown(KeyCode.A))
            _currentAngles[_selectedRing] -= ringRotateStep;

        if (Input.GetKeyDown(KeyCode.D))
            _currentAngles[_selectedRing] += ringRotateStep;

        // Keeps each angle within -180..180 so repeated presses don't make it grow without bound;
        // for example, 315 becomes -45.
        for (int i = 0; i < _currentAngles.Length; i++)
            _currentAngles[i] = NormalizeAngle(_currentAngles[i]);

        if (_prevSelectedRing != _selectedRing)
        {
            if (_prevSelectedRing >= 0)
                ClearRingHighlight(_prevSelectedRing);

            SetRingHighlight(_selectedRing);
            _prevSelectedRing = _selectedRing;
        }

        // The check runs after this frame's rotation and highlight updates, so a turn pressed on
        // the same frame is included.
        if (Input.GetKeyDown(KeyCode.Space))
        {
            CheckSolution();
            return;
        }
    }

    private void SmoothRings()
    {
        for (int i = 0; i < rings.Length; i++)
        {
            Quaternion target = Quaternion.Euler(0, _currentAngles[i], 0);
            // The lerp factor is deltaTime times ringSnapSpeed, so each frame closes a fraction of
            // the remaining gap (about 0.13 at 60 fps with speed 8). Rings therefore ease in
            // rather than turn at a constant speed.
            rings[i].localRotation = Quaternion.Lerp(rings[i].localRotation, target, Time.deltaTime * ringSnapSpeed);
        }
    }

    void SetRingHighlight(int index)
    {
        var o = rings[index].GetComponent<Outline>();
        if (o == null) return;
        o.OutlineColor = selectedOutlineColor;
        o.OutlineWidth = selectedOutlineWidth;
        o.enabled = true;
    }

    void ClearRingHighlight(int index)
    {
        var o = rings[index].GetComponent<Outline>();
        if (o == null) return;
        o.enabled = false;
    }

    void CheckSolution()
    {
        for (int i = 0; i < rings.Length; i++)
        {
            // The difference is normalized so wrap-around counts as close: 355 against a target of
            // 0 gives -5, which is within the 5 degree tolerance. Any ring outside the tolerance
            // makes the method return without any feedback.
            float delta = Mathf.Abs(NormalizeAngle(_currentAngles[i] - targetAngles[i]));
            if (delta > 5f)
                return;
        }

        _isSolved = true;
        _isPuzzleActive = false;
        _lidOpening = true;

        if (lockObject != null)
            lockObject.SetActive(false);

        if (_prevSelectedRing >= 0)
            ClearRingHighlight(_prevSelectedRing);

        // Hands the view back and returns player control the same way ExitPuzzle does.
        puzzleCam.Priority = 0;

        if (playerCam != null)
            playerCam.Priority = 10;

        _playerMovement.canMove = true;
        _mouseLook.canLook = true;
        Cursor.lockState = CursorLockMode.Locked;

        StartCoroutine(RestoreCamera());
    }

    void AnimateLid()
    {
        if (!_lidOpening) return;
        // Uses the same fraction-per-frame easing as the rings, so the lid approaches _lidOpenRot
        // ever more slowly and is still updated every frame afterwards.
        lid.localRotation = Quaternion.Lerp(lid.localRotation, _lidOpenRot, Time.deltaTime * lidOpenSpeed);
    }

    float NormalizeAngle(float angle)
    {
        // C# % keeps the sign of the dividend, so the result lies in -360..360 before the two
        // corrections fold it into -180..180.
        angle %= 360f;
        if (angle > 180f) angle -= 360f;
        if (angle < -180f) angle += 360f;
        return angle;
    }

    void EnterPuzzle()
    {
        // The pose is saved before puzzleCam gets priority, so it records the player's own view,
        // which RestoreCamera later returns to.
        _savedCamPosition = Camera.main.transform.position;
        _savedCamRotation = Camera.main.transform.rotation;

        _isPuzzleActive = true;
        if (outline != null)
            outline.enabled = false;

        puzzleCam.Priority = 20;
        // Making the previous index equal to the current one stops HandlePuzzleInput from applying
        // the highlight again on its first frame.
        _prevSelectedRing = _selectedRing;
        SetRingHighlight(_selectedRing);

        _playerMovement.canMove = false;
        _mouseLook.canLook = false;
        Cursor.lockState = CursorLockMode.Locked;
    }

    void ExitPuzzle()
    {
        _isPuzzleActive = false;
        puzzleCam.Priority = 0;

        if (_prevSelectedRing >= 0)
            ClearRingHighlight(_prevSelectedRing);

        _prevSelectedRing = -1;

        _playerMovement.canMove = true;
        _mouseLook.canLook = true;
        Cursor.lockState = CursorLockMode.Locked;

        StartCoroutine(RestoreCamera());
    }

    private IEnumerator RestoreCamera()
    {
        CinemachineBrain brain = Camera.main.GetComponent<CinemachineBrain>();
        // The brain is switched off so it does not overwrite the manual camera moves during the
        // blend.
        brain.enabled = false;

        float t = 0f;
        Vector3 fromPos = Camera.main.transform.position;
        Quaternion fromRot = Camera.main.transform.rotation;

        while (t < 1f)
        {
            // t rises by 2 per second, so the blend takes about half a second at any frame rate.
            t += Time.deltaTime * 2f;
            Camera.main.transform.position = Vector3.Lerp(fromPos, _savedCamPosition, t);
            Camera.main.transform.rotation = Quaternion.Slerp(fromRot, _savedCamRotation, t);
            yield return null;
        }

        // Sets the exact saved pose before the brain takes control again.
        Camera.main.transform.position = _savedCamPosition;
        Camera.main.transform.rotation = _savedCamRotation;

        brain.enabled = true;
    }
}
