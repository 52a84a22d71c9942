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
        ["Backward"] = KeyCode.S, ["Left"] = KeyCode.A, ["Right"] = KeyCode.D, ["AutoRun"] = KeyCode.Q, ["Dodge"] = KeyCode.None,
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
    public static void ResetButtonStatus(string name) { if (instance.m_buttons.ContainsKey(name)) instance.m_reset[name] = Time.frameCount; }

    public static bool GetKey(KeyCode key, bool logWarning = true) => Input.GetKey(key);
    public static bool GetKeyDown(KeyCode key, bool logWarning = true) => Input.GetKeyDown(key);
    public static Vector2 pointerPosition => Input.mousePosition;
    public static bool IsGamepadActive() => instance.m_gamepadActive;
}
