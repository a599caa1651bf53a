using EvroFen.Domain.Detection;
using EvroFen.Domain.Keyboard;
using EvroFen.Domain.Typing;

namespace EvroFen.Domain.Configuration;

/// <summary>
/// Everything the user can set, as settings.json holds it, with the rules that read it: the detection policy,
/// the layout pairs, the exceptions, the excluded programs and the adaptation to the user's feedback.
/// </summary>
public sealed class Settings
{
    /// <summary>How far one piece of feedback moves <see cref="Caution"/>.</summary>
    private const double FeedbackStep = 0.05;

    public bool Enabled { get; set; } = true;
    public bool AutoSwitch { get; set; } = true;
    public bool ShowHints { get; set; } = true;
    public bool Sounds { get; set; } = true;

    /// <summary>From 0 to 100.</summary>
    public int SoundVolume { get; set; } = 60;

    public bool LearnFromUndo { get; set; } = true;
    public bool FixShortWords { get; set; } = true;
    public bool DoubleShift { get; set; }
    public Sensitivity Sensitivity { get; set; } = Sensitivity.Normal;
    public bool AdaptToUser { get; set; } = true;

    /// <summary>Where adaptation has moved the chosen level: positive is more careful, negative bolder; within [-1, 1].</summary>
    public double Caution { get; set; }

    public AppTheme Theme { get; set; } = AppTheme.System;
    public TrayIconStyle TrayStyle { get; set; } = TrayIconStyle.Keycap;
    public UiLanguage Language { get; set; } = UiLanguage.System;

    /// <summary>A counter, not a setting: every correction made since the first start.</summary>
    public long TotalCorrections { get; set; }

    public HotkeySettings Hotkeys { get; set; } = new();
    public List<string> Exceptions { get; set; } = [];
    public List<string> ExcludedApps { get; set; } = [];
    public List<LayoutPairSetting> LayoutPairs { get; set; } =
        [.. LayoutPair.All.Select(p => new LayoutPairSetting { Layouts = p.Code })];

    /// <summary>Raised by <see cref="NotifyChanged"/>, for everything that reads the settings.</summary>
    public event Action? Changed;

    /// <summary>Raised after <see cref="Changed"/>, telling whether the user made the change.</summary>
    public event Action<bool>? Committed;

    public void NotifyChanged(bool userInitiated)
    {
        Changed?.Invoke();
        Committed?.Invoke(userInitiated);
    }

    /// <summary>Picks a level; adaptation starts afresh from it.</summary>
    public void ChooseSensitivity(Sensitivity sensitivity)
    {
        Sensitivity = sensitivity;
        Caution = 0;
    }

    public DetectionPolicy CurrentPolicy() =>
        DetectionPolicy.For(Sensitivity, FixShortWords, AdaptToUser ? Caution : 0);

    /// <summary>The pairs in the user's order; an entry that can't be read is skipped.</summary>
    public LayoutPairs CurrentPairs() => new(LayoutPairs
        .Select(s => (Pair: LayoutPair.Parse(s.Layouts), s.Enabled))
        .Where(e => e.Pair is not null)
        .Select(e => (e.Pair!.Value, e.Enabled)));

    /// <summary>Whether the word, normalized by <see cref="LanguageModel.Normalize"/>, is an exception.</summary>
    public bool IsException(string word) => Exceptions.Any(e => LanguageModel.Normalize(e) == word);

    /// <summary>Adds the word in its normalized form; false for an empty or a known word.</summary>
    public bool AddException(string word)
    {
        var normalized = LanguageModel.Normalize(word);
        if (normalized.Length == 0 || IsException(normalized)) return false;
        Exceptions.Add(normalized);
        return true;
    }

    public bool IsExcludedApp(string processName) =>
        ExcludedApps.Any(app => NormalizeApp(app) == NormalizeApp(processName));

    /// <summary>What the user types for a program ("Notepad.exe", a full path, " notepad ") as its process name ("notepad").</summary>
    public static string NormalizeApp(string text)
    {
        var name = text.Trim();
        name = name[(name.LastIndexOfAny(['\\', '/']) + 1)..];
        if (name.EndsWith(".exe", StringComparison.OrdinalIgnoreCase)) name = name[..^4];
        return name.Trim().ToLowerInvariant();
    }

    /// <summary>
    /// While adaptation is on, a false correction moves <see cref="Caution"/> toward careful, a missed one toward bold,
    /// and a retraction takes its step back. Returns whether anything changed.
    /// </summary>
    public bool ApplyFeedback(CorrectionFeedback feedback)
    {
        if (!AdaptToUser) return false;
        var step = feedback switch
        {
            CorrectionFeedback.FalseCorrection or CorrectionFeedback.MissedCorrectionRetracted => FeedbackStep,
            _ => -FeedbackStep,
        };
        var before = Caution;
        Caution = Math.Clamp(Caution + step, -1, 1);
        return Caution != before;
    }

    /// <summary>Takes every setting of <paramref name="other"/>; the counters only when <paramref name="counters"/> is set.</summary>
    public void CopyFrom(Settings other, bool counters)
    {
        Enabled = other.Enabled;
        AutoSwitch = other.AutoSwitch;
        ShowHints = other.ShowHints;
        Sounds = other.Sounds;
        SoundVolume = other.SoundVolume;
        LearnFromUndo = other.LearnFromUndo;
        FixShortWords = other.FixShortWords;
        DoubleShift = other.DoubleShift;
        Sensitivity = other.Sensitivity;
        AdaptToUser = other.AdaptToUser;
        Caution = other.Caution;
        Theme = other.Theme;
        TrayStyle = other.TrayStyle;
        Language = other.Language;
        Hotkeys = other.Hotkeys with { };
        Exceptions = [.. other.Exceptions];
        ExcludedApps = [.. other.ExcludedApps];
        LayoutPairs = [.. other.LayoutPairs.Select(p => p with { })];
        if (counters) TotalCorrections = other.TotalCorrections;
    }

    /// <summary>Every setting back to its default, the counters kept; notified as the user's change.</summary>
    public void ResetToDefaults()
    {
        CopyFrom(new Settings(), counters: false);
        NotifyChanged(userInitiated: true);
    }
}

/// <summary>The hotkeys, each as the text <see cref="KeyChord.ToString"/> writes; empty for none.</summary>
public sealed record HotkeySettings
{
    public string ConvertLastWord { get; set; } = Default(HotkeyAction.ConvertLastWord);
    public string ConvertSelection { get; set; } = Default(HotkeyAction.ConvertSelection);
    public string InvertCase { get; set; } = Default(HotkeyAction.InvertCase);
    public string Transliterate { get; set; } = Default(HotkeyAction.Transliterate);

    private static string Default(HotkeyAction action) =>
        SessionOptions.DefaultHotkeys.First(h => h.Action == action).Chord.ToString();
}

/// <summary>One layout pair in the user's order, such as "EN-RU", and whether it may be converted across.</summary>
public sealed record LayoutPairSetting
{
    public string Layouts { get; set; } = "";
    public bool Enabled { get; set; } = true;
}

public enum AppTheme
{
    System,
    Light,
    Dark,
}

/// <summary>How the tray icon shows the layout: on a keycap, as plain text, or on the language's flag.</summary>
public enum TrayIconStyle
{
    Keycap,
    Text,
    Flag,
}
