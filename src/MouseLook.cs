using UnityEngine;

public class MouseLook : MonoBehaviour
{
    public float sensitivity = 0.1f;
    public Transform playerBody;
    public bool canLook = true;   // Флаг: можно ли крутить камеру?

    private float xRotation = 0f;

    void Start()
    {
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
    }

    void Update()
    {
        // Уважаем паузу: если время остановлено, камера не поворачивается.
        if (Time.timeScale == 0f) return;

        // Если поворачивать нельзя — выходим
        if (canLook == false)
            return;

        // The delta is raw pixels this frame, so it is not scaled by deltaTime. At sensitivity
        // 0.1, 10 px turns the view 1°.
        Vector2 mouseDelta = UnityEngine.InputSystem.Mouse.current.delta.ReadValue();
        float mouseX = mouseDelta.x * sensitivity;
        float mouseY = mouseDelta.y * sensitivity;

        // Subtracting makes moving the mouse up look up, since positive X rotation pitches down in
        // Unity.
        xRotation -= mouseY;
        // Clamping stops the camera from flipping past straight up or straight down.
        xRotation = Mathf.Clamp(xRotation, -90f, 90f);

        // 🔒 Фиксация крена: камера наклоняется только по вертикали
        // и поворачивается только по горизонтали. Roll (Z) всегда 0.
        transform.localRotation = Quaternion.Euler(xRotation, 0f, 0f);
        // Yaw turns the whole body while pitch stays on this transform, so body facing follows
        // only horizontal look.
        playerBody.Rotate(Vector3.up * mouseX);
    }
}
