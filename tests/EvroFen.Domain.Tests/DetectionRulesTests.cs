/*
 * Checks the detector's rules for leaving a word as typed and the session's rules on where a word
 * may be switched to. Words are fed to one shared detector, or typed through a Typist that carries
 * the session's effects out on a text buffer. Each verdict reason, the exception hook, password
 * fields, excluded or missing layouts, carried one-letter words and quotes, idle decay of the
 * Cyrillic context, keyboard neighbours and background warm-up errors get a test of their own.
 */
using EvroFen.Domain.Detection;
using EvroFen.Domain.Keyboard;
using EvroFen.Domain.Typing;

namespace EvroFen.Domain.Tests;

/// <summary>The rules the typing jobs rest on: when a word is kept, and where it may go.</summary>
public sealed class DetectionRulesTests
{
    private static readonly LayoutDetector Detector = LayoutDetector.WithBuiltInModels(DetectionPolicy.For(Sensitivity.Normal, false));

    /// <summary>
    /// Maps each character to the key and Shift state that produce it on the given layout; a
    /// character with no key throws with the whole typed text, so a bad test input fails at once
    /// instead of yielding a shorter word.
    /// </summary>
    private static List<KeyStroke> Keys(string typed, Lang lang) =>
        [.. typed.Select(c => Layouts.TryGetKey(c, lang, out var vk, out var shift) ? new KeyStroke(vk, shift, false, lang) : throw new ArgumentException(typed))];

    /// <summary>
    /// Every case is typed on English keys and must be left alone for exactly one reason: a single
    /// letter, a digit, mixed case inside the word, or a word the verdict reports as known in both
    /// languages.
    /// </summary>
    [Theory]
    [InlineData("g", VerdictReason.TooShort)]
    [InlineData("ghb1", VerdictReason.Digits)]
    [InlineData("gHbDtN", VerdictReason.UnusualCase)]
    [InlineData("here", VerdictReason.BothKnown)]
    public void AWordIsKeptForItsReason(string typed, VerdictReason reason)
    {
        var verdict = Detector.Evaluate(Keys(typed, Lang.En));
        Assert.False(verdict.Convert);
        Assert.Equal(reason, verdict.Reason);
    }

    [Fact]
    public void AnExceptionIsMatchedOnTheNormalizedWord()
    {
        // The predicate sees the normalized word: the leading quote is dropped and the capital
        // lowered, so "\"Ghbdtn" arrives as "ghbdtn" and matches.
        var verdict = Detector.Evaluate(Keys("\"Ghbdtn", Lang.En), word => word == "ghbdtn");
        Assert.Equal(VerdictReason.Exception, verdict.Reason);
    }

    [Fact]
    public void NothingTypedInAPasswordFieldIsKept()
    {
        var typist = new Typist(Lang.En);
        typist.Session.InPasswordField = true;
        // Pause is pressed both inside the password field and after leaving it, so the word must
        // be neither converted there nor remembered for a later Pause.
        typist.Type("ghbdtn ").Press(VirtualKeys.Pause);
        typist.Session.InPasswordField = false;
        typist.Press(VirtualKeys.Pause);
        Assert.Equal("ghbdtn ", typist.ToString());
        Assert.DoesNotContain(typist.Effects, e => e is TypeText);
    }

    [Fact]
    public void AnExcludedPairOrALayoutNotInstalledIsNotSwitchedTo()
    {
        // The En–Ru pair is listed with false, which excludes it, so the word stays as typed.
        var excluded = new LayoutPairs([(new LayoutPair(Lang.En, Lang.Ru), false)]);
        Assert.Equal("ghbdtn ", new Typist(Lang.En, pairs: excluded).Type("ghbdtn ").ToString());

        // The availability predicate rejects Russian, so no switch to it is made even though the
        // pair is allowed.
        var noRussian = new SessionOptions { IsLayoutAvailable = lang => lang != Lang.Ru };
        Assert.Equal("ghbdtn ", new Typist(Lang.En, noRussian).Type("ghbdtn ").ToString());
    }

    [Fact]
    public void OneLetterWordsTypedInTheWrongLayoutGoAlongWithTheNextWord()
    {
        // The held one-letter word "z" is converted together with the following word, while "y" is
        // left as it is and only the next word changes.
        Assert.Equal("я привет ", new Typist(Lang.En).Type("z ghbdtn ").ToString());
        Assert.Equal("y привет ", new Typist(Lang.En).Type("y ghbdtn ").ToString());
        // With AutoSwitch off nothing changes at all; the next line shows that, with AutoSwitch
        // on, "a" still stays and only the following word is converted.
        Assert.Equal("a ghbdtn ", new Typist(Lang.En, new SessionOptions { AutoSwitch = false }).Type("a ghbdtn ").ToString());
        Assert.Equal("a привет ", new Typist(Lang.En).Type("a ghbdtn ").ToString());
    }

    [Fact]
    public void AnOpeningQuoteGoesAlongOnlyWhileItIsStillTyped()
    {
        // "@" is typed with Shift, and on the Russian layout that key gives a double quote, so the
        // quote is converted along with the word.
        Assert.Equal("\"привет ", new Typist(Lang.En).Type("@ghbdtn ").ToString());
        // The "@" is erased with Backspace before the word is typed, so it is no longer on screen
        // and only the word is converted.
        Assert.Equal("hi привет ", new Typist(Lang.En).Type("hi @").Press(VirtualKeys.Back).Type("ghbdtn ").ToString());
    }

    [Fact]
    public void AFewIdleMinutesEndTheSentenceOnceAndHalfAnHourForgetsIt()
    {
        // Typing a Ukrainian word must leave a nonzero Cyrillic context that the idle steps below
        // can scale.
        var typist = new Typist(Lang.Uk, installed: [Lang.En, Lang.Ru, Lang.Uk]).Type("привіт ");
        var context = typist.Session.CyrillicContext.Value;
        Assert.NotEqual(0, context);
        // Wait only moves the clock; the Shift taps deliver key events carrying the new time, so
        // the session notices the gap. Two taps after three minutes scale the context by 0.25 only
        // once.
        typist.Wait(180_000).TapShift().TapShift();
        Assert.Equal(context * 0.25, typist.Session.CyrillicContext.Value);
        // A further hour of idling, noticed on the next tap, clears the context to zero.
        typist.Wait(3_600_000).TapShift();
        Assert.Equal(0, typist.Session.CyrillicContext.Value);
    }

    [Fact]
    public void AFrequentWordOneKeyAwayIsANeighbor()
    {
        var model = LanguageModel.Create(Lang.En, [("hello", 50), ("world", 50)]);
        // "hellp" differs from "hello" by a key next to "o" on a QWERTY row, so it counts with
        // keyboard adjacency on. "hellz" counts only once adjacency is off, and a word equal to a
        // model word is not its own neighbour.
        Assert.True(model.HasFrequentNeighbor("hellp", 0.1, keyboard: true));
        Assert.False(model.HasFrequentNeighbor("hellz", 0.1, keyboard: true));
        Assert.True(model.HasFrequentNeighbor("hellz", 0.1, keyboard: false));
        Assert.False(model.HasFrequentNeighbor("hello", 0.1, keyboard: false));
    }

    [Fact]
    public void AFailedWarmUpIsReported()
    {
        var model = LanguageModel.Create(Lang.En, [("hello", 50)]);
        using var failed = new ManualResetEventSlim();
        Action<Exception> report = _ => failed.Set();
        // BackgroundError is static, so the handler is removed in finally to keep it from firing
        // for other tests.
        LanguageModel.BackgroundError += report;
        try
        {
            model.FailNextIndexBuildForTests = true;
            model.WarmUpNeighbors(0.5);
            // The index is built off the calling thread, so the test waits up to ten seconds for
            // the failure to be reported.
            Assert.True(failed.Wait(TimeSpan.FromSeconds(10)));
        }
        finally
        {
            LanguageModel.BackgroundError -= report;
        }
    }
}
