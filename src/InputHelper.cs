using UnityEngine;

/// <summary>
/// One touch, read the same way on a device and in the editor (the first touch is reported as the
/// left mouse button), and the device's back button (Escape).
/// </summary>
public static class InputHelper
{
    public static bool TouchDown()
    {
        return Input.GetMouseButtonDown(0);
    }

    public static bool TouchMove()
    {
        return Input.GetMouseButton(0);
    }

    public static bool TouchUp()
    {
        return Input.GetMouseButtonUp(0);
    }

    public static Vector3 TouchPosition()
    {
        return Input.mousePosition;
    }

    public static bool BackPressed()
    {
        return Input.GetKeyDown(KeyCode.Escape);
    }
}
