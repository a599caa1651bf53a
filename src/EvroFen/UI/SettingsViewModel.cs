/*
 * Exposes the settings object and the switcher's correction counters to a WPF settings window as
 * bindable properties. Each setter writes through to the Settings instance via Set, which calls
 * NotifyChanged(true). The view is refreshed when Settings or Loc raises Changed (all properties
 * at once) or when the switcher reports a correction (counter and rank properties only). Option
 * groups are modeled as separate boolean properties whose setters act only on true. Dispose
 * detaches all three subscriptions, so it must be called when the window is finished with the
 * view-model.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using EvroFen.Domain.Configuration;
using EvroFen.Domain.Detection;
using EvroFen.Domain.Typing;
using EvroFen.Localization;

namespace EvroFen.UI;

/// <summary>View-model for the settings window — two-way properties over <see cref="Settings"/> + the live Status header.</summary>
internal sealed class SettingsViewModel : INotifyPropertyChanged, IDisposable
{
    private readonly Settings _s;
    /// <summary>
    /// May be null; every use below is guarded, so the view-model also works without a switcher.
    /// </summary>
    private readonly Switcher _switcher;
    public event PropertyChangedEventHandler? PropertyChanged;

    public SettingsViewModel(Settings settings, Switcher switcher)
    {
        _s = settings;
        _switcher = switcher;
        // These handlers keep the view-model reachable from Settings and from the static Loc
        // event, which is why Dispose must remove them.
        _s.Changed += RaiseAll;
        Loc.Changed += RaiseAll;
        if (_switcher != null) _switcher.Corrected += OnCorrected;
    }
    /// <summary>
    /// A correction only changes the counters and rank-derived values, so just those names are
    /// raised; settings-bound properties are left alone.
    /// </summary>
    private void OnCorrected(Correction c) => Raise("SessionCorrections", "TotalCorrections", "RankName", "RankProgress", "RankNext", "RankLadder");
    /// <summary>
    /// A null property name tells WPF bindings that every property on this object may have changed,
    /// which covers both a settings change and a language switch.
    /// </summary>
    private void RaiseAll() => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(null));
    private void Raise(params string[] names) { foreach (var n in names) PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(n)); }
    /// <summary>
    /// The change is applied and then announced on Settings. No PropertyChanged is raised here
    /// directly.
    /// </summary>
    private void Set(Action apply, [CallerMemberName] string? name = null) { apply(); _s.NotifyChanged(true); }

    // ---- Detection ----
    public bool Enabled { get => _s.Enabled; set => Set(() => _s.Enabled = value); }
    public bool AutoSwitch { get => _s.AutoSwitch; set => Set(() => _s.AutoSwitch = value); }
    public bool ShowHints { get => _s.ShowHints; set => Set(() => _s.ShowHints = value); }
    /// <summary>ON — feedback sounds enabled.</summary>
    public bool Sounds { get => _s.Sounds; set => Set(() => _s.Sounds = value); }
    /// <summary>Volume of the feedback sounds, 0–100.</summary>
    public double SoundVolume { get => _s.SoundVolume; set => Set(() => _s.SoundVolume = (int)Math.Round(value)); }
    public string SoundVolumeText => $"{_s.SoundVolume}%";

    /// <summary>ON — a manual switch registered right after auto-switching counts as a false positive and tightens the sensitivity (while adapting is on).</summary>
    public bool LearnFromUndo { get => _s.LearnFromUndo; set => Set(() => _s.LearnFromUndo = value); }
    /// <summary>ON — an ambiguous one/two-letter token at the boundary triggers fixing past the earliest safe start.</summary>
    public bool FixShortWords { get => _s.FixShortWords; set => Set(() => _s.FixShortWords = value); }
    /// <summary>ON — a double-tap Shift converts the selected text or the last typed word.</summary>
    public bool DoubleShift { get => _s.DoubleShift; set => Set(() => _s.DoubleShift = value); }
    public bool AutoStart
    {
        get => SettingsStore.AutoStart;
        // Auto-start lives in SettingsStore rather than in _s, so a failure is only logged. Raise
        // still fires, so the checkbox re-reads the real stored value instead of keeping the
        // rejected one.
        set { try { SettingsStore.AutoStart = value; } catch (Exception ex) { Log.Error(ex); } Raise(nameof(AutoStart)); }
    }
    // ---- Sensitivity (mutually exclusive checkboxes) ----
    public bool SensCareful { get => _s.Sensitivity == Sensitivity.Careful; set { if (value) Set(() => _s.ChooseSensitivity(Sensitivity.Careful)); } }
    public bool SensNormal { get => _s.Sensitivity == Sensitivity.Normal; set { if (value) Set(() => _s.ChooseSensitivity(Sensitivity.Normal)); } }
    public bool SensBold { get => _s.Sensitivity == Sensitivity.Bold; set { if (value) Set(() => _s.ChooseSensitivity(Sensitivity.Bold)); } }
    public bool AdaptToUser { get => _s.AdaptToUser; set => Set(() => _s.AdaptToUser = value); }
    /// <summary>
    /// The adaptation panel shows only while adapting is on and the learned caution is at least
    /// 0.01 away from zero.
    /// </summary>
    public Visibility AdaptationVisibility => _s.AdaptToUser && Math.Abs(_s.Caution) >= 0.01 ? Visibility.Visible : Visibility.Collapsed;
    public string AdaptationText
    {
        get
        {
            // The magnitude of Caution becomes a percentage and its sign picks the direction, e.g.
            // 0.25 gives 25 toward careful and -0.1 gives 10 toward bold.
            var pct = (int)Math.Round(Math.Abs(_s.Caution) * 100);
            var direction = _s.Caution > 0 ? Loc.T("Adapt.ToCareful") : Loc.T("Adapt.ToBold");
            return Loc.T("Adapt.Text", direction, pct);
        }
    }
    /// <summary>
    /// Zeroing Caution also collapses the adaptation panel, because AdaptationVisibility requires a
    /// magnitude of at least 0.01.
    /// </summary>
    public void ResetAdaptation() => Set(() => _s.Caution = 0);
    /// <summary>Short label for the currently selected sensitivity, shown under the presets.</summary>
    public string SensitivityText => _s.Sensitivity switch
    {
        Sensitivity.Careful => Loc.T("Sens.Careful.Desc"),
        Sensitivity.Bold => Loc.T("Sens.Bold.Desc"),
        _ => Loc.T("Sens.Normal.Desc"),
    };

    // ---- Theme / tray ----
    public bool ThemeSystem { get => _s.Theme == AppTheme.System; set { if (value) Set(() => _s.Theme = AppTheme.System); } }
    public bool ThemeLight { get => _s.Theme == AppTheme.Light; set { if (value) Set(() => _s.Theme = AppTheme.Light); } }
    public bool ThemeDark { get => _s.Theme == AppTheme.Dark; set { if (value) Set(() => _s.Theme = AppTheme.Dark); } }

    public bool TrayKeycap { get => _s.TrayStyle == TrayIconStyle.Keycap; set { if (value) Set(() => _s.TrayStyle = TrayIconStyle.Keycap); } }
    public bool TrayText { get => _s.TrayStyle == TrayIconStyle.Text; set { if (value) Set(() => _s.TrayStyle = TrayIconStyle.Text); } }
    public bool TrayFlag { get => _s.TrayStyle == TrayIconStyle.Flag; set { if (value) Set(() => _s.TrayStyle = TrayIconStyle.Flag); } }

    // ---- UI language ----
    public bool LangSystem { get => _s.Language == UiLanguage.System; set { if (value) Set(() => _s.Language = UiLanguage.System); } }
    public bool LangEn { get => _s.Language == UiLanguage.En; set { if (value) Set(() => _s.Language = UiLanguage.En); } }
    public bool LangUk { get => _s.Language == UiLanguage.Uk; set { if (value) Set(() => _s.Language = UiLanguage.Uk); } }
    public bool LangRu { get => _s.Language == UiLanguage.Ru; set { if (value) Set(() => _s.Language = UiLanguage.Ru); } }

    // ---- Live header ----
    public string StatusTitle => _s.Enabled ? (_s.AutoSwitch ? Loc.T("Status.Title.Active") : Loc.T("Status.Title.AutoOff")) : Loc.T("Status.Title.Paused");
    public string StatusText => _s.Enabled ? (_s.AutoSwitch ? Loc.T("Status.Text.Active") : Loc.T("Status.Text.AutoOff")) : Loc.T("Status.Text.Paused");
    /// <summary>
    /// Falls back to 0 when no switcher was given.
    /// </summary>
    public string SessionCorrections => Loc.Number(_switcher?.SessionCorrections ?? 0);

    // ---- Home: the user's journey — total corrections + the rank ladder ----
    public string TotalCorrections => Loc.Number(_s.TotalCorrections);
    public string RankName => Loc.T("Rank." + Ranks.Of(_s.TotalCorrections));
    /// <summary>
    /// Ranks.Progress is scaled by 100 for the view.
    /// </summary>
    public double RankProgress => Ranks.Progress(_s.TotalCorrections) * 100;
    public string RankNext
    {
        get
        {
            var next = Ranks.Next(_s.TotalCorrections);
            // A null next rank means the current rank is the highest, so a top-rank message is
            // shown instead of a target.
            if (next == null) return Loc.T("Home.Rank.Top");
            return Loc.T("Home.Rank.Next", Loc.T("Rank." + next.Value.Item1), Loc.Number(_s.TotalCorrections), Loc.Number(next.Value.Item2));
        }
    }
    /// <summary>Every rank, with the threshold to earn it and whether it is earned/current — a ladder, not just a number.</summary>
    public IReadOnlyList<RankBadge> RankLadder
    {
        get
        {
            var current = Ranks.Of(_s.TotalCorrections);
            // Every Rank value becomes a badge. Earned and Current come from comparing enum values
            // with the current rank, so ranks count as earned in declaration order up to and
            // including the current one.
            return Enum.GetValues<Rank>().Select(r =>
            {
                var name = Loc.T("Rank." + r);
                var state = r <= current ? Loc.T("Home.Rank.Earned", name) : Loc.T("Home.Rank.Ahead", name);
                return new RankBadge(name, Loc.Number(Ranks.Threshold(r)), state, r <= current, r == current);
            }).ToList();
        }
    }

    /// <summary>
    /// Undoes the three subscriptions made in the constructor, using the same null guard for the
    /// switcher.
    /// </summary>
    public void Dispose()
    {
        _s.Changed -= RaiseAll;
        Loc.Changed -= RaiseAll;
        if (_switcher != null) _switcher.Corrected -= OnCorrected;
    }
}

/// <summary>One rung of the rank ladder for the Home view.</summary>
internal sealed record RankBadge(string Name, string Threshold, string Label, bool Earned, bool Current);
