using EvroFen.Domain.Detection;
using EvroFen.Domain.Keyboard;

namespace EvroFen.Domain.Typing;

/// <summary>Feature flags for one session.</summary>
public sealed record SessionOptions
{
    /// <summary>On by default.</summary>
    public bool Enabled { get; init; } = true;

    /// <summary>
    /// On by default. Provided so automatic switching can be disabled while explicit
    /// hotkeys still work.
    /// </summary>
    public bool AutoSwitch { get; init; } = true;

    /// <summary>Off by default.</summary>
    public bool DoubleShift { get; init; }

    /// <summary>On by default. Provided so learning from undo can be disabled independently.</summary>
    public bool LearnFromUndo { get; init; } = true;

    /// <summary>Explicit conversion bindings. An empty collection disables them.</summary>
    public IReadOnlyList<HotkeyBinding> Hotkeys { get; init; } = DefaultHotkeys;

    /// <summary>Returns true for words to leave untouched.</summary>
    public Func<string, bool> IsException { get; init; } = _ => false;

    /// <summary>Returns true when the given layout may be switched to.</summary>
    public Func<Lang, bool> IsLayoutAvailable { get; init; } = _ => true;

    /// <summary>The bindings a new session starts with.</summary>
    public static IReadOnlyList<HotkeyBinding> DefaultHotkeys { get; } =
    [
        new HotkeyBinding(new KeyChord(VirtualKeys.Pause, KeyModifiers.None), HotkeyAction.ConvertLastWord),
        new HotkeyBinding(new KeyChord(VirtualKeys.Pause, KeyModifiers.Shift), HotkeyAction.ConvertSelection),
        new HotkeyBinding(new KeyChord(VirtualKeys.Pause, KeyModifiers.Alt), HotkeyAction.InvertCase),
        new HotkeyBinding(new KeyChord(VirtualKeys.Scroll, KeyModifiers.Alt), HotkeyAction.Transliterate),
    ];
}
