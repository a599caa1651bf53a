using System;
using System.Collections.Generic;
using System.Linq;

namespace EvroFen.Domain.Keyboard
{
    /// <summary>
    /// An unordered pair of keyboard layouts, stored in enum order so that EN-RU, EN-UA and
    /// RU-UA name every possible pair.
    /// </summary>
    public readonly record struct LayoutPair
    {
        /// <summary>
        /// Every possible layout pair. Filtering by installed layouts is left to the caller.
        /// </summary>
        public static IReadOnlyList<LayoutPair> All { get; } =
        [
            new(Lang.En, Lang.Ru), new(Lang.En, Lang.Uk), new(Lang.Ru, Lang.Uk),
        ];

        /// <summary>
        /// The layouts are sorted so that (Ru, En) and (En, Ru) build equal records, which equality
        /// and Connects rely on. Equal layouts are accepted here; Parse and Connects reject them.
        /// </summary>
        public LayoutPair(Lang a, Lang b)
        {
            if (a < b) (A, B) = (a, b);
            else (A, B) = (b, a);
        }

        public Lang A { get; }
        public Lang B { get; }
        /// <summary>
        /// For example, new LayoutPair(Lang.Ru, Lang.En).Code is "EN-RU".
        /// </summary>
        public string Code => $"{CodeOf(A)}-{CodeOf(B)}";

        /// <summary>
        /// x != y refuses a same-layout move, even against a pair that was built with two equal
        /// layouts.
        /// </summary>
        public bool Connects(Lang x, Lang y) => x != y && new LayoutPair(x, y) == this;

        /// <summary>
        /// Every value other than En and Ru maps to "UA".
        /// </summary>
        public static string CodeOf(Lang lang) => lang switch
        {
            Lang.En => "EN",
            Lang.Ru => "RU",
            _ => "UA",
        };

        public static LayoutPair? Parse(string text)
        {
            // Null is read as empty, which splits into one code and so yields null. " en - uk "
            // parses to EN-UA.
            var codes = (text ?? "").Split('-', StringSplitOptions.TrimEntries);
            if (codes.Length is not 2 || CodeToLang(codes[0]) is not { } a ||
                CodeToLang(codes[1]) is not { } b || a == b) return null;
            return new LayoutPair(a, b);
        }

        /// <summary>
        /// Matching ignores case, and "UK" is accepted as well as "UA".
        /// </summary>
        internal static Lang? CodeToLang(string code) => code.ToUpperInvariant() switch
        {
            "EN" => Lang.En,
            "RU" => Lang.Ru,
            "UA" or "UK" => Lang.Uk,
            _ => null,
        };
    }

    /// <summary>
    /// Ordered user policy for every possible layout pair. A pair's position is its rank as a
    /// tie-breaker, earlier first; disabled pairs stay in the list, keeping their position,
    /// but are not allowed.
    /// </summary>
    public sealed class LayoutPairs
    {
        /// <summary>
        /// Every pair is enabled, in the order of LayoutPair.All.
        /// </summary>
        public static LayoutPairs Default { get; } = new(LayoutPair.All.Select(p => (p, true)));

        public LayoutPairs(IEnumerable<(LayoutPair Pair, bool Enabled)> entries)
        {
            var ordered = new List<(LayoutPair Pair, bool Enabled)>();
            // When a pair repeats, its first entry wins and later ones are dropped, so Rank can
            // match at most one entry.
            foreach (var entry in entries)
                if (!ordered.Any(e => e.Pair == entry.Pair)) ordered.Add(entry);
            // Pairs the caller left out are appended as enabled, so every pair in All always has
            // an entry.
            foreach (var pair in LayoutPair.All)
                if (!ordered.Any(e => e.Pair == pair)) ordered.Add((pair, true));
            Entries = ordered;
        }

        public IReadOnlyList<(LayoutPair Pair, bool Enabled)> Entries { get; }

        public bool IsAllowed(Lang from, Lang to) => Rank(from, to) != int.MaxValue;

        /// <summary>
        /// The pair's position in the list, lower winning a tie, or int.MaxValue when the pair
        /// is disabled or unknown.
        /// </summary>
        public int Rank(Lang from, Lang to)
        {
            // A disabled pair gives int.MaxValue, the same as an unknown pair, so IsAllowed treats
            // both as not allowed.
            for (int i = 0; i < Entries.Count; i++)
                if (Entries[i].Pair.Connects(from, to)) return Entries[i].Enabled ? i : int.MaxValue;
            return int.MaxValue;
        }
    }
}
