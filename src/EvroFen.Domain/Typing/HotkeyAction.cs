namespace EvroFen.Domain.Typing;

/// <summary>What a global hotkey is bound to do.</summary>
public enum HotkeyAction
{
    /// <summary>Converts the last typed word.</summary>
    ConvertLastWord,

    /// <summary>Converts the selection.</summary>
    ConvertSelection,

    /// <summary>Inverts the case of the selection.</summary>
    InvertCase,

    /// <summary>Transliterates the selection.</summary>
    Transliterate,
}
