namespace EvroFen.Domain.Selection;

/// <summary>How a clipboard read ended.</summary>
public enum ClipboardState
{
    /// <summary>The clipboard holds text that could be read.</summary>
    Readable,

    /// <summary>There is no text on the clipboard.</summary>
    Empty,

    /// <summary>The clipboard content cannot be read as text.</summary>
    Unreadable,

    /// <summary>
    /// The clipboard is flagged as sensitive, such as a password copied from a manager. Surfaced as its own
    /// state rather than folded into <see cref="Unreadable"/>.
    /// </summary>
    Sensitive,
}
