namespace EvroFen.Domain.Detection;

/// <summary>
/// Which of the two Cyrillic layouts the line being typed looks native to — the signal for choosing between
/// the two where one Latin layout feeds both. <see cref="Observe"/> is called for recognized Cyrillic words,
/// <see cref="Value"/> is read when a decision needs it, and <see cref="EndSentence"/> clears the context.
/// </summary>
public interface ICyrillicContext
{
    /// <summary>The current leaning of the line between the two Cyrillic layouts.</summary>
    double Value { get; }

    /// <summary>Takes a recognized Cyrillic word into the context.</summary>
    void Observe(CyrillicWord? word, bool endsSentence, DetectionPolicy policy);

    /// <summary>Clears the context, as if the line had just started.</summary>
    void EndSentence(DetectionPolicy policy);
}

/// <summary>Why detection reached its verdict about a word.</summary>
public enum VerdictReason
{
    TooShort,
    MixedLayouts,
    UnsupportedLayout,
    Digits,
    NoLetters,
    UnusualCase,
    Exception,
    NoOtherLayout,
    InvalidCharacters,
    ApostropheAtEdge,
    OtherMuchMoreFrequent,
    BothKnown,
    PunctuationAtEdges,
    RareShortWord,
    LooksLikeItsLanguage,
    InOtherDictionary,
    CurrentMorePlausible,
    KnownWord,
    CyrillicNeedsDictionary,
    Statistics,
    NotSure,
    NearOwnWord,
}

/// <summary>
/// How much automatic correction to apply, from least to most: <see cref="Careful"/>, <see cref="Normal"/> and
/// <see cref="Bold"/>.
/// </summary>
public enum Sensitivity
{
    Careful,
    Normal,
    Bold,
}
