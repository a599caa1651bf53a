using System.Text;
using EvroFen.Domain.Keyboard;

namespace EvroFen.Domain.Text;

/// <summary>
/// The text transforms of the selection hotkeys that are not a layout conversion: case inversion and
/// transliteration between the Cyrillic and the Latin script.
/// </summary>
public static class TextTools
{
    private static readonly Dictionary<char, string> RussianToLatin = Table(
        "а a б b в v г g д d е e ё yo ж zh з z и i й y к k л l м m н n о o п p р r с s т t у u ф f х kh ц ts ч ch ш sh щ shch ъ - ы y ь - э e ю yu я ya");

    private static readonly Dictionary<char, string> UkrainianToLatin = Table(
        "а a б b в v г h ґ g д d е e є ye ж zh з z и y і i ї yi й y к k л l м m н n о o п p р r с s т t у u ф f х kh ц ts ч ch ш sh щ shch ь - ю yu я ya ' -");

    /// <summary>Latin letter groups, longest first, and the Cyrillic letter each is read as.</summary>
    private static readonly (string Latin, char Cyrillic)[] LatinToCyrillic =
    [
        ("shch", 'щ'), ("zh", 'ж'), ("kh", 'х'), ("ts", 'ц'), ("ch", 'ч'), ("sh", 'ш'), ("yu", 'ю'), ("ya", 'я'),
        ("yo", 'ё'), ("a", 'а'), ("b", 'б'), ("c", 'ц'), ("d", 'д'), ("e", 'е'), ("f", 'ф'), ("g", 'г'), ("h", 'х'),
        ("i", 'и'), ("j", 'й'), ("k", 'к'), ("l", 'л'), ("m", 'м'), ("n", 'н'), ("o", 'о'), ("p", 'п'), ("q", 'к'),
        ("r", 'р'), ("s", 'с'), ("t", 'т'), ("u", 'у'), ("v", 'в'), ("w", 'в'), ("x", 'х'), ("y", 'ы'), ("z", 'з'),
    ];

    /// <summary>Swaps the case of every letter.</summary>
    public static string InvertCase(string text)
    {
        var sb = new StringBuilder(text.Length);
        foreach (var c in text)
            sb.Append(char.IsUpper(c) ? char.ToLowerInvariant(c) : char.IsLower(c) ? char.ToUpperInvariant(c) : c);
        return sb.ToString();
    }

    /// <summary>
    /// Writes Cyrillic text (Russian or Ukrainian, as <see cref="Layouts.ScriptOf"/> reads it) in Latin letters, and
    /// Latin text in Cyrillic ones. Text with no letters comes back as it is.
    /// </summary>
    public static string Transliterate(string text) => Layouts.ScriptOf(text) switch
    {
        null => text,
        Lang.En => ToCyrillic(text),
        Lang.Uk => ToLatin(text, UkrainianToLatin),
        _ => ToLatin(text, RussianToLatin),
    };

    private static string ToLatin(string text, Dictionary<char, string> table)
    {
        var sb = new StringBuilder(text.Length * 2);
        for (int i = 0; i < text.Length; i++)
        {
            var c = text[i];
            if (!table.TryGetValue(char.ToLowerInvariant(c), out var latin))
            {
                sb.Append(c);
                continue;
            }
            if (char.IsUpper(c) && latin.Length > 0)
                latin = IsUpperAt(text, i - 1) || IsUpperAt(text, i + 1)
                    ? latin.ToUpperInvariant()
                    : char.ToUpperInvariant(latin[0]) + latin[1..];
            sb.Append(latin);
        }
        return sb.ToString();
    }

    private static string ToCyrillic(string text)
    {
        var sb = new StringBuilder(text.Length);
        for (int i = 0; i < text.Length;)
        {
            var (latin, cyrillic) = LatinToCyrillic.FirstOrDefault(p =>
                string.Compare(text, i, p.Latin, 0, p.Latin.Length, StringComparison.OrdinalIgnoreCase) == 0);
            if (latin is null)
            {
                sb.Append(text[i++]);
                continue;
            }
            sb.Append(char.IsUpper(text[i]) ? char.ToUpperInvariant(cyrillic) : cyrillic);
            i += latin.Length;
        }
        return sb.ToString();
    }

    private static bool IsUpperAt(string text, int index) =>
        index >= 0 && index < text.Length && char.IsUpper(text[index]);

    /// <summary>Reads "letter latin …" pairs; "-" stands for a letter written as nothing.</summary>
    private static Dictionary<char, string> Table(string pairs)
    {
        var parts = pairs.Split(' ');
        var table = new Dictionary<char, string>();
        for (int i = 0; i < parts.Length; i += 2)
            table[parts[i][0]] = parts[i + 1] == "-" ? "" : parts[i + 1];
        return table;
    }
}
