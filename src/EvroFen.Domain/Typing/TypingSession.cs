using EvroFen.Domain.Detection;
using EvroFen.Domain.Keyboard;

namespace EvroFen.Domain.Typing;

/// <summary>
/// The core logic.
/// Keystrokes come in, events go out. No OS, no keyboard, no timers – the core just gets
/// the timestamps from KeyEvent, and that's all. That's why the tricky parts (deciding the
/// layout as the text goes, double Shift, undoing corrections) get tested for real.
///
/// The word being typed ("buffer") is a sequence of “physical key + shift status”, but not
/// characters. So, if you switch the layout in the middle, the buffer doesn't need to be
/// remade, and retyping is mechanical: the same key, on the other layout.
///
/// The switch works with sentence context: LayoutDetector takes into account what the
/// sentence has been typed in so far. The context is kept in the CyrillicContext; long
/// gaps weaken or drop it.
/// </summary>
public sealed class TypingSession
{
    private const int MaxWordLength = 64;
    private const int MaxTrailing = 8;
    private const long DoubleShiftMs = 400;
    private const long ShiftTapMaxMs = 350;
    private const long HotkeyRepeatWindowMs = 1100;

    // State

    private List<KeyStroke> _current = new();
    private List<KeyStroke> _trailing = new();
    private List<KeyStroke>? _lastWord;

    /// <summary>When each swallowed hotkey key went down, so that repeats and its key-up are swallowed too.</summary>
    private readonly Dictionary<int, long> _swallowedDown = new();
    private List<KeyStroke>? _autoOriginal;
    private bool _currentIsManual;
    private bool _lastWordIsManual;

    /// <summary>
    /// One-letter words typed right before the current word. When the current word gets
    /// switched, those of them typed in the wrong layout are retyped along with it.
    /// </summary>
    private const int MaxPrefixWords = 3;
    private List<PrefixWord> _previousShorts = new();
    private List<PrefixWord> _shortsBeforeLast = new();
    private List<PrefixWord> _autoPrefix = new();
    private sealed record PrefixWord(List<KeyStroke> Word, List<KeyStroke> Trailing);

    private CorrectionFeedback? _retractable;

    /// <summary>
    /// What the decision in a specific sentence goes by – depends on the window and expires,
    /// so it's split off here (the detector itself knows nothing about windows or time).
    /// </summary>
    public ICyrillicContext CyrillicContext { get; private set; } = new DecayedCyrillicContext();
    private Func<ICyrillicContext> _contextFactory = () => new DecayedCyrillicContext();

    /// <summary>The latest non-English layout typed – the second vote when the context is empty.</summary>
    private Lang? _lastCyrillic;
    private Lang? PreferredCyrillic => _lastCyrillic;

    /// <summary>
    /// This state is tied to the window it was observed in. A word being built and the
    /// undo button don't follow you across windows at all, but the sentence does, so each
    /// window gets its own and comes back when the user does.
    /// </summary>
    private readonly Dictionary<long, (ICyrillicContext Context, long? LastWordAt, bool Weakened)> _windowContexts = new();
    private readonly List<long> _windowOrder = new();
    private const int MaxWindowContexts = 32;
    private long? _window;

    /// <summary>
    /// Opening quotes and brackets typed right before a word. When the word gets switched and
    /// they were typed in the wrong layout, they are retyped along with it.
    /// </summary>
    private const int MaxLeading = 3;
    private const string QuotesBeforeWord = "\"'«(";
    private List<KeyStroke> _leading = new();
    private List<KeyStroke> _currentLeading = new();

    private long _now;
    private long? _lastWordAt;
    private bool _weakened;

    /// <summary>
    /// A sentence is ended after two minutes without a word; after half an hour away
    /// the context is forgotten altogether.
    /// </summary>
    private const long WeakenAfterMs = 120_000;
    private const long ForgetAfterMs = 1_800_000;

    private void ApplyIdle()
    {
        if (_lastWordAt is not { } last) return;
        var idle = _now - last;
        if (idle <= WeakenAfterMs) return;
        if (idle > ForgetAfterMs)
        {
            CyrillicContext = _contextFactory();
            _lastWordAt = null;
        }
        else if (!_weakened)
        {
            CyrillicContext.EndSentence(Detector.Policy);
            _weakened = true;
        }
    }

    /// <summary>
    /// Shift pressed and released with no other key. Two of them in a row =
    /// convert the last word.
    /// </summary>
    private bool _shiftAlone;
    private long _shiftDownAt;
    private long? _lastShiftTap;

    public LayoutDetector Detector { get; set; }
    public SessionOptions Options { get; private set; }

    /// <summary>
    /// New settings. Turning the switcher on or off drops whatever was kept.
    /// </summary>
    public void Reconfigure(SessionOptions options)
    {
        var enabledChanged = options.Enabled != Options.Enabled;
        Options = options;
        if (enabledChanged) Reset();
    }

    public TypingSession(LayoutDetector detector, SessionOptions options)
    {
        Detector = detector;
        Options = options;
    }

    /// <summary>
    /// Replaces how sentence contexts are made; the saved contexts of other windows are dropped.
    /// </summary>
    public void UseCyrillicContext(Func<ICyrillicContext> factory)
    {
        _contextFactory = factory;
        CyrillicContext = factory();
        _windowContexts.Clear();
        _windowOrder.Clear();
    }

    /// <summary>
    /// The user moved to another window: the current sentence is put aside, the one of the
    /// new window comes back (or a fresh one starts).
    /// </summary>
    public void SwitchWindow(long window)
    {
        Reset();
        if (_window == window) return;
        if (_window is { } previous)
        {
            _windowContexts[previous] = (CyrillicContext, _lastWordAt, _weakened);
            _windowOrder.Remove(previous);
            _windowOrder.Add(previous);
            if (_windowOrder.Count > MaxWindowContexts)
            {
                _windowContexts.Remove(_windowOrder[0]);
                _windowOrder.RemoveAt(0);
            }
        }
        _window = window;
        _windowOrder.Remove(window);
        if (_windowContexts.Remove(window, out var saved))
        {
            CyrillicContext = saved.Context;
            _lastWordAt = saved.LastWordAt;
            _weakened = saved.Weakened;
            return;
        }
        CyrillicContext = _contextFactory();
        _lastWordAt = null;
    }

    /// <summary>
    /// While set, keys pass through untouched.
    /// </summary>
    public bool Suspended { get; set; }

    /// <summary>
    /// Input from elsewhere arrived: what was kept no longer matches the text on screen.
    /// </summary>
    public void OnForeignInput() => Reset();

    /// <summary>A click may move the caret: what was kept no longer matches.</summary>
    public void OnMouseDown() => Reset();

    /// <summary>Forgets the word being typed, the last word and the undo state.</summary>
    public void Reset()
    {
        _current = [];
        _currentIsManual = false;
        _lastWord = null;
        _trailing = [];
        _autoOriginal = null;
        _skipUntilBoundary = false;
        _lastWordIsManual = false;
        _previousShorts = [];
        _shortsBeforeLast = [];
        _autoPrefix = [];
        _retractable = null;
        _leading = [];
        _currentLeading = [];
    }

    private bool _inPasswordField;

    /// <summary>
    /// A word begun in a password field and continued after leaving it: its rest is not
    /// kept either, up to the next word boundary.
    /// </summary>
    private bool _skipUntilBoundary;
    private bool _passwordWordInProgress;

    /// <summary>
    /// The edit box where you enter your password. Nothing typed there is kept.
    /// </summary>
    public bool InPasswordField
    {
        get => _inPasswordField;
        set
        {
            if (value == _inPasswordField) return;
            _inPasswordField = value;
            Reset();
            if (!value && _passwordWordInProgress) _skipUntilBoundary = true;
            _passwordWordInProgress = false;
        }
    }

    /// <summary>
    /// The core doesn't touch the OS – instead it hands out what to do.
    /// </summary>
    public Reaction OnKey(KeyEvent e) => e.Down ? OnKeyDown(e) : OnKeyUp(e);

    private Reaction OnKeyDown(KeyEvent e)
    {
        if (!Options.Enabled || Suspended) return Reaction.Pass;

        if (_inPasswordField)
        {
            TrackPasswordTyping(e);
            return Reaction.Pass;
        }

        // The layout the window has now.
        if (e.Layout is { } typedIn && Layouts.IsCyrillic(typedIn)) _lastCyrillic = typedIn;

        _now = e.Timestamp;
        ApplyIdle();

        var vk = e.Vk;
        var mods = e.Modifiers;
        var hasShift = mods.HasFlag(KeyModifiers.Shift);
        var hasUpperModifier = (mods & (KeyModifiers.Alt | KeyModifiers.Control | KeyModifiers.Windows)) != 0;

        if (VirtualKeys.IsShift(vk))
        {
            if (!e.IsAutoRepeat)
            {
                _shiftAlone = !hasUpperModifier;
                _shiftDownAt = e.Timestamp;
            }
            return Reaction.Pass;
        }

        // Any ordinary key cancels the Shift tap in progress (like shift-click – it's not double).
        _shiftAlone = false;
        _lastShiftTap = null;

        if (VirtualKeys.IsNonShiftModifier(vk)) return Reaction.Pass;

        // Hotkeys. A chord held down repeats; the repeats are swallowed too, for a while,
        // so that the command runs only once.
        foreach (var hotkey in Options.Hotkeys)
            if (hotkey.Chord.Vk == vk && hotkey.Chord.Modifiers == mods)
            {
                if (IsSwallowRepeat(vk, e.Timestamp)) return new(true, Array.Empty<Effect>());
                var effects = new List<Effect>();
                // Alt held by hand – the menu mustn't see a key-up
                if ((mods & (KeyModifiers.Alt | KeyModifiers.Windows)) != 0) effects.Add(new MaskMenuKey());
                switch (hotkey.Action)
                {
                    case HotkeyAction.ConvertLastWord:
                        // Held modifiers would mix into the retyped keystrokes: release them meanwhile.
                        if (mods != 0) effects.Add(new ReleaseModifiers());
                        ConvertLastWord(effects);
                        if (mods != 0) effects.Add(new RestoreModifiers());
                        break;
                    case HotkeyAction.ConvertSelection:
                        effects.Add(new RunSelection(SelectionAction.ConvertLayout));
                        break;
                    case HotkeyAction.InvertCase:
                        effects.Add(new RunSelection(SelectionAction.InvertCase));
                        break;
                    case HotkeyAction.Transliterate:
                        effects.Add(new RunSelection(SelectionAction.Transliterate));
                        break;
                }
                return new(true, effects);
            }

        // Ctrl/Alt+letter is a keyboard shortcut, not text. That breaks the word; forget it.
        if (hasUpperModifier)
        {
            Reset();
            return Reaction.Pass;
        }

        switch (vk)
        {
            case VirtualKeys.Back: Backspace(); return Reaction.Pass;
            case VirtualKeys.Tab: // the word ends
            case VirtualKeys.Return:
                var reaction = EndWord(separator: null,
                    hardSeparator: vk == VirtualKeys.Return ? "\n" : "\t");
                Reset();
                return reaction;
        }

        if (!Layouts.IsMappable(vk))
        {
            Reset();
            return Reaction.Pass;
        }

        // No layout known: the sentence would continue in the dark.
        if (e.Layout is not { } layout)
        {
            Reset();
            return Reaction.Pass;
        }

        var keystroke = new KeyStroke(vk, hasShift, e.CapsLock, layout);

        // The rest of a word begun in a password field is not kept.
        if (_skipUntilBoundary)
        {
            if (!Layouts.IsWordChar(keystroke)) _skipUntilBoundary = false;
            return Reaction.Pass;
        }

        if (Layouts.IsWordChar(keystroke))
        {
            // A new word – carry the last one (and whatever followed it) into the prefix
            // memory, so as to switch it along with the new word if it turns out wrong.
            if (_lastWord is not null)
            {
                // Only one-letter words not converted by hand are carried, at most three in a row
                _previousShorts = _lastWord.Count == 1 && !_lastWordIsManual
                    ? _shortsBeforeLast.TakeLast(2).Append(new(_lastWord, _trailing)).ToList()
                    : new();
                _lastWord = null;
                _trailing = new();
                _autoOriginal = null;
                _autoPrefix = new();
                _lastWordIsManual = false;
            }
            if (_current.Count == 0)
            {
                _retractable = null;
                _currentLeading = _leading;
                _leading = new();
            }
            _current.Add(keystroke);
            if (_current.Count > MaxWordLength) Reset(); // protection against nonsense
            return Reaction.Pass;
        }

        // A word separator: a space, punctuation.
        return EndWord(keystroke, hardSeparator: null);
    }

    private Reaction OnKeyUp(KeyEvent e)
    {
        var effects = new List<Effect>();
        if (VirtualKeys.IsShift(e.Vk))
        {
            var now = e.Timestamp;
            if (_shiftAlone && Options.Enabled && Options.DoubleShift && !Suspended && !_inPasswordField
                && now - _shiftDownAt < ShiftTapMaxMs)
            {
                // Two lone Shift taps right after each other convert the last word.
                if (_lastShiftTap is { } previous && now - previous < DoubleShiftMs)
                {
                    _lastShiftTap = null;
                    ConvertLastWord(effects);
                }
                else _lastShiftTap = now;
            }
            _shiftAlone = false;
        }
        // The key-up of a swallowed hotkey is swallowed too.
        return new(_swallowedDown.Remove(e.Vk), effects);
    }

    /// <summary>
    /// Only notes whether a word is being typed; nothing of the password is kept.
    /// </summary>
    private void TrackPasswordTyping(KeyEvent e)
    {
        if (VirtualKeys.IsShift(e.Vk) || VirtualKeys.IsNonShiftModifier(e.Vk) || e.Vk == VirtualKeys.Back) return;
        var hasShift = e.Modifiers.HasFlag(KeyModifiers.Shift);
        _passwordWordInProgress = (e.Modifiers & ~KeyModifiers.Shift) == 0
                                  && e.Layout is { } layout
                                  && Layouts.IsMappable(e.Vk)
                                  && Layouts.IsWordChar(new KeyStroke(e.Vk, hasShift, e.CapsLock, layout));
    }

    private bool IsSwallowRepeat(int vk, long now)
    {
        var repeat = _swallowedDown.TryGetValue(vk, out var at) && now - at < HotkeyRepeatWindowMs;
        _swallowedDown[vk] = now;
        return repeat;
    }

    private Reaction EndWord(KeyStroke? separator, string? hardSeparator)
    {
        if (_current.Count == 0)
        {
            // An empty line or two spaces in a row don't end the sentence
            if (EndsSentence(separator, hardSeparator)) CyrillicContext.EndSentence(Detector.Policy);
            // The opening marks of the next word, as typed; a space or a hard separator drops them.
            if (separator is not { } mark || mark.Vk == VirtualKeys.Space) _leading = [];
            else if (_leading.Count < MaxLeading) _leading.Add(mark);
            else _leading = [];

            // Punctuation after the last word is carried along, so that the word can still
            // be converted (and retyped with it) until the next letter.
            if (separator is { } punct && _lastWord is not null)
            {
                _trailing.Add(punct);
                if (_trailing.Count > MaxTrailing) Reset();
            }
            return Reaction.Pass;
        }

        var word = _current;
        var manual = _currentIsManual;
        var prefix = _previousShorts;
        var leading = _currentLeading;
        _currentLeading = [];
        _leading = [];
        _current = [];
        _currentIsManual = false;
        _previousShorts = [];

        var verdict = manual || !Options.AutoSwitch || !CanConvert(word)
            ? default(Verdict)
            : Detector.Evaluate(word, Options.IsException, PreferredCyrillic, CyrillicContext.Value);

        if (verdict.Convert && verdict.Target is { } target && Options.IsLayoutAvailable(target))
        {
            var converted = word.Select(k => k.In(target)).ToList();
            var correctedSeparator = separator is null ? null : separator.Value.Vk == VirtualKeys.Space ? separator : separator.Value.In(target);
            var tail = correctedSeparator?.Render()?.ToString() ?? hardSeparator ?? "";

            // One-letter words typed in the wrong layout just before go along; failing that,
            // opening quotes or brackets typed in the wrong layout.
            var take = TakeOneLetterPrefix(prefix, word, target);
            if (take.Count == 0 && LeadingToConvert(leading, word[0].Lang, target)) take = [new(leading, [])];

            var deleted = word.Count + take.Sum(p => p.Word.Count + p.Trailing.Count);
            var wrong = string.Concat(take.Select(p => Layouts.Render(p.Word) + Layouts.Render(p.Trailing)))
                        + Layouts.Render(word);
            var right = string.Concat(take.Select(p => Layouts.Render(p.Word.Select(k => k.In(target))) + Layouts.Render(p.Trailing)))
                        + Layouts.Render(converted);

            var effects = new List<Effect>
            {
                new SwitchLayout(target),
                new TypeText(deleted, right + tail),
                new PlaySound(SwitchCue(target)),
                new ReportCorrection(new Correction(wrong, right, target, Automatic: true, Undo: false))
            };
            if (Layouts.IsCyrillic(target)) _lastCyrillic = target;
            Observe(converted, correctedSeparator, hardSeparator);
            _lastWord = converted;
            _trailing = correctedSeparator is null ? [] : [correctedSeparator.Value];
            _autoOriginal = word;
            _autoPrefix = take;
            _shortsBeforeLast = [];
            _lastWordIsManual = false;
            return new(true, effects);
        }

        Observe(word, separator, hardSeparator);
        _lastWord = word;
        _trailing = separator is null ? [] : [separator.Value];
        _autoOriginal = null;
        _autoPrefix = [];
        _shortsBeforeLast = prefix;
        _lastWordIsManual = manual;
        return Reaction.Pass;
    }

    /// <summary>
    /// Feeds the finished word to the sentence context.
    /// </summary>
    private void Observe(IReadOnlyList<KeyStroke> word, KeyStroke? separator, string? hardSeparator)
    {
        CyrillicContext.Observe(Detector.DescribeCyrillic(word), EndsSentence(separator, hardSeparator),
            Detector.Policy);
        _lastWordAt = _now;
        _weakened = false;
    }

    private static bool EndsSentence(KeyStroke? separator, string? hardSeparator) =>
        hardSeparator == "\n" || separator?.Render() is '.' or '!' or '?' or '…';

    /// <summary>
    /// The one-letter words at the end of the candidates that were typed in the wrong layout,
    /// i.e. that make a word only in the target layout.
    /// </summary>
    private static List<PrefixWord> TakeOneLetterPrefix(List<PrefixWord> candidates, List<KeyStroke> word,
        Lang target)
    {
        var from = candidates.Count;
        while (from > 0 && IsWrongLayoutLetter(candidates[from - 1], word[0].Lang, target)) from--;
        return candidates.Skip(from).ToList();
    }

    /// <summary>
    /// All of the marks were typed in the word's layout and become opening quotes or brackets
    /// in the target layout, and at least one of them changes by that.
    /// </summary>
    private static bool LeadingToConvert(List<KeyStroke> leading, Lang layout, Lang target) =>
        leading.Count > 0
        && leading.All(k => k.Lang == layout && k.In(target).Render() is { } mark && QuotesBeforeWord.Contains(mark))
        && leading.Any(k => k.In(target).Render() != k.Render());

    private static bool IsWrongLayoutLetter(PrefixWord c, Lang layout, Lang target)
    {
        if (c.Word is not [{ } typed] || typed.Lang != layout) return false;
        // Only one or two spaces after it.
        if (c.Trailing.Count is < 1 or > 2 || c.Trailing.Any(k => k.Vk != VirtualKeys.Space)) return false;
        // A letter that is no word in its own layout, but one in the target layout
        var one = Layouts.Render(c.Word);
        var two = Layouts.Render(c.Word.Select(k => k.In(target)));
        if (one.Length != 1 || !char.IsLetter(one[0])) return false;
        return !OneLetterWords.Contains(one, layout) && OneLetterWords.Contains(two, target);
    }

    private static SoundCue SwitchCue(Lang target) => target switch
    {
        Lang.Ru => SoundCue.SwitchedToRu,
        Lang.Uk => SoundCue.SwitchedToUk,
        _ => SoundCue.SwitchedToEn
    };

    private void Backspace()
    {
        if (_current.Count > 0)
        {
            _current.RemoveAt(_current.Count - 1);
            if (_current.Count == 0) _currentIsManual = false;
        }
        else if (_trailing.Count > 0)
        {
            // Deleting backwards goes into the carried punctuation and on into the word that just ended
            _trailing.RemoveAt(_trailing.Count - 1);
            if (_leading.Count > 0) _leading.RemoveAt(_leading.Count - 1);
            if (_trailing.Count == 0 && _lastWord is not null)
            {
                _current = _lastWord;
                _currentIsManual = _lastWordIsManual;
                _lastWord = null;
                _previousShorts = [];
                _shortsBeforeLast = [];
            }
        }
        else
        {
            // Deleting past what's kept – start over
            Reset();
        }

        _autoOriginal = null;
        _autoPrefix = [];
    }

    private bool CanGo(Lang from, Lang to) =>
        from != to && Options.IsLayoutAvailable(to) && Detector.Pairs.IsAllowed(from, to);

    private bool CanConvert(IReadOnlyList<KeyStroke> word) =>
        word.Count > 0 && Layouts.All.Any(l => CanGo(word[^1].Lang, l));

    /// <summary>
    /// The target of the manual hotkey: from a Cyrillic layout, English; from the others, the
    /// Cyrillic layout the detector votes for, else the one typed in last; failing all that,
    /// the best-ranked allowed layout.
    /// </summary>
    private Lang? ManualTarget(List<KeyStroke> keys)
    {
        var from = keys[^1].Lang;
        if (Layouts.IsCyrillic(from) && CanGo(from, Lang.En)) return Lang.En;
        if (!Layouts.IsCyrillic(from))
        {
            var voted = Detector.Evaluate(keys, null, PreferredCyrillic, CyrillicContext.Value).Target;
            if (voted is { } t && Layouts.IsCyrillic(t) && CanGo(from, t)) return t;
            if (PreferredCyrillic is { } p && CanGo(from, p)) return p;
        }
        return Layouts.All.Where(to => CanGo(from, to)).OrderBy(to => Detector.Pairs.Rank(from, to))
            .Cast<Lang?>().FirstOrDefault();
    }

    private CorrectionFeedback? NextFeedback(bool undo, bool convertedByUser, List<KeyStroke> typed)
    {
        if (undo)
        {
            // Undoing a switch that even the careful level would not make: a false correction
            _retractable = Level(Sensitivity.Careful).Evaluate(typed, null, null, 0).Convert
                ? null
                : CorrectionFeedback.FalseCorrection;
            return _retractable;
        }

        if (convertedByUser)
        {
            var retracted = _retractable switch
            {
                CorrectionFeedback.FalseCorrection => CorrectionFeedback.FalseCorrectionRetracted,
                CorrectionFeedback.MissedCorrection => CorrectionFeedback.MissedCorrectionRetracted,
                _ => (CorrectionFeedback?)null
            };
            _retractable = null;
            return retracted;
        }

        _retractable = Level(Sensitivity.Bold).Evaluate(typed, null, null, 0).Convert
            ? CorrectionFeedback.MissedCorrection
            : null;
        return _retractable;
    }

    private LayoutDetector Level(Sensitivity sensitivity) => Detector.WithPolicy(
        DetectionPolicy.For(sensitivity, Detector.Policy.MinWordLength <= 2, 0));

    /// <summary>
    /// Converts the word being typed or the last word; after an automatic switch this undoes it.
    /// </summary>
    private void ConvertLastWord(List<Effect> effects)
    {
        // The word being typed, or the last word together with the separators typed after it,
        // which are retyped in the new layout as well.
        List<KeyStroke> word, trailing;
        bool inCurrentWord;
        if (_current.Count > 0) { word = _current; trailing = []; inCurrentWord = true; }
        else if (_lastWord is { Count: > 0 }) { word = _lastWord; trailing = _trailing; inCurrentWord = false; }
        else return;

        if (!CanConvert(word)) return; // no language this word can be converted to

        var automatic = !inCurrentWord && _autoOriginal is not null;
        if ((automatic ? _autoOriginal![0].Lang : ManualTarget(word)) is not { } target) return;

        // Undoing an automatic switch: the original word can be learnt as an exception
        if (automatic && Options.LearnFromUndo)
            effects.Add(new LearnException(LayoutDetector.Core(Layouts.Render(_autoOriginal!))));

        if (NextFeedback(automatic, inCurrentWord ? _currentIsManual : _lastWordIsManual,
                automatic ? _autoOriginal! : word) is { } feedback)
            effects.Add(new RecordFeedback(feedback));

        var converted = word[0].Lang;
        var flipped = word.Select(k => k.In(target)).ToList();
        var flippedTrail = trailing.Select(k => k.Vk == VirtualKeys.Space ? k : k.In(target)).ToList();

        if (Layouts.IsCyrillic(target)) _lastCyrillic = target;

        // One-letter words taken along by the automatic switch are undone with it
        var take = automatic ? _autoPrefix : [];
        var deleted = word.Count + trailing.Count + take.Sum(p => p.Word.Count + p.Trailing.Count);
        var wrongBefore = take.Select(p => Layouts.Render(p.Word.Select(k => k.In(converted))) + Layouts.Render(p.Trailing))
            .Aggregate("", (a, b) => a + b);
        var rightBefore = take.Select(p => Layouts.Render(p.Word) + Layouts.Render(p.Trailing)).Aggregate("", (a, b) => a + b);

        var wrong = wrongBefore + Layouts.Render(word);
        var right = rightBefore + Layouts.Render(flipped);

        effects.Add(new SwitchLayout(target));
        effects.Add(new TypeText(deleted, rightBefore + Layouts.Render(flipped) + Layouts.Render(flippedTrail)));
        effects.Add(new PlaySound(SoundCue.Manual));
        effects.Add(new ReportCorrection(new Correction(wrong, right, target,
            Automatic: false, Undo: automatic)));

        _autoPrefix = [];
        if (inCurrentWord)
        {
            _current = flipped;
            _currentIsManual = true;
        }
        else
        {
            _lastWord = flipped;
            _trailing = flippedTrail;
            _lastWordIsManual = true;
        }
        _autoOriginal = null;
    }
}
