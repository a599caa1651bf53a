namespace EvroFen.UI;

/// <summary>The four candidate logo concepts offered through the About window.</summary>
internal enum LogoConcept
{
    /// <summary>A keycap that switches between "ё" and "Ё".</summary>
    Keycap,

    /// <summary>A magnifying glass that reveals a "Ё" cut out of the shape.</summary>
    Lens,

    /// <summary>The shape with a forked tail and a raised lower-corner pin; the pin carries color.</summary>
    Paw,

    /// <summary>A small monochrome film mark whose grid curves and lifts toward the right.</summary>
    Quiff,
}
