using EvroFen.Domain.Keyboard;

namespace EvroFen.Domain.Selection;

/// <summary>
/// The operating-system details the selection conversion relies on, kept behind an interface so the
/// use case stays portable and testable.
/// </summary>
public interface ISelectionHost
{
    /// <summary>
    /// Records the window that currently holds keyboard focus, for the <see cref="SelectionStatus.WindowChanged"/>
    /// check.
    /// </summary>
    FocusContext? CaptureFocus();

    /// <summary>Waits until no hotkey modifier is down, so the source application sees a clean state before the copy.</summary>
    Task WaitForModifiersReleaseAsync();

    /// <summary>Saves the clipboard contents, so they can be put back.</summary>
    Task<ClipboardBackup> BackupClipboardAsync();

    /// <summary>The current clipboard sequence number; it moves whenever the clipboard's contents change.</summary>
    long GetClipboardSequence();

    /// <summary>Synthesises Ctrl+C to the focused window — the current selection goes to the clipboard.</summary>
    void SendCopy();

    /// <summary>Reads the text from the clipboard.</summary>
    Task<string> ReadClipboardTextAsync();

    /// <summary>Replaces the clipboard contents with <paramref name="text"/>; <see langword="false"/> if it could not be set.</summary>
    Task<bool> WriteTemporaryClipboardTextAsync(string text);

    /// <summary>Waits for the clipboard to be free again.</summary>
    Task<bool> WaitClipboardFreeAsync();

    /// <summary>Synthesises Ctrl+V to the focused window, pasting over the selection.</summary>
    void SendPaste();

    /// <summary>Types <paramref name="text"/> as key events; <see langword="false"/> if the OS refused any of them.</summary>
    bool TypeText(string text);

    /// <summary>Switches the active input method to <paramref name="lang"/>'s layout.</summary>
    void SwitchLayout(Lang lang);

    /// <summary>Whether the current user has <paramref name="lang"/>'s keyboard layout installed.</summary>
    bool IsLayoutAvailable(Lang lang);

    /// <summary>The <see cref="LayoutPairs"/> for the live layouts.</summary>
    LayoutPairs Pairs { get; }

    /// <summary>Puts back what <see cref="BackupClipboardAsync"/> saved.</summary>
    Task RestoreClipboardAsync(ClipboardBackup backup);

    /// <summary>Pauses without blocking the calling thread.</summary>
    Task DelayAsync(int milliseconds);
}

/// <summary>How a manual selection-conversion ended.</summary>
public enum SelectionStatus
{
    /// <summary>The selection was replaced and the layout switched.</summary>
    Done,

    /// <summary>The copy produced nothing — there was no selection to convert.</summary>
    NothingSelected,

    /// <summary>The window holding focus changed while waiting for the clipboard.</summary>
    WindowChanged,

    /// <summary>The clipboard could not be used.</summary>
    ClipboardUnavailable,

    /// <summary>The clipboard held sensitive content.</summary>
    SensitiveClipboard,

    /// <summary>Nothing needed to change.</summary>
    Unchanged,

    /// <summary>The operating system rejected the synthesised input.</summary>
    InputRejected,
}
