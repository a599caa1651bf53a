namespace EvroFen.Domain.Typing;

/// <summary>
/// What to do with a manual selection. The hotkeys are bound separately (<see cref="HotkeyAction"/>).
/// </summary>
public enum SelectionAction
{
    /// <summary>Converts the selection to the other keyboard layout.</summary>
    ConvertLayout,

    /// <summary>Inverts the case of the selection.</summary>
    InvertCase,

    /// <summary>Transliterates the selection.</summary>
    Transliterate,
}
