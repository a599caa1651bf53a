namespace EvroFen.Domain.Typing;

/// <summary>
/// The answer to a keystroke: whether the owner swallows it, and what to do about it.
/// </summary>
public readonly record struct Reaction(bool Swallow, IReadOnlyList<Effect> Effects)
{
    /// <summary>Let the keystroke through; nothing else.</summary>
    public static Reaction Pass { get; } = new(Swallow: false, Effects: []);
}
