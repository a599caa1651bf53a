using System.Runtime.InteropServices;
using EvroFen.Domain.Keyboard;
using static EvroFen.Native.NativeMethods;

namespace EvroFen;

/// <summary>
/// Synthesizes keyboard input through SendInput. Every event carries <see cref="Marker"/>, so the keyboard hook
/// tells the program's own input from foreign input.
/// </summary>
internal static class InputSender
{
    /// <summary>The dwExtraInfo of the program's own input.</summary>
    public const nint Marker = 0x45766646;

    /// <summary>The left and right modifier keys, which the hook reports and SendInput releases.</summary>
    private static readonly int[] Modifiers =
        [VirtualKeys.LShift, VirtualKeys.RShift, VirtualKeys.LControl, VirtualKeys.RControl, VirtualKeys.LMenu, VirtualKeys.RMenu, VK_LWIN, VK_RWIN];

    /// <summary>Presses and releases a key.</summary>
    public static bool Tap(int vk) => Send([Key(vk, false), Key(vk, true)]);

    /// <summary>Presses a key with a modifier held, such as Ctrl+C.</summary>
    public static bool Chord(int modifier, int vk) =>
        Send([Key(modifier, false), Key(vk, false), Key(vk, true), Key(modifier, true)]);

    /// <summary>Releases the modifier keys held down and returns them, for <see cref="Press"/>.</summary>
    public static IReadOnlyList<int> ReleaseModifiers()
    {
        int[] held = [.. Modifiers.Where(IsDown)];
        Send([.. held.Select(vk => Key(vk, true))]);
        return held;
    }

    /// <summary>Presses the keys again.</summary>
    public static void Press(IReadOnlyList<int> keys) => Send([.. keys.Select(vk => Key(vk, false))]);

    /// <summary>Erases <paramref name="erase"/> characters with Backspace, then types the text; false when SendInput refuses.</summary>
    public static bool Replace(int erase, string text)
    {
        var inputs = new List<INPUT>();
        for (int i = 0; i < erase; i++)
            inputs.AddRange([Key(VirtualKeys.Back, false), Key(VirtualKeys.Back, true)]);
        foreach (var c in text)
        {
            if (c is '\n' or '\t')
            {
                var vk = c == '\n' ? VirtualKeys.Return : VirtualKeys.Tab;
                inputs.AddRange([Key(vk, false), Key(vk, true)]);
            }
            else inputs.AddRange([Unicode(c, false), Unicode(c, true)]);
        }
        return Send([.. inputs]);
    }

    private static INPUT Key(int vk, bool up) => Input((ushort)vk, 0, up ? KEYEVENTF_KEYUP : 0);

    private static INPUT Unicode(char c, bool up) => Input(0, c, KEYEVENTF_UNICODE | (up ? KEYEVENTF_KEYUP : 0));

    private static INPUT Input(ushort vk, ushort scan, uint flags) => new()
    {
        type = INPUT_KEYBOARD,
        u = new INPUTUNION { ki = new KEYBDINPUT { wVk = vk, wScan = scan, dwFlags = flags, dwExtraInfo = Marker } },
    };

    private static bool Send(INPUT[] inputs) =>
        inputs.Length == 0 || SendInput((uint)inputs.Length, inputs, Marshal.SizeOf<INPUT>()) == inputs.Length;
}
