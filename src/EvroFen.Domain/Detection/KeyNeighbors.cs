using EvroFen.Domain.Keyboard;

namespace EvroFen.Domain.Detection;

/// 键盘近键（docs/detection.md §5.4.9.4 / 附录 A.5.6）：<b>键盘几何，不是词表数据</b>。
/// 只用于口径 NearWordKeyboard 打开时的近词校正。
///
/// 排取值是各语言布局的排，列取值是它们共享的 QWERTY 列号。
public static class KeyNeighbors {
    // QWERTY 的三排字母键，下标即列号
    static readonly string[] Rows = [
        "qwertyuiop[]",
        "asdfghjkl;'",
        "zxcvbnm,./",
    ];

    // 语言 + 键 → 近键串。
    // 缓存：每个 Lang 至多建一次。
    static readonly Dictionary<Keyboard.Lang, Dictionary<char, string>> Cache = [];

    /// 字母在给定布局下的近键串；不在键盘上则为空串。
    public static string Of(char letter, Keyboard.Lang lang) {
        lock (Cache) {
            if (!Cache.TryGetValue(lang, out var map))
                Cache[lang] = map = Build(lang);
            return map.GetValueOrDefault(letter, "");
        }
    }

    static Dictionary<char, string> Build(Keyboard.Lang lang) {
        var map = new Dictionary<char, string>();
        for (var r = 0; r < Rows.Length; r++)
            for (var c = 0; c < Rows[r].Length; c++) {
                // 近键：同排左右、上一排同列与右一列、下一排左一列与同列（QWERTY 逐排右移半格）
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

    static char? Letter(char usLabel, Keyboard.Lang lang) =>
        Layouts.TryGetKey(usLabel, Lang.En, out var key, out _)
            ? Layouts.Render(key, false, false, lang)
            : null;
}
