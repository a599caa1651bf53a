using EvroFen.Domain.Keyboard;

namespace EvroFen.Domain.Typing;

public static class HotkeyRules
{
    /// <summary>
    ///     Whether a chord may be BOUND.
    ///     <para>
    ///         Always rejected: out-of-range keys and modifier keys themselves. Typing keys — letters,
    ///         digits, symbols, navigation — are rejected bare; with an Alt, Ctrl, or Win prefix the
    ///         chord is allowed.
    ///     </para>
    /// </summary>
    public static bool IsAllowed(KeyChord chord)
    {
        int vk = chord.Vk;
        // Only codes 1 to 254 can be bound, and never a modifier key on its own, Shift included.
        if (vk <= 0 || vk >= 255 || VirtualKeys.IsShift(vk) || VirtualKeys.IsNonShiftModifier(vk))
        {
            return false;
        }

        // Shift is not in this mask, so Shift+A still counts as a bare typing key. Keys outside
        // IsTypingKey can be bound with no modifier at all.
        return (chord.Modifiers & (KeyModifiers.Alt | KeyModifiers.Control | KeyModifiers.Windows)) != 0 || !IsTypingKey(vk);
    }

    /// <summary>
    ///     Keys that produce or edit text under the cursor; they stay off unless a prefix key
    ///     (Ctrl/Alt/Win) is held. Shift is not a prefix, so Shift+letter stays off too.
    /// </summary>
    public static bool IsTypingKey(int vk) =>
        vk is (>= VirtualKeys.A and <= VirtualKeys.Z) or (>= VirtualKeys.Key0 and <= VirtualKeys.Key9)
            or (>= VirtualKeys.NumberPad0 and <= VirtualKeys.Divide)
            or (>= VirtualKeys.OemSemicolon and <= VirtualKeys.OemTilde)
            or (>= VirtualKeys.OemOpenBrackets and <= 223) or VirtualKeys.Oem102
            or VirtualKeys.Space or VirtualKeys.Back or VirtualKeys.Return or VirtualKeys.Escape
            or VirtualKeys.Tab or (>= VirtualKeys.Prior and <= VirtualKeys.Down) or VirtualKeys.Delete;

    /// <summary>
    ///     Drops bindings with a disallowed or duplicate chord, keeping the first duplicate.
    ///     Returns what was kept and what was rejected, in the given order.
    /// </summary>
    public static (IReadOnlyList<HotkeyBinding> Kept, IReadOnlyList<HotkeyBinding> Rejected) Sanitize(
        IEnumerable<HotkeyBinding> bindings)
    {
        List<HotkeyBinding> kept = new();
        List<HotkeyBinding> rejected = new();
        HashSet<KeyChord> seen = new();
        foreach (HotkeyBinding binding in bindings)
        {
            // seen.Add returns false for a chord that was already kept, so the first binding wins.
            // Chords compare on Vk and Modifiers only, whatever the action, so Ctrl+K and
            // Ctrl+Shift+K are distinct.
            if (IsAllowed(binding.Chord) && seen.Add(binding.Chord))
            {
                kept.Add(binding);
            }
            else
            {
                rejected.Add(binding);
            }
        }

        return (kept, rejected);
    }
}
