using EvroFen.Domain.Keyboard;

namespace EvroFen.Domain.Detection;

/// <summary>
/// Decides whether a run of keystrokes was typed in the wrong layout and what it would have
/// produced in another one
/// </summary>
public sealed class LayoutDetector
{
    /// <summary>
    /// One model per language. Every language here that <see cref="Pairs"/> allows is tried as a
    /// conversion target
    /// </summary>
    private readonly IReadOnlyDictionary<Lang, LanguageModel> _models;

    private const string NaturalLeading = "'\"";
    private const string NaturalTrailing = ".,;:'\"";

    public DetectionPolicy Policy { get; }

    public IEnumerable<Lang> Languages => _models.Keys;

    public LayoutDetector(LanguageModel en, LanguageModel ru, DetectionPolicy policy)
        : this(new Dictionary<Lang, LanguageModel> { [Lang.En] = en, [Lang.Ru] = ru }, policy)
    { }

    public LayoutDetector(
        IReadOnlyDictionary<Lang, LanguageModel> models,
        DetectionPolicy policy,
        LayoutPairs? pairs = null)
    {
        _models = models;
        Policy = policy;
        Pairs = pairs ?? LayoutPairs.Default;
    }

    /// <summary>Which layout pairs this instance may convert across. Defaults to every pair</summary>
    public LayoutPairs Pairs { get; }

    /// <summary>A copy of this detector restricted to <paramref name="pairs"/> (same models and policy)</summary>
    public LayoutDetector WithPairs(LayoutPairs pairs) => new(_models, Policy, pairs);

    /// <summary>
    /// Creates a detector from the models that ship with the library, for the given languages
    /// (default: English and Russian). A language listed more than once gets one model
    /// </summary>
    public static LayoutDetector WithBuiltInModels(DetectionPolicy policy)
        => WithBuiltInModels(policy, Lang.En, Lang.Ru);

    public static LayoutDetector WithBuiltInModels(DetectionPolicy policy, params Lang[] languages)
    {
        // Distinct keeps ToDictionary from throwing on a repeated language.
        return new LayoutDetector(
            languages.Distinct().ToDictionary(lang => lang, LanguageModels.For),
            policy,
            null);
    }

    /// <summary>Overrides only the policy, keeping the (shared) models. Used by tests and calibration</summary>
    public LayoutDetector WithPolicy(DetectionPolicy policy) => new(_models, policy, Pairs);

    /// <param name="preferredCyrillic">
    /// When given and one of the converting hypotheses targets that language, that hypothesis is
    /// chosen and the result targets that language
    /// </param>
    /// <param name="cyrillicContext">
    /// Ukrainian-vs-Russian evidence of the surrounding text, passed on to every pair that is
    /// evaluated
    /// </param>
    public Verdict Evaluate(
        IReadOnlyList<KeyStroke> keys,
        Func<string, bool>? isException = null,
        Lang? preferredCyrillic = null,
        double cyrillicContext = 0)
    {
        // One key cannot be judged. Every key must also be in one layout that has a model.
        if (keys.Count < 2)
            return No(VerdictReason.TooShort);
        Lang lang = keys[0].Lang;
        for (int i = 1; i < keys.Count; i++)
            if (keys[i].Lang != lang)
                return No(VerdictReason.MixedLayouts);
        if (!_models.ContainsKey(lang))
            return No(VerdictReason.UnsupportedLayout);

        string cur = Layouts.Render(keys);
        // Digits render the same in every layout, so such tokens are left alone.
        if (cur.Any(char.IsDigit))
            return No(VerdictReason.Digits);

        string curCore = Core(cur);
        if (curCore.Length == 0)
            return No(VerdictReason.NoLetters);
        // Edge keys that another layout renders as punctuation are dropped first, so they don't
        // spoil the case pattern.
        if (!CaseLooksNatural(CaseText(keys, lang)))
            return No(VerdictReason.UnusualCase);

        // Exceptions are what the user refused to convert; they are matched on the normalized
        // core, so edge punctuation doesn't hide them
        if (isException?.Invoke(LanguageModel.Normalize(curCore)) == true)
            return No(VerdictReason.Exception);

        // One hypothesis per other layout this one may be converted into
        List<(string Alt, Verdict Verdict)> candidates = [];
        foreach (Lang target in Layouts.All)
        {
            if (target == lang || !_models.ContainsKey(target) || !Pairs.IsAllowed(lang, target))
                continue;
            string alt = Layouts.Render(keys.Select(k => k.In(target)));
            // Keys that render the same in both layouts give no hypothesis.
            if (alt == cur)
                continue;
            candidates.Add((alt, EvaluatePair(lang, target, cur, curCore, alt, cyrillicContext)));
        }
        if (candidates.Count == 0)
            return No(VerdictReason.NoOtherLayout);
        // Different targets can render the same text, so hypotheses are grouped by text. A group
        // counts as converting when any member converts.
        List<IGrouping<string, (string Alt, Verdict Verdict)>> converting = [.. candidates
            .GroupBy(c => c.Alt)
            .Where(g => g.Any(c => c.Verdict.Convert))];
        // Nothing converts: the refusal with the highest other-layout score is returned so its
        // reason and scores are reported.
        if (converting.Count == 0)
            return candidates.MaxBy(c => c.Verdict.AltScore).Verdict;

        // Readings that converted as known words are preferred over statistical ones. Among them the
        // group targeting the preferred Cyrillic language wins; otherwise the best-ranked pair, then
        // the most frequent word, then the best score. A group whose word is more than KnownRatio
        // times as frequent still takes over
        List<IGrouping<string, (string Alt, Verdict Verdict)>> knownPositive = [.. converting
            .Where(g => g.Any(c => c.Verdict.Convert && c.Verdict.AltFrequency > 0))];
        List<IGrouping<string, (string Alt, Verdict Verdict)>> considered =
            knownPositive.Count > 0 ? knownPositive : converting;
        IGrouping<string, (string Alt, Verdict Verdict)> group =
            considered.FirstOrDefault(g =>
                preferredCyrillic is { } p && g.Any(c => c.Verdict.Target == p)) ??
            considered
                .OrderBy(g =>
                    g.Min(c => Pairs.Rank(lang, c.Verdict.Target!.Value)))
                .ThenByDescending(g => g.Max(c => c.Verdict.AltFrequency))
                .ThenByDescending(g => g.Max(c => c.Verdict.AltScore))
                .First();
        // The KnownRatio override: with group frequency 2, best 25 and KnownRatio 10, 25 > 20 so
        // the best group wins. When every considered group has frequency 0, 0 > 0 fails and the
        // ranked choice stands.
        IGrouping<string, (string Alt, Verdict Verdict)>? best = considered.MaxBy(MaxAltFrequency);
        if (best != null && MaxAltFrequency(best) > MaxAltFrequency(group) * Policy.KnownRatio)
            group = best;
        // The group came from the converting list, so the filtered sequence is never empty.
        Verdict chosen = group.Where(c => c.Verdict.Convert).MaxBy(c => c.Verdict.AltFrequency).Verdict;
        // The reported target may differ from chosen's own target. It can be any member of the
        // group, even one that refused, since all members produce the same text.
        Lang resolved = preferredCyrillic is { } pref && group.Any(c => c.Verdict.Target == pref)
            ? pref
            : group.MinBy(c => Pairs.Rank(lang, c.Verdict.Target!.Value)).Verdict.Target!.Value;
        return chosen with { Target = resolved };
    }

    /// <param name="cyrillicContext">
    /// The surrounding text's Ukrainian-vs-Russian evidence (positive favours Ukrainian). It only
    /// counts when both layouts are Cyrillic: for a Ukrainian target as it is, for a Russian one
    /// with the sign flipped
    /// </param>
    private Verdict EvaluatePair(Lang lang, Lang target, string cur, string curCore, string alt, double cyrillicContext)
    {
        DetectionPolicy policy = Policy;
        double scCur = double.NaN, scAlt = double.NaN, frAlt = 0;

        // These local functions capture scCur, scAlt and frAlt by reference, so a verdict reports
        // whatever the scores are at the moment it is returned, NaN and 0 before scoring.
        Verdict Yes(VerdictReason reason) => new(true, reason, scCur, scAlt, target, frAlt);
        Verdict No(VerdictReason reason) => new(false, reason, scCur, scAlt, target, frAlt);

        string altCore = Core(alt);
        // Never below two letters, whatever the policy says.
        if (altCore.Length < Math.Max(2, policy.MinWordLength))
            return No(VerdictReason.TooShort);

        LanguageModel curModel = _models[lang], altModel = _models[target];
        scCur = curModel.Score(curCore);
        scAlt = altModel.Score(altCore);
        if (double.IsNegativeInfinity(scAlt))
            return No(VerdictReason.InvalidCharacters);

        // A current reading the model can't score gets a floor score instead; the statistical
        // route then asks for a higher threshold
        bool currentUnmodeled = double.IsNegativeInfinity(scCur);
        // The floor keeps the score differences finite.
        if (currentUnmodeled)
            scCur = -10;

        var curTrim = ClassifyTrim(cur, curCore, lang);
        var altTrim = ClassifyTrim(alt, altCore, target);

        bool cyrillic = lang.IsCyrillic() && target.IsCyrillic();
        // Zero unless both layouts are Cyrillic. Positive context favours Ukrainian, so its sign
        // is flipped for a Russian target.
        double currentEvidence = !cyrillic ? 0 : target == Lang.Uk ? cyrillicContext : -cyrillicContext;
        // NaN outside the Cyrillic case; it is read only behind a cyrillic check.
        double cyrillicMargin = cyrillic
            ? scAlt - scCur + policy.CyrillicContextWeight * currentEvidence
            : double.NaN;

        // The apostrophe is a letter in Ukrainian, so a Ukrainian reading with one at its edge is
        // not taken as a complete word
        bool apostropheAtEdge = target == Lang.Uk && altCore.Length != alt.Length && alt.Trim('\'').Length != alt.Length;
        if (apostropheAtEdge)
            return No(VerdictReason.ApostropheAtEdge);

        // A current reading cut out of odd punctuation is treated as unknown, even if its core is
        // a word.
        double curFrequency = curTrim == Trim.Unnatural ? 0 : curModel.Frequency(curCore);
        double altFrequency = altModel.Frequency(altCore);
        frAlt = altFrequency;

        if (altFrequency > 0)
        {
            if (curFrequency > 0)
            {
                // Both readings are known words: convert only when the other one is clearly more
                // frequent (a larger ratio is asked of a trimmed current reading), tilted by the
                // Cyrillic context, and only when the other reading carries no edge punctuation
                double knownRatio = curTrim == Trim.None ? policy.KnownRatio : policy.TrimmedKnownRatio;
                // The comparison is strict. With alt 50, current 5 and ratio 10 the log ratio
                // equals log 10 and fails unless the context evidence tips it.
                bool otherMuchMoreFrequent = Math.Log(altFrequency / curFrequency) + policy.CyrillicContextKnownWeight * currentEvidence > Math.Log(knownRatio);
                return otherMuchMoreFrequent && altTrim == Trim.None
                    ? Yes(VerdictReason.OtherMuchMoreFrequent)
                    : No(VerdictReason.BothKnown);
            }

            // The current reading is unknown. A rare other reading is still refused when it carries
            // odd edge punctuation, is a rare two-letter word, or doesn't read better than the
            // current one
            if (altTrim == Trim.Unnatural && altFrequency < policy.CommonFrequency)
                return No(VerdictReason.PunctuationAtEdges);
            if (altCore.Length == 2 && altFrequency < policy.MinShortFrequency)
                return No(VerdictReason.RareShortWord);
            if (cyrillic
                && cyrillicMargin <= policy.EffectiveCyrillicMargin
                && altFrequency < policy.CommonFrequency)
                return No(VerdictReason.LooksLikeItsLanguage);
            if (!(cyrillic ? cyrillicMargin > 0 : scAlt - scCur > 0) && altFrequency < policy.CommonFrequency)
                return No(VerdictReason.CurrentMorePlausible);
            // A lookup-only word of the other language loses to a near miss of a frequent word of
            // the language being typed
            if (!altModel.IsLookupOnly(altCore) || !NearOwnWord(curModel, curCore))
                return Yes(VerdictReason.InOtherDictionary);
            return No(VerdictReason.NearOwnWord);
        }

        // The typed reading is a word and the other is not, so it is kept.
        if (curFrequency > 0)
            return No(VerdictReason.KnownWord);

        // Neither reading is known: only a clean Latin reading may be converted, on statistics
        if (altTrim != Trim.None)
            return No(VerdictReason.PunctuationAtEdges);
        if (cyrillic)
            return No(VerdictReason.CyrillicNeedsDictionary);

        double goodThreshold = currentUnmodeled
            ? policy.GoodThreshold + policy.InteriorPunctuationPenalty
            : policy.GoodThreshold;
        // The statistical route needs three or more letters, a good absolute score and a margin
        // over the current reading.
        if (altCore.Length >= 3 && scAlt > goodThreshold && scAlt - scCur > policy.Margin)
            return NearOwnWord(curModel, curCore)
                ? No(VerdictReason.NearOwnWord)
                : Yes(VerdictReason.Statistics);

        return No(VerdictReason.NotSure);
    }

    /// <summary>
    /// Packages a Cyrillic word with its dictionary context for the disambiguation
    /// </summary>
    public CyrillicWord? DescribeCyrillic(IReadOnlyList<KeyStroke> keys)
    {
        // Only bursts typed in a Cyrillic layout qualify, and both Russian and Ukrainian models
        // are needed.
        if (keys.Count == 0 || !keys[0].Lang.IsCyrillic())
            return null;
        if (!_models.TryGetValue(Lang.Ru, out var ru) || !_models.TryGetValue(Lang.Uk, out var uk))
            return null;

        // Only the word is lowercased; the Russian frequency is looked up on the core as typed.
        string core = Core(Layouts.Render(keys.Select(k => k.In(Lang.Ru))));
        string uCore = Core(Layouts.Render(keys.Select(k => k.In(Lang.Uk))));
        return new CyrillicWord(
            core.ToLowerInvariant(), LanguageEvidence(keys),
            ru.Frequency(core), uk.Frequency(uCore),
            keys[0].Lang == Lang.Uk);
    }

    /// <summary>Ukrainian-vs-Russian language evidence for a burst of physical keys</summary>
    public double LanguageEvidence(IReadOnlyList<KeyStroke> keys)
    {
        if (keys.Count == 0
            || !_models.TryGetValue(Lang.Ru, out var ru)
            || !_models.TryGetValue(Lang.Uk, out var uk))
            return 0;
        if (!keys[0].Lang.IsCyrillic())
            return 0;

        double ruFrequency = ru.Frequency(Core(Layouts.Render(keys.Select(k => k.In(Lang.Ru)))));
        double ukFrequency = uk.Frequency(Core(Layouts.Render(keys.Select(k => k.In(Lang.Uk)))));

        const double smooth = 1e-6;
        // With no evidence either way the result is exactly 0 rather than ln 1 from the smoothing.
        if (ruFrequency == 0 && ukFrequency == 0)
            return 0;

        // The smoothing keeps one zero frequency finite. With Ukrainian 1e-4 and Russian 0 the log
        // is ln 101 ≈ 4.6, then clamped to the policy limit.
        return Math.Clamp(Math.Log((ukFrequency + smooth) / (ruFrequency + smooth)), -Policy.CyrillicEvidenceLimit, Policy.CyrillicEvidenceLimit);
    }

    /// <summary>
    /// The part between the first and the last letter; with nothing but punctuation it is empty
    /// </summary>
    public static string Core(string s)
    {
        // "'hello,'" gives "hello", "don't" keeps its interior apostrophe and "..." gives an empty
        // string.
        int begin = 0, end = s.Length;
        while (begin < end && !char.IsLetter(s[begin]))
            begin++;
        while (end > begin && !char.IsLetter(s[end - 1]))
            end--;
        return s[begin..end];
    }

    /// <summary>
    /// The typed text without the edge keys that another layout renders as natural leading or
    /// trailing punctuation, so that the case is judged on the word alone
    /// </summary>
    private string CaseText(IReadOnlyList<KeyStroke> keys, Lang lang)
    {
        // Only the other modeled languages count, and a key that renders nothing there is not
        // natural.
        bool Natural(KeyStroke k, string natural) =>
            _models.Keys.Any(l => l != lang && k.In(l).Render() is char c && natural.Contains(c));

        // At least one key is always kept, so a lone punctuation-like key is still judged.
        int begin = 0, end = keys.Count;
        while (end - begin > 1 && Natural(keys[begin], NaturalLeading)) begin++;
        while (end - begin > 1 && Natural(keys[end - 1], NaturalTrailing)) end--;
        return Layouts.Render(keys.Skip(begin).Take(end - begin));
    }

    /// <summary>How a reading's core sits in its token: whole, edged by natural punctuation, or edged by something else</summary>
    private enum Trim { None, Natural, Unnatural }

    /// <summary>
    /// Where a reading's token had punctuation stripped off. On the Ukrainian layout the apostrophe
    /// is a letter, so it never counts as natural edge punctuation there
    /// </summary>
    private static Trim ClassifyTrim(string full, string core, Lang layout)
    {
        bool apostropheIsKey = layout == Lang.Uk;
        bool Stripped(char c, string set) => set.Contains(c) && !(apostropheIsKey && c == '\'');
        if (core.Length == full.Length)
            return Trim.None;
        // The core begins at the first letter and only non-letters come before it, so the first
        // ordinal match is the core's own position.
        int start = full.IndexOf(core, StringComparison.Ordinal);
        bool natural = full[..start].All(c => Stripped(c, NaturalLeading))
            && full[(start + core.Length)..].All(c => Stripped(c, NaturalTrailing));
        return natural ? Trim.Natural : Trim.Unnatural;
    }

    /// <summary>
    /// Whether the core is within the policy's length bounds and close on the keyboard to a
    /// frequent word of the given model
    /// </summary>
    private bool NearOwnWord(LanguageModel model, string core)
    {
        DetectionPolicy p = Policy;
        // A PositiveInfinity minimum frequency turns the near-word check off.
        return !double.IsPositiveInfinity(p.NearWordMinFrequency)
            && core.Length >= p.NearWordMinLength && core.Length <= p.NearWordMaxLength
            && model.HasFrequentNeighbor(core, p.NearWordMinFrequency, p.NearWordKeyboard);
    }

    /// <summary>
    /// Whether the letters show a natural case pattern: all lowercase, capitalized, or all caps
    /// </summary>
    private static bool CaseLooksNatural(string s)
    {
        char[] letters = [.. s.Where(char.IsLetter)];
        // Zero or one letter cannot show an unusual case.
        if (letters.Length <= 1)
            return true;
        bool lower = letters.All(char.IsLower);
        bool upper = letters.All(char.IsUpper);
        bool capitalized = char.IsUpper(letters[0]) && letters.Skip(1).All(char.IsLower);
        return lower || upper || capitalized;
    }

    internal static bool HasKnownConversion(IGrouping<string, (string Alt, Verdict Verdict)> g) => g.Any(c => c.Verdict.Convert && c.Verdict.AltFrequency > 0);
    internal static double MaxAltFrequency(IGrouping<string, (string Alt, Verdict Verdict)> g) => g.Max(c => c.Verdict.AltFrequency);
    /// <summary>
    /// A refusal made before any pair is scored carries no scores and no target.
    /// </summary>
    internal static Verdict No(VerdictReason reason) => new(false, reason, double.NaN, double.NaN, null, 0);
}
