// Stand-in for the game's ZInput (not the real game): named buttons on the game's default keys, read through
// UnityEngine.Input (Attack Mouse0, Block Mouse1, SecondaryAttack Mouse2, Crouch LeftControl, Inventory Tab, Use E,
// Jump Space, Run LeftShift, Forward/Backward/Left/Right WASD, AutoRun Q, Dodge LeftAlt+Space). ResetButtonStatus makes a
// button read as released until it is pressed again.
using System.Collections.Generic;
using UnityEngine;

public partial class ZInput
{
    private static ZInput s_instance;
    public static ZInput instance => s_instance ??= new ZInput();

    public readonly Dictionary<string, KeyCode> m_buttons = new Dictionary<string, KeyCode>
    {
        ["Attack"] = KeyCode.Mouse0, ["Block"] = KeyCode.Mouse1, ["SecondaryAttack"] = KeyCode.Mouse2, ["Crouch"] = KeyCode.LeftControl,
        ["Inventory"] = KeyCode.Tab, ["Use"] = KeyCode.E, ["Jump"] = KeyCode.Space, ["Run"] = KeyCode.LeftShift, ["Forward"] = KeyCode.W,
        ["Backward"] = KeyCode.S, ["Left"] = KeyCode.A, ["Right"] = KeyCode.D, ["AutoRun"] = KeyCode.Q, ["Map"] = KeyCode.M,
        ["Hide"] = KeyCode.R, ["Sit"] = KeyCode.X, ["GPower"] = KeyCode.F, ["ToggleWalk"] = KeyCode.C, ["Menu"] = KeyCode.Escape,
        ["Dodge"] = KeyCode.None,
    };
    // Buttons reset (with the frame): they read as released until their key goes up or is pressed anew.
    public readonly Dictionary<string, int> m_reset = new Dictionary<string, int>();
    public bool m_gamepadActive;

    public static void Initialize() => _ = instance;

    private static bool Resolve(string name, out KeyCode key)
    {
        if (!instance.m_buttons.TryGetValue(name, out key) || key == KeyCode.None) return false;
        if (instance.m_reset.TryGetValue(name, out int frame))
        {
            if (Time.frameCount == frame || Input.GetKey(key) && !Input.GetKeyDown(key)) return false;
            instance.m_reset.Remove(name);
        }
        return true;
    }

    public static bool GetButton(string name) => Resolve(name, out KeyCode key) && Input.GetKey(key);
    public static bool GetButtonDown(string name) => Resolve(name, out KeyCode key) && Input.GetKeyDown(key);
    public static bool GetButtonUp(string name) => instance.m_buttons.TryGetValue(name, out KeyCode key) && key != KeyCode.None && Input.GetKeyUp(key);
    public static void ResetButtonStatus(string name) { if (instance.m_buttons.ContainsKey(name)) instance.m_reset[name] = Time.frameCount; }
    public static void ResetAllButtons() { foreach (string name in instance.m_buttons.Keys) instance.m_reset[name] = Time.frameCount; }
    public static KeyCode GetButtonKey(string name) => instance.m_buttons.TryGetValue(name, out KeyCode key) ? key : KeyCode.None;
    public void Setbutton(string name, KeyCode key) => m_buttons[name] = key;

    public static bool GetKey(KeyCode key, bool logWarning = true) => Input.GetKey(key);
    public static bool GetKeyDown(KeyCode key, bool logWarning = true) => Input.GetKeyDown(key);
    public static bool GetKeyUp(KeyCode key, bool logWarning = true) => Input.GetKeyUp(key);
    public static bool GetMouseButton(int button) => Input.GetMouseButton(button);
    public static bool GetMouseButtonDown(int button) => Input.GetMouseButtonDown(button);
    public static bool GetMouseButtonUp(int button) => Input.GetMouseButtonUp(button);
    public static float GetMouseScrollWheel() => Input.mouseScrollDelta.y;
    public static Vector3 mousePosition => Input.mousePosition;
    public static Vector2 pointerPosition => Input.mousePosition;
    public static bool IsGamepadActive() => instance.m_gamepadActive;
    public static bool IsMouseActive() => !instance.m_gamepadActive;
    public static void SetGamepadActive(bool active) => instance.m_gamepadActive = active;
}
