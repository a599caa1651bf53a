namespace EvroFen.Domain.Keyboard;

/// <summary>The three keyboard layouts EvroFen moves between.</summary>
public enum Lang
{
    /// <summary>English.</summary>
    En,

    /// <summary>Russian.</summary>
    Ru,

    /// <summary>Ukrainian.</summary>
    Uk,
}
