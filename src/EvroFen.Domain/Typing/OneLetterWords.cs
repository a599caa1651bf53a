using EvroFen.Domain.Keyboard;

namespace EvroFen.Domain.Typing;

/// <summary>
/// The words of one letter each language has, so that a lone letter typed in the wrong layout can be told from
/// a real word.
/// </summary>
public static class OneLetterWords
{
    /// <summary>Whether <paramref name="letter"/> is a one-letter word of <paramref name="lang"/>, in either case.</summary>
    public static bool Contains(string letter, Lang lang) =>
        letter.Length == 1 && (lang switch
        {
            Lang.En => "ai",
            Lang.Ru => "авикосуя",
            _ => "авзійоуя",
        }).Contains(char.ToLowerInvariant(letter[0]));
}
