namespace EvroFen.Domain.Detection;

/// The thresholds a word is judged by: built-in levels → For(sensitivity,…) → user overrides
/// → preset. Default is the preset.
public sealed record DetectionPolicy(
    double KnownRatio,
    double MinShortFrequency,
    double CommonFrequency,
    double GoodThreshold,
    double Margin,
    int MinWordLength,
    double TrimmedKnownRatio,
    double InteriorPunctuationPenalty,
    // —— Cyrillic thresholds: null means no value of its own (it follows Margin) ——
    // the floor of the score difference between the two Cyrillic readings
    double? CyrillicMargin = null,
    // the weight of the context evidence
    double CyrillicContextWeight = 1.0,
    // the factor on the context evidence when it tilts a comparison of two known words
    double CyrillicContextKnownWeight = 1.5,
    // the cap on the context evidence
    double CyrillicEvidenceLimit = 4.0,
    // the share of the context kept from one word to the next
    double CyrillicContextDecay = 0.8,
    // the decay at a sentence boundary (sentences are independent)
    double CyrillicSentenceDecay = 0.25,
    // near-word correction thresholds
    int NearWordMinLength = 3,
    int NearWordMaxLength = 20,
    double NearWordMinFrequency = 1e-5,
    bool NearWordKeyboard = true) {

    /// Follows Margin when not set on its own.
    public double EffectiveCyrillicMargin => CyrillicMargin ?? Margin;

    /// Interpolates by position between the two adjacent levels (the deeper and the shallower one):
    /// the ratios geometrically, the rest linearly.
    public static DetectionPolicy For(Sensitivity sensitivity, bool fixShortWords, double caution = 0.0) {
        var position = Math.Clamp(Position(sensitivity) + caution, -1.0, 1.0);
        (double Margin, double Known, double Threshold, double Rarity) deep, shallow;
        double t;
        if (position <= 0) {
            deep = Levels(Sensitivity.Bold);
            shallow = Levels(Sensitivity.Normal);
            t = position + 1;
        } else {
            deep = Levels(Sensitivity.Normal);
            shallow = Levels(Sensitivity.Careful);
            t = position;
        }
        return new DetectionPolicy(
            KnownRatio: Geometric(deep.Known, shallow.Known, t),
            MinShortFrequency: 1e-5,
            CommonFrequency: 1e-4,
            GoodThreshold: Linear(deep.Threshold, shallow.Threshold, t),
            Margin: Linear(deep.Margin, shallow.Margin, t),
            MinWordLength: fixShortWords ? 2 : 3,
            // the interior punctuation penalty does not change with the level
            TrimmedKnownRatio: Geometric(deep.Rarity, shallow.Rarity, t),
            InteriorPunctuationPenalty: 0.5,
            // Cyrillic thresholds
            CyrillicMargin: null, // left for an advanced override
            // the context evidence does not change with the level
            CyrillicContextWeight: 1.0,
            CyrillicContextKnownWeight: 1.5,
            CyrillicEvidenceLimit: 4.0,
            CyrillicContextDecay: 0.8,
            CyrillicSentenceDecay: 0.25,
            NearWordMinLength: 3, // two-letter words are left out, as measured
            NearWordMaxLength: 20,
            NearWordMinFrequency: 1e-5,
            NearWordKeyboard: true);
    }

    /// The level's position on [-1, 1].
    static double Position(Sensitivity sensitivity) => sensitivity switch {
        Sensitivity.Careful => 1,
        Sensitivity.Bold => -1,
        _ => 0,
    };

    /// The levels' own values.
    static (double Margin, double Known, double Threshold, double Rarity) Levels(Sensitivity sensitivity) => sensitivity switch {
        Sensitivity.Careful => (1.3, 400.0, -3.6, 3.0),
        Sensitivity.Bold => (0.6, 60.0, -4.3, 1.2),
        _ => (0.9, 150.0, -4.0, 1.5),
    };

    static double Linear(double a, double b, double t) => t <= 0 ? a : t >= 1 ? b : a + (b - a) * t;

    static double Geometric(double a, double b, double t) =>
        t <= 0 ? a : t >= 1 ? b : Math.Exp(Math.Log(a) + (Math.Log(b) - Math.Log(a)) * t);

    public static DetectionPolicy Default { get; } = For(Sensitivity.Normal, true);
}
