// Stand-in for the OUYA SDK and its controller input library: no OUYA console or gamepad here.
// The player says whether this is an OUYA (--ouya), which controller is in use (--controller), and
// what its buttons, stick and menu button do.
using System.Collections.Generic;
using UnityEngine;

public static class OuyaSDK
{
    public interface IMenuButtonUpListener
    {
        void OuyaMenuButtonUp();
    }

    internal static bool ouya;
    internal static List<IMenuButtonUpListener> menuButtonUpListeners = new List<IMenuButtonUpListener>();

    public static bool IsOUYA() => ouya;
    public static void registerMenuButtonUpListener(IMenuButtonUpListener listener) => menuButtonUpListeners.Add(listener);
    public static void unregisterMenuButtonUpListener(IMenuButtonUpListener listener) => menuButtonUpListeners.Remove(listener);
}

public enum OuyaControllerType { Unknown, None, Ouya, XBox360, PS3 }
public enum OuyaPlayer { P01 }
public enum OuyaJoystick { LeftStick }
public enum OuyaButton { O, U, Y, A, SYSTEM, START }
public enum DeadzoneType { CircularClip }
public enum EditorWorkPlatform { }

public static class OuyaInput
{
    internal static OuyaControllerType controller = OuyaControllerType.None;
    internal static HashSet<OuyaButton> buttons = new HashSet<OuyaButton>();
    internal static Vector2 stick;
    static float deadzone;

    public static void SetEditorPlatform(EditorWorkPlatform platform) { }
    public static void SetContiniousScanning(bool scan) { }
    public static void SetTriggerTreshold(float treshold) { }
    public static void SetDeadzone(DeadzoneType type, float radius) => deadzone = radius;
    public static void UpdateControllers() { }
    public static OuyaControllerType GetControllerType(OuyaPlayer player) => controller;
    public static bool GetButton(OuyaButton button, OuyaPlayer player) => buttons.Contains(button);

    // CircularClip: a stick pushed less than the deadzone reads zero.
    public static Vector2 GetJoystick(OuyaJoystick joystick, OuyaPlayer player) => stick.x * stick.x + stick.y * stick.y < deadzone * deadzone ? Vector2.zero : stick;
}
