namespace EvroFen.UI;

/// <summary>The four candidate logo concepts <see cref="LogoArt"/> draws; <see cref="LogoArt.Current"/> is the chosen one.</summary>
internal enum LogoConcept
{
    /// <summary>A keycap with "Q" and the red letter "Й".</summary>
    Keycap,

    /// <summary>A keycap with "Q", and a magnifying glass with "Й" in its lens over the cap's lower right.</summary>
    Lens,

    /// <summary>Four small keycaps as toes above a larger pad cap carrying "Й".</summary>
    Paw,

    /// <summary>A keycap with a swept dark quiff over its top edge.</summary>
    Quiff,
}
