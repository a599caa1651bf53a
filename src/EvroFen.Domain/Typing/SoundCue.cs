namespace EvroFen.Domain.Typing;

/// <summary>
/// What a sound signals: an automatic layout switch, or one the user made themselves.
/// </summary>
public enum SoundCue
{
    SwitchedToRu,
    SwitchedToEn,
    Manual,
    /// <summary>
    /// Kept last so the others keep implicit values 0–2.
    /// </summary>
    SwitchedToUk,
}
