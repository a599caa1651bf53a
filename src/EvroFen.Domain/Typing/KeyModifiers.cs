namespace EvroFen.Domain.Typing;

/// <summary>Which of the modifier keys a hotkey requires to be held down, as an OR-mask of the bits Windows' <c>RegisterHotKey</c> uses.</summary>
[Flags]
public enum KeyModifiers
{
    /// <summary>
    /// Bits combine by OR: Control with Shift gives 0x2 | 0x4 = 0x6.
    /// </summary>
    None = 0x0,
    Alt = 0x1,
    Control = 0x2,
    Shift = 0x4,
    Windows = 0x8,
}
