using EvroFen.Domain.Detection;
using EvroFen.Domain.Keyboard;

namespace EvroFen.Domain.Typing;

/// <summary>
/// Replaces the text immediately preceding the caret: erase <paramref name="Erase"/>
/// characters, then type <paramref name="Text"/>.
/// </summary>
public sealed record TypeText(int Erase, string Text) : Effect;

/// <summary>
/// Flips the active input language to <paramref name="Target"/>.
/// </summary>
public sealed record SwitchLayout(Lang Target) : Effect;

/// <summary>Plays the correction chime.</summary>
public sealed record PlaySound(SoundCue Cue) : Effect;

/// <summary>
/// Surfaces a closed correction episode. The owner decides what to do with it.
/// </summary>
public sealed record ReportCorrection(Correction Correction) : Effect;

/// <summary>
/// Asks the owner to record <paramref name="Word"/> as a known exception because the
/// user just undid an automatic switch on it.
/// </summary>
public sealed record LearnException(string Word) : Effect;

/// <summary>Runs an explicit selection conversion chosen by a hotkey.</summary>
public sealed record RunSelection(SelectionAction Action) : Effect;

/// <summary>
/// Reports how the last correction was received.
/// </summary>
public sealed record RecordFeedback(CorrectionFeedback Feedback) : Effect;

/// <summary>
/// Releases every modifier the engine currently believes is held, so a translated
/// character is not delivered with the user's physical modifiers applied.
/// </summary>
public sealed record ReleaseModifiers : Effect;

/// <summary>
/// Restores what <see cref="ReleaseModifiers"/> released.
/// </summary>
public sealed record RestoreModifiers : Effect;

/// <summary>
/// Arms a single swallow: the owner suppresses the next Alt release, so a
/// hotkey built on it does not activate the application menu.
/// </summary>
public sealed record MaskMenuKey : Effect;
