namespace EvroFen;

/// <summary>
/// The visual state of the tray icon.
/// </summary>
internal enum TrayState
{
    /// <summary>The colored mark: typing is being watched.</summary>
    Active,

    /// <summary>The mark on white: typing is not being watched from momentary causes.</summary>
    AutoOff,

    /// <summary>The mark drawn gray and crossed out: observation is stopped.</summary>
    Disabled,
}
