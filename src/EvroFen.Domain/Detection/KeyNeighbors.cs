using EvroFen.Domain.Keyboard;

namespace EvroFen.Domain.Detection;

/// Neighbouring keys: <b>keyboard geometry, not word-list data</b>.
/// Used only by the near-word correction, while NearWordKeyboard is on.
///
/// The rows are those of each language's layout; the columns are the QWERTY column numbers they share.
public static class KeyNeighbors {
    // The three rows of QWERTY letter keys; the index is the column number
    static readonly string[] Rows = [
        "qwertyuiop[]",
        "asdfghjkl;'",
        "zxcvbnm,./",
    ];

    // Language + key → the neighbouring keys.
    // A cache: built at most once for each Lang.
    static readonly Dictionary<Lang, Dictionary<char, string>> Cache = [];

    /// The letters next to a letter in the given layout; empty when it is not on the keyboard.
    public static string Of(char letter, Lang lang) {
        lock (Cache) {
            if (!Cache.TryGetValue(lang, out var map))
                Cache[lang] = map = Build(lang);
            return map.GetValueOrDefault(letter, "");
        }
    }

    static Dictionary<char, string> Build(Lang lang) {
        var map = new Dictionary<char, string>();
        for (var r = 0; r < Rows.Length; r++)
            for (var c = 0; c < Rows[r].Length; c++) {
                // Neighbours: left and right in the row, the same and the next column in the row above, the previous
                // and the same column in the row below (each QWERTY row is shifted half a key to the right)
                var keys = new List<char>();
                Add(r, c - 1);
                Add(r, c + 1);
                Add(r - 1, c);
                Add(r - 1, c + 1);
                Add(r + 1, c - 1);
                Add(r + 1, c);

                var self = Letter(Rows[r][c], lang);
                if (self is not null)
                    map[self.Value] = new string(keys.Select(k => Letter(k, lang)).OfType<char>().Where(char.IsLetter).ToArray());

                void Add(int row, int col) {
                    if (row >= 0 && row < Rows.Length && col >= 0 && col < Rows[row].Length)
                        keys.Add(Rows[row][col]);
                }
            }
        return map;
    }

    static char? Letter(char usLabel, Lang lang) =>
        Layouts.TryGetKey(usLabel, Lang.En, out var key, out _)
            ? Layouts.Render(key, false, false, lang)
            : null;
}
