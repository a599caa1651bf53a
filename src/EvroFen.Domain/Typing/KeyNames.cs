/*
 * Maps virtual-key codes to names in both directions and builds the pieces of a chord's label. The
 * static constructor fills two tables once before first use. Canonical keeps one stored name per
 * code, and ByName maps that name and its aliases back to the code, ignoring case. Stable and
 * Parse go through these tables and fall back to a "Vk" plus hex spelling. Display gives
 * friendlier UI labels, and DisplayParts joins a chord's modifier labels with its key label.
 */
using System.Globalization;
using EvroFen.Domain.Keyboard;

namespace EvroFen.Domain.Typing;

public static class KeyNames
{
    /// <summary>
    /// One canonical name per code, written by Add; a later Add for the same code replaces the
    /// earlier name.
    /// </summary>
    private static readonly Dictionary<int, string> Canonical = new();
    /// <summary>
    /// Holds canonical names and aliases together, so "enter", "Enter" and "RETURN" all resolve to
    /// the same code.
    /// </summary>
    private static readonly Dictionary<string, int> ByName = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Each Add call passes a code, its canonical name and any aliases; a name reused in a later
    /// call points to the later code.
    /// </summary>
    static KeyNames()
    {
        // vk, canonical wire name, extra accepted aliases
        Add(VirtualKeys.Cancel, "Cancel", "Break");
        Add(VirtualKeys.Back, "Back", "Backspace");
        Add(VirtualKeys.Tab, "Tab");
        Add(VirtualKeys.Clear, "Clear");
        Add(VirtualKeys.Return, "Return", "Enter");
        Add(VirtualKeys.Shift, "ShiftKey");
        Add(VirtualKeys.Control, "ControlKey");
        Add(VirtualKeys.Menu, "Menu");
        Add(VirtualKeys.Pause, "Pause");
        Add(VirtualKeys.Capital, "Capital", "CapsLock");
        Add(VirtualKeys.Escape, "Escape", "Esc");
        Add(VirtualKeys.Space, "Space");
        Add(VirtualKeys.Prior, "PageUp", "Prior");
        Add(VirtualKeys.Next, "PageDown", "Next");
        Add(VirtualKeys.End, "End");
        Add(VirtualKeys.Home, "Home");
        Add(VirtualKeys.Left, "Left");
        Add(VirtualKeys.Up, "Up");
        Add(VirtualKeys.Right, "Right");
        Add(VirtualKeys.Down, "Down");
        Add(VirtualKeys.Snapshot, "PrintScreen", "Snapshot");
        Add(VirtualKeys.Insert, "Insert");
        Add(VirtualKeys.Delete, "Delete");
        for (int index = 0; index <= 9; index++)
        {
            // Digit keys are stored as "D0" to "D9", with the bare digit as an alias; for index 3,
            // Key0 + 3 gets "D3" plus alias "3".
            Add(VirtualKeys.Key0 + index, "D" + index, index.ToString(CultureInfo.InvariantCulture));
        }
        // Passes each letter's char value as the code, so 'A' registers code 65 under the name
        // "A".
        for (char c = 'A'; c <= 'Z'; c++) Add(c, c.ToString());
        Add(VirtualKeys.LWin, "LWin");
        Add(VirtualKeys.RWin, "RWin");
        Add(VirtualKeys.Apps, "Apps");
        for (int index = 0; index <= 9; index++)
        {
            Add(VirtualKeys.NumberPad0 + index, "NumPad" + index);
        }
        Add(VirtualKeys.Multiply, "Multiply");
        Add(VirtualKeys.Add, "Add");
        Add(VirtualKeys.Separator, "Separator");
        Add(VirtualKeys.Subtract, "Subtract");
        Add(VirtualKeys.Decimal, "Decimal");
        Add(VirtualKeys.Divide, "Divide");
        for (int index = 1; index <= 24; index++)
        {
            // Index 1 lands on F1 and index 24 on F1 + 23, giving "F1" to "F24".
            Add(VirtualKeys.F1 - 1 + index, "F" + index);
        }
        Add(VirtualKeys.NumLock, "NumLock");
        Add(VirtualKeys.Scroll, "Scroll", "ScrollLock");
        // The left and right keys get their own names, separate from the generic "ShiftKey",
        // "ControlKey" and "Menu".
        Add(VirtualKeys.LShift, "LeftShift");
        Add(VirtualKeys.RShift, "RightShift");
        Add(VirtualKeys.LControl, "LeftCtrl");
        Add(VirtualKeys.RControl, "RightCtrl");
        Add(VirtualKeys.LMenu, "LeftAlt");
        Add(VirtualKeys.RMenu, "RightAlt");
        // Punctuation keys use the numbered "OemN" form as the stored name and accept the
        // descriptive spelling as an alias.
        Add(VirtualKeys.OemSemicolon, "Oem1", "OemSemicolon");
        Add(VirtualKeys.OemPlus, "OemPlus");
        Add(VirtualKeys.OemComma, "OemComma");
        Add(VirtualKeys.OemMinus, "OemMinus");
        Add(VirtualKeys.OemPeriod, "OemPeriod");
        Add(VirtualKeys.OemQuestion, "Oem2", "OemQuestion");
        Add(VirtualKeys.OemTilde, "Oem3", "OemTilde");
        Add(VirtualKeys.OemOpenBrackets, "Oem4", "OemOpenBrackets");
        Add(VirtualKeys.OemPipe, "Oem5", "OemPipe");
        Add(VirtualKeys.OemCloseBrackets, "Oem6", "OemCloseBrackets");
        Add(VirtualKeys.OemQuotes, "Oem7", "OemQuotes");
        Add(VirtualKeys.Oem102, "Oem102", "OemBackslash");
    }

    private static void Add(int vk, string canonical, params string[] aliases)
    {
        // Indexer assignment overwrites instead of throwing, so duplicate codes or names never
        // fail during static setup.
        Canonical[vk] = canonical;
        ByName[canonical] = vk;
        foreach (string alias in aliases)
        {
            ByName[alias] = vk;
        }
    }

    /// <summary>Locale-independent name, safe on disk: "A", "F8", "OemPlus", "VkFF".</summary>
    public static string Stable(int vk) =>
        Canonical.TryGetValue(vk, out string? name)
            ? name
            : "Vk" + vk.ToString("X2", CultureInfo.InvariantCulture);

    /// <summary>
    /// Tries the name tables first, then a "Vk" prefix followed by hex digits for codes 1 to 254;
    /// for example "vk1f" gives 31, and "Vk00", "Vk" or "Vk1G" give null. A null name is passed to
    /// the dictionary lookup, which rejects a null key.
    /// </summary>
    public static int? Parse(string name)
    {
        if (ByName.TryGetValue(name, out int vk))
        {
            return vk;
        }
        // VkXX spellings for unnamed keys.
        if (name.Length > 2
            && name.StartsWith("Vk", StringComparison.OrdinalIgnoreCase)
            && int.TryParse(name.AsSpan(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out vk)
            && vk is > 0 and < 255)
        {
            return vk;
        }
        return null;
    }

    /// <summary>Readable label for the UI. Not guaranteed stable — never persist this.</summary>
    public static string Display(int vk) => vk switch
    {
        >= VirtualKeys.Key0 and <= VirtualKeys.Key9 => ((char)vk).ToString(),
        >= VirtualKeys.A and <= VirtualKeys.Z => ((char)vk).ToString(),
        >= VirtualKeys.F1 and <= VirtualKeys.F24 => "F" + (vk - (VirtualKeys.F1 - 1)),
        VirtualKeys.Pause => "Pause",
        VirtualKeys.Escape => "Esc",
        VirtualKeys.Snapshot => "Print Screen",
        VirtualKeys.Scroll => "Scroll Lock",
        VirtualKeys.Prior => "Page Up",
        VirtualKeys.Next => "Page Down",
        VirtualKeys.Space => "Space",
        VirtualKeys.Return => "Enter",
        VirtualKeys.Back => "Backspace",
        VirtualKeys.Cancel => "Break",
        VirtualKeys.Apps => "Menu",
        VirtualKeys.OemTilde => "`",
        VirtualKeys.OemMinus => "-",
        VirtualKeys.OemPlus => "=",
        VirtualKeys.OemOpenBrackets => "[",
        VirtualKeys.OemCloseBrackets => "]",
        VirtualKeys.OemSemicolon => ";",
        VirtualKeys.OemQuotes => "'",
        VirtualKeys.OemComma => ",",
        VirtualKeys.OemPeriod => ".",
        VirtualKeys.OemQuestion => "/",
        VirtualKeys.OemPipe or VirtualKeys.Oem102 => "\\",
        _ => Stable(vk),
    };

    /// <summary>
    /// The output order is always Ctrl, Alt, Shift, Win, whatever the flag values. The list is
    /// empty when no flags are set.
    /// </summary>
    public static IReadOnlyList<string> ModifierParts(KeyModifiers mods)
    {
        List<string> parts = new();
        if (mods.HasFlag(KeyModifiers.Control)) parts.Add("Ctrl");
        if (mods.HasFlag(KeyModifiers.Alt)) parts.Add("Alt");
        if (mods.HasFlag(KeyModifiers.Shift)) parts.Add("Shift");
        if (mods.HasFlag(KeyModifiers.Windows)) parts.Add("Win");
        return parts;
    }

    /// <summary>
    /// Modifier labels come first and the key's Display label last; for example, Control plus Shift
    /// with A gives "Ctrl", "Shift", "A".
    /// </summary>
    public static IReadOnlyList<string> DisplayParts(KeyChord chord) =>
        [.. ModifierParts(chord.Modifiers), Display(chord.Vk)];
}
