/*
 * Builds and drives the settings window: six pages of hotkeys, detection, layout pairs,
 * exceptions, appearance and about, shown one at a time through a radio-button sidebar. The window
 * edits the shared Settings object in place and calls NotifyChanged after each user edit.
 * Settings.Changed then feeds back into Refresh, which compares cached key strings and rebuilds
 * only the lists whose inputs changed. Most list rows, tray previews and playground results are
 * built in code rather than XAML, with colours taken from theme resources. Handlers on the static
 * ThemeManager and Loc events are attached in the constructor and detached when the window closes.
 */
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using System.Windows.Threading;
using EvroFen.Domain.Configuration;
using EvroFen.Domain.Detection;
using EvroFen.Domain.Keyboard;
using EvroFen.Domain.Typing;
using EvroFen.Localization;
using Brush = System.Windows.Media.Brush;
using Button = System.Windows.Controls.Button;
using CheckBox = System.Windows.Controls.CheckBox;
using ContextMenu = System.Windows.Controls.ContextMenu;
using Cursors = System.Windows.Input.Cursors;
using DataObject = System.Windows.DataObject;
using DragDropEffects = System.Windows.DragDropEffects;
using FontFamily = System.Windows.Media.FontFamily;
using HorizontalAlignment = System.Windows.HorizontalAlignment;
using Image = System.Windows.Controls.Image;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;
using MenuItem = System.Windows.Controls.MenuItem;
using MessageBox = System.Windows.MessageBox;
using Orientation = System.Windows.Controls.Orientation;
using Point = System.Windows.Point;
using RadioButton = System.Windows.Controls.RadioButton;
using ScrollViewer = System.Windows.Controls.ScrollViewer;
using TextBox = System.Windows.Controls.TextBox;

namespace EvroFen.UI;

public partial class SettingsWindow : Window
{
    /// <summary>
    /// Frees a GDI object handle; TrayImage needs it because GetHbitmap creates a bitmap handle
    /// that the caller must release.
    /// </summary>
    [DllImport("gdi32.dll")]
    private static extern bool DeleteObject(IntPtr handle);

    /// <summary>
    /// Process-name-to-icon cache, static so every settings window shares it, and case-insensitive.
    /// A null entry records that icon extraction for that name was tried and failed.
    /// </summary>
    private static readonly Dictionary<string, ImageSource?> IconCache = new(StringComparer.OrdinalIgnoreCase);

    private readonly SettingsStore _store;
    private readonly Settings _settings;
    private readonly Sounds _sounds;
    private readonly Switcher _switcher;
    private readonly SettingsViewModel _vm;
    /// <summary>
    /// Page panels in the same order as the sidebar buttons listed in Nav_Checked and ShowPage. An
    /// index in one array therefore selects the matching item in the other.
    /// </summary>
    private readonly StackPanel?[] _pages;

    /// <summary>
    /// The key string each list was last built from; Refresh rebuilds a list only when its freshly
    /// computed key differs. Setting one of them to null forces that list to be rebuilt on the next
    /// Refresh.
    /// </summary>
    private string? _hotkeysShown, _wordsShown, _appsShown, _pairsShown, _trayShown;
    /// <summary>
    /// Process names for which no running process gave an icon, so AppIcon does not enumerate
    /// processes again for them during this window's lifetime.
    /// </summary>
    private readonly HashSet<string> _iconMisses = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Confirmation window for the reset button: the first click starts it, and a second click
    /// within four seconds performs the reset.
    /// </summary>
    private readonly DispatcherTimer _resetConfirm = new() { Interval = TimeSpan.FromSeconds(4) };

    /// <summary>
    /// Builds the window around the shared settings, wires the live-update events and fills every
    /// page once through Refresh.
    /// </summary>
    internal SettingsWindow(SettingsStore store, Switcher switcher, Sounds sounds)
    {
        // Must run first: it creates the named XAML elements that the rest of the constructor and
        // every handler use.
        InitializeComponent();
        _store = store;
        _settings = store.Current;
        _sounds = sounds;
        _switcher = switcher;
        _vm = new SettingsViewModel(_settings, switcher);
        DataContext = _vm;
        // Assigned only after InitializeComponent, so handlers that XAML fires during
        // initialisation see null here and return early.
        _pages = [PageHome, PageDetect, PageKeys, PageExceptions, PageLook, PageAbout];

        ImageSource logo = LogoArt.Create(false);
        LogoImage.Source = logo;
        AboutLogo.Source = logo;
        // Failing to load the window icon is logged and ignored, so the window still opens without
        // it.
        try
        {
            Icon = BitmapFrame.Create(ThemeManager.Pack("Assets/app.ico"));
        }
        catch (Exception ex)
        {
            Log.Error(ex);
        }
        ShowVersion();

        SettingsPath.Text = SettingsStore.FilePath;
        SettingsPath.ToolTip = SettingsStore.FilePath;

        PreviewLight.Content = ThemePreview(dark: false);
        PreviewDark.Content = ThemePreview(dark: true);
        PreviewSystemLight.Content = ThemePreview(dark: false);
        PreviewSystemDark.Content = ThemePreview(dark: true);

        SetupHotkeyBox(HkLastWord, h => h.ConvertLastWord, (h, v) => h.ConvertLastWord = v);
        SetupHotkeyBox(HkSelection, h => h.ConvertSelection, (h, v) => h.ConvertSelection = v);
        SetupHotkeyBox(HkCase, h => h.InvertCase, (h, v) => h.InvertCase = v);
        SetupHotkeyBox(HkTranslit, h => h.Transliterate, (h, v) => h.Transliterate = v);

        // When the four seconds pass without a second click, the reset button returns to its
        // normal label and the next click asks for confirmation again.
        _resetConfirm.Tick += (_, _) =>
        {
            _resetConfirm.Stop();
            ResetButton.Content = Loc.T("About.ResetButton");
        };

        // Settings.Changed drives Refresh for edits made in this window and anywhere else; theme
        // and language changes need their own handlers because they alter rendering, not settings.
        _settings.Changed += Refresh;
        ThemeManager.Changed += OnThemeChanged;
        Loc.Changed += OnLanguageChanged;
        // Window chrome can only be themed once the native window handle exists, which is why this
        // waits for SourceInitialized.
        SourceInitialized += (_, _) => ThemeManager.ApplyWindowChrome(this);
        // Refresh on each activation picks up changes made while the window was in the background;
        // the cached keys keep this cheap when nothing changed.
        Activated += (_, _) => Refresh();
        // Detaches from the static ThemeManager and Loc events so they do not keep a closed window
        // alive, and disposes the view model.
        Closed += (_, _) =>
        {
            _settings.Changed -= Refresh;
            ThemeManager.Changed -= OnThemeChanged;
            Loc.Changed -= OnLanguageChanged;
            _vm.Dispose();
        };

        // First fill; every cached key starts null, so every list is built here.
        Refresh();
    }

    /// <summary>
    /// Maps the checked sidebar button to its page index by position in the same order as _pages.
    /// </summary>
    private void Nav_Checked(object sender, RoutedEventArgs e)
    {
        // A RadioButton's Checked event can fire while InitializeComponent is still applying XAML,
        // before _pages has been assigned.
        if (_pages is null) return;
        int index = Array.IndexOf(new object[] { NavHome, NavDetect, NavKeys, NavExceptions, NavLook, NavAbout }, sender);
        if (index >= 0) ShowPage(index, fromNav: true);
    }

    /// <summary>
    /// Shows the page at index and collapses all others; index must be in 0 to 5. When the call
    /// does not come from the sidebar, the matching sidebar button is checked too.
    /// </summary>
    internal void ShowPage(int index, bool fromNav = false)
    {
        for (int i = 0; i < _pages.Length; i++)
            _pages[i]!.Visibility = i == index ? Visibility.Visible : Visibility.Collapsed;
        // Checking the button raises Checked, which re-enters through Nav_Checked with fromNav
        // true, so this branch runs once and cannot loop.
        if (!fromNav)
            ((RadioButton[])[NavHome, NavDetect, NavKeys, NavExceptions, NavLook, NavAbout])[index].IsChecked = true;
        Scroller.ScrollToTop();
    }

    private void OnThemeChanged()
    {
        ThemeManager.ApplyWindowChrome(this);
        RefreshTrayPreviews();
    }

    /// <summary>
    /// Shows major.minor.build of the executing assembly on both the header label and the About
    /// page, with 1.0 as the fallback when no version is present.
    /// </summary>
    private void ShowVersion()
    {
        Version v = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version ?? new Version(1, 0);
        AboutVersion.Text = Loc.T("About.Version", $"{v.Major}.{v.Minor}.{v.Build}");
        VersionText.Text = AboutVersion.Text;
    }

    /// <summary>
    /// A language switch leaves the settings unchanged, so the cached keys for the localised lists
    /// are cleared to force Refresh to rebuild them with the new strings.
    /// </summary>
    private void OnLanguageChanged()
    {
        ShowVersion();
        // Cancels any pending reset confirmation, since its label would otherwise stay in the
        // previous language.
        _resetConfirm.Stop();
        ResetButton.Content = Loc.T("About.ResetButton");
        _hotkeysShown = _wordsShown = _appsShown = _pairsShown = null;
        Refresh();
    }

    /// <summary>
    /// Recomputes a key string for each list from the current settings and installed layouts,
    /// rebuilds only the lists whose key differs from the last one shown, and always re-evaluates
    /// the playground.
    /// </summary>
    private void Refresh()
    {
        HotkeySettings h = _settings.Hotkeys;
        // DoubleShift is part of this key because the cheat sheet rebuilt below includes a
        // double-Shift row when it is on.
        string hotkeysKey = string.Join("|", h.ConvertLastWord, h.ConvertSelection, h.InvertCase, h.Transliterate, _settings.DoubleShift);
        if (hotkeysKey != _hotkeysShown)
        {
            _hotkeysShown = hotkeysKey;
            HkLastWord.Value = KeyChord.Parse(h.ConvertLastWord);
            HkSelection.Value = KeyChord.Parse(h.ConvertSelection);
            HkCase.Value = KeyChord.Parse(h.InvertCase);
            HkTranslit.Value = KeyChord.Parse(h.Transliterate);
            RefreshCheatSheet();
        }

        string wordsKey = string.Join("\n", _settings.Exceptions);
        if (wordsKey != _wordsShown) { _wordsShown = wordsKey; RefreshWords(); }

        string appsKey = string.Join("\n", _settings.ExcludedApps);
        if (appsKey != _appsShown) { _appsShown = appsKey; RefreshApps(); }

        // The tray key combines the installed layouts with the enabled and auto-switch state,
        // because TrayStrip draws one icon per layout in that state.
        string trayKey = string.Join(",", _switcher?.Languages ?? Layouts.All) + CurrentTrayState;
        if (trayKey != _trayShown) { _trayShown = trayKey; RefreshTrayPreviews(); }

        // Pair order, each pair's enabled flag and the installed layouts all change which rows
        // RefreshPairs shows and how they read, so all three go into the key.
        string pairsKey = string.Join("|", _settings.LayoutPairs.Select(p => $"{p.Layouts}{p.Enabled}"))
                          + string.Join(",", _switcher?.Languages ?? Layouts.All);
        if (pairsKey != _pairsShown) { _pairsShown = pairsKey; RefreshPairs(); }
        // Detection results depend on the policy, pairs and exceptions, so the playground is
        // re-evaluated on every Refresh, not only when its text changes.
        UpdatePlayground();
    }

    /// <summary>
    /// Connects one hotkey box to one HotkeySettings property through the get and set delegates:
    /// Validate rejects a chord already used by another action, and HotkeyChanged stores the new
    /// chord and announces the change.
    /// </summary>
    private void SetupHotkeyBox(HotkeyBox box, Func<HotkeySettings, string> get, Action<HotkeySettings, string> set)
    {
        // Returns null to accept the candidate, or a localised message naming the action that
        // already uses it.
        box.Validate = candidate =>
        {
            (string name, string other)[] others =
            [
                (Loc.T("Keys.Conflict.LastWord"), _settings.Hotkeys.ConvertLastWord),
                (Loc.T("Keys.Conflict.Selection"), _settings.Hotkeys.ConvertSelection),
                (Loc.T("Keys.Conflict.Case"), _settings.Hotkeys.InvertCase),
                (Loc.T("Keys.Conflict.Translit"), _settings.Hotkeys.Transliterate)
            ];
            // Entries whose stored string equals this box's own string are skipped, which excludes
            // this box's own action; unparsable strings give no chord and never conflict.
            string own = get(_settings.Hotkeys);
            foreach ((string name, string other) in others)
                if (other != own && KeyChord.Parse(other) is { } c && c == candidate)
                    return Loc.T("Keys.Conflict", name);
            return null;
        };
        // A cleared hotkey arrives as null and is stored as an empty string.
        box.HotkeyChanged += hk =>
        {
            set(_settings.Hotkeys, hk?.ToString() ?? "");
            _settings.NotifyChanged(userInitiated: true);
        };
    }

    /// <summary>
    /// Replaces all hotkeys with a new HotkeySettings and also turns double-Shift off, then
    /// notifies once for both changes.
    /// </summary>
    private void ResetHotkeys_Click(object sender, RoutedEventArgs e)
    {
        _settings.Hotkeys = new HotkeySettings();
        _settings.DoubleShift = false;
        _settings.NotifyChanged(userInitiated: true);
    }

    /// <summary>
    /// Rebuilds the cheat sheet with one row per hotkey that parses to a chord, then a double-Shift
    /// row if that option is on.
    /// </summary>
    private void RefreshCheatSheet()
    {
        var rows = new List<(KeyChord? Chord, string Text)>
        {
            (KeyChord.Parse(_settings.Hotkeys.ConvertLastWord), Loc.T("Cheat.LastWord")),
            (KeyChord.Parse(_settings.Hotkeys.ConvertSelection), Loc.T("Cheat.Selection")),
            (KeyChord.Parse(_settings.Hotkeys.InvertCase), Loc.T("Cheat.Case")),
            (KeyChord.Parse(_settings.Hotkeys.Transliterate), Loc.T("Cheat.Translit"))
        };

        var items = new List<UIElement>();
        foreach ((KeyChord? chord, string text) in rows)
        {
            // A hotkey that is empty or does not parse gets no row.
            if (chord is not { } c) continue;
            items.Add(CheatRow(KeyNames.DisplayParts(c).Select(Loc.KeyLabel), text));
        }
        if (_settings.DoubleShift)
            items.Add(CheatRow(["Shift", "Shift"], Loc.T("Cheat.DoubleShift")));

        CheatSheet.ItemsSource = items;
    }

    /// <summary>
    /// Builds one cheat sheet row: keycaps in a fixed 190-unit column and a wrapping description
    /// that fills the remaining width.
    /// </summary>
    private static UIElement CheatRow(IEnumerable<string> keys, string text)
    {
        var row = new Grid { Margin = new Thickness(0, 5, 0, 5) };
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(190) });
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

        var keycaps = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
        foreach (string label in keys)
            keycaps.Children.Add(HotkeyBox.Keycap(label));
        row.Children.Add(keycaps);

        var description = new TextBlock
        {
            Text = text,
            VerticalAlignment = VerticalAlignment.Center,
            TextWrapping = TextWrapping.Wrap,
            FontSize = 13.5
        };
        // A resource reference rather than a fixed brush, so the text recolours when the theme
        // changes.
        description.SetResourceReference(TextBlock.ForegroundProperty, "TextSecondary");
        Grid.SetColumn(description, 1);
        row.Children.Add(description);

        return row;
    }

    private void Playground_TextChanged(object sender, TextChangedEventArgs e) => UpdatePlayground();

    /// <summary>
    /// Treats up to the first 12 whitespace-separated words in the playground box as if typed, runs
    /// each through the layout detector with the current settings, and shows for each whether it
    /// would be converted and why.
    /// </summary>
    private void UpdatePlayground()
    {
        // TextChanged can fire during InitializeComponent before the results list exists.
        if (PlaygroundResults is null) return;
        var rows = new List<UIElement>();

        // A null separator splits on any whitespace, so "ghbdtn  мир" gives two words.
        foreach (string word in PlaygroundInput.Text.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries).Take(12))
        {
            // The detected source language decides which layout the characters are looked up in;
            // when detection returns nothing, English is assumed.
            Lang lang = Layouts.DetectDirection(word)?.From ?? Lang.En;
            var strokes = new List<KeyStroke>();
            // Each character is mapped back to the key code and Shift state that types it in that
            // layout; one unmappable character makes the whole word unusable.
            bool observable = true;
            foreach (char c in word)
                if (Layouts.TryGetKey(c, lang, out int code, out bool shift))
                    strokes.Add(new KeyStroke(code, shift, false, lang));
                else { observable = false; break; }

            // Such words, and any word with no strokes, get a row with no conversion and the
            // outside-layouts reason.
            if (!observable || strokes.Count == 0)
            {
                rows.Add(PlaygroundRow(word, null, false, Loc.T("Check.OutsideLayouts")));
                continue;
            }

            // With no switcher, the detector is offered English and Russian as candidate
            // languages.
            Lang[] others = _switcher?.Languages.ToArray() ?? [Lang.En, Lang.Ru];
            // Builds a fresh detector from the current policy and enabled pairs each time, so the
            // playground always matches the live settings; IsException lets exception words
            // influence the verdict.
            var verdict = LayoutDetector.WithBuiltInModels(_settings.CurrentPolicy(), others)
                .WithPairs(_settings.CurrentPairs())
                .Evaluate(strokes, _settings.IsException);
            // Replays the same keys in the verdict's target language, or in the counterpart of the
            // source language when there is no target; the result is shown only when the verdict
            // says to convert.
            string corrected = Layouts.Render(strokes.Select(k => k.In(verdict.Target ?? Layouts.Other(lang))));
            rows.Add(PlaygroundRow(word, corrected, verdict.Convert, Loc.T("Reason." + verdict.Reason)));
        }

        PlaygroundResults.ItemsSource = rows;
    }

    /// <summary>
    /// Builds one playground row of four columns: the original word, an icon-font glyph, the
    /// result, and a chip with the reason. When convert is true the original is struck through and
    /// dimmed and the converted text is shown in bold.
    /// </summary>
    private static UIElement PlaygroundRow(string word, string? alt, bool convert, string reason)
    {
        var row = new Grid { Margin = new Thickness(0, 4, 0, 4) };
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(118) });
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(28) });
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(118) });
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

        var from = new TextBlock { Text = word, FontSize = 13.5, VerticalAlignment = VerticalAlignment.Center, TextTrimming = TextTrimming.CharacterEllipsis };
        from.SetResourceReference(TextBlock.FontFamilyProperty, "MonoFont");
        from.SetResourceReference(TextBlock.ForegroundProperty, convert ? "TextTertiary" : "TextPrimary");
        if (convert) from.TextDecorations = TextDecorations.Strikethrough;
        row.Children.Add(from);

        var arrow = new TextBlock { Text = "\uE72A", FontSize = 11, VerticalAlignment = VerticalAlignment.Center };
        arrow.SetResourceReference(TextBlock.FontFamilyProperty, "IconFont");
        arrow.SetResourceReference(TextBlock.ForegroundProperty, "TextTertiary");
        Grid.SetColumn(arrow, 1);
        row.Children.Add(arrow);

        var to = new TextBlock
        {
            Text = convert ? alt : word,
            FontSize = 13.5,
            FontWeight = convert ? FontWeights.SemiBold : FontWeights.Normal,
            VerticalAlignment = VerticalAlignment.Center,
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        to.SetResourceReference(TextBlock.FontFamilyProperty, "MonoFont");
        to.SetResourceReference(TextBlock.ForegroundProperty, "TextPrimary");
        Grid.SetColumn(to, 2);
        row.Children.Add(to);

        var chip = new Border
        {
            CornerRadius = new CornerRadius(10),
            Padding = new Thickness(9, 2, 10, 3),
            HorizontalAlignment = HorizontalAlignment.Left
        };
        chip.SetResourceReference(Border.BackgroundProperty, convert ? "SuccessSoft" : "ControlHover");
        // The chip text wraps the localised reason in either a fix or a keep message, and the chip
        // colours follow the same choice.
        var chipText = new TextBlock { Text = convert ? Loc.T("Check.Fix", reason) : Loc.T("Check.Keep", reason), FontSize = 12, TextTrimming = TextTrimming.CharacterEllipsis };
        chipText.SetResourceReference(TextBlock.ForegroundProperty, convert ? "Success" : "TextSecondary");
        chip.Child = chipText;
        Grid.SetColumn(chip, 3);
        row.Children.Add(chip);

        return row;
    }

    private void AddWord_Click(object sender, RoutedEventArgs e) => AddWord();

    private void WordInput_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Return)
        {
            AddWord();
            e.Handled = true;
        }
    }

    /// <summary>
    /// Adds every word typed in the input box as an exception, clears the box, and notifies once
    /// only if at least one word was new.
    /// </summary>
    private void AddWord()
    {
        bool changed = false;
        // Words may be separated by spaces, commas or semicolons: "foo, bar;baz" adds three words.
        foreach (string word in WordInput.Text.Split(new[] { ' ', ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
            changed |= _settings.AddException(word);
        WordInput.Clear();
        // Input made of only separators, or only existing exceptions, clears the box without
        // raising Changed.
        if (changed) _settings.NotifyChanged(userInitiated: true);
    }

    /// <summary>
    /// Rebuilds the exception chips from the settings list and switches between the chips and the
    /// empty placeholder.
    /// </summary>
    private void RefreshWords()
    {
        WordChips.Children.Clear();
        foreach (string word in _settings.Exceptions)
        {
            var panel = new StackPanel { Orientation = Orientation.Horizontal };
            var text = new TextBlock { Text = word, FontSize = 13, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 4, 0) };
            text.SetResourceReference(TextBlock.ForegroundProperty, "TextPrimary");
            panel.Children.Add(text);
            // The word is kept in the button's Tag, and the handler reads it back from the sender
            // to remove it.
            var remove = new Button { Tag = word };
            remove.SetResourceReference(StyleProperty, "BtnRemove");
            remove.Click += (s, _) =>
            {
                _settings.Exceptions.Remove((string)((Button)s!).Tag);
                _settings.NotifyChanged(userInitiated: true);
            };
            panel.Children.Add(remove);
            var chip = new Border { Child = panel };
            chip.SetResourceReference(StyleProperty, "Chip");
            WordChips.Children.Add(chip);
        }
        // Exactly one of the placeholder and the chip panel is visible at a time.
        WordsEmpty.Visibility = _settings.Exceptions.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        WordChips.Visibility = _settings.Exceptions.Count == 0 ? Visibility.Collapsed : Visibility.Visible;
    }

    /// <summary>
    /// Rebuilds the layout pair list, showing only pairs whose two layouts are both installed, in
    /// stored order, with priority labels, move buttons, drag handles and enable toggles.
    /// </summary>
    private void RefreshPairs()
    {
        PairList.Children.Clear();
        // Without a switcher, every known layout counts as installed.
        var installed = (_switcher?.Languages ?? Layouts.All).ToHashSet();
        List<LayoutPairSetting> entries = _settings.LayoutPairs;
        // Holds indexes into the full settings list, not display positions, so moves act on the
        // real entries even when some are hidden. Entries whose Layouts string does not parse are
        // left out.
        List<int> shown = Enumerable.Range(0, entries.Count)
            .Where(i => LayoutPair.Parse(entries[i].Layouts) is { } p && installed.Contains(p.A) && installed.Contains(p.B))
            .ToList();

        // When no pair can be shown, a hint row takes the place of the list.
        if (shown.Count == 0)
        {
            var hint = new TextBlock { Text = Loc.T("Tray.NeedLayouts"), Margin = new Thickness(12, 6, 12, 2) };
            hint.SetResourceReference(TextBlock.StyleProperty, "RowDesc");
            PairList.Children.Add(hint);
            return;
        }

        for (int k = 0; k < shown.Count; k++)
        {
            int index = shown[k];
            LayoutPairSetting setting = entries[index];
            // Safe to dereference: only entries whose text parsed were kept in shown.
            LayoutPair p = LayoutPair.Parse(setting.Layouts)!.Value;

            var row = new Grid();
            foreach (var w in new[] { GridLength.Auto, GridLength.Auto, new GridLength(1, GridUnitType.Star), GridLength.Auto, GridLength.Auto })
                row.ColumnDefinitions.Add(new ColumnDefinition { Width = w });

            var grip = new TextBlock
            {
                Text = "\uE76F",
                FontSize = 14,
                Margin = new Thickness(2, 0, 12, 0),
                Cursor = Cursors.SizeAll,
                VerticalAlignment = VerticalAlignment.Center,
                ToolTip = Loc.T("Pairs.DragTip")
            };
            grip.SetResourceReference(TextBlock.FontFamilyProperty, "IconFont");
            grip.SetResourceReference(TextBlock.ForegroundProperty, "TextTertiary");
            row.Children.Add(grip);

            var keys = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 14, 0) };
            keys.Children.Add(HotkeyBox.Keycap(LayoutPair.CodeOf(p.A)));
            var swap = new TextBlock { Text = "⇄", FontSize = 14, Margin = new Thickness(6, 0, 6, 0), VerticalAlignment = VerticalAlignment.Center };
            swap.SetResourceReference(TextBlock.ForegroundProperty, "TextSecondary");
            keys.Children.Add(swap);
            keys.Children.Add(HotkeyBox.Keycap(LayoutPair.CodeOf(p.B)));
            Grid.SetColumn(keys, 1);
            row.Children.Add(keys);

            var labels = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
            var name = new TextBlock { Text = Loc.T("Pairs.Name", Loc.Capitalize(Loc.LayoutName(p.A)), Loc.LayoutName(p.B)), FontSize = 13.5 };
            name.SetResourceReference(TextBlock.ForegroundProperty, "TextPrimary");
            labels.Children.Add(name);
            // Priority counts visible rows, so the second visible row reads as priority 2 even if
            // hidden entries lie before it.
            var priority = new TextBlock { Text = k == 0 ? Loc.T("Pairs.Top") : Loc.T("Pairs.Priority", k + 1) };
            priority.SetResourceReference(TextBlock.StyleProperty, "RowDesc");
            labels.Children.Add(priority);
            Grid.SetColumn(labels, 2);
            row.Children.Add(labels);

            // The up and down targets are the neighbouring visible entries. With entries 0 to 3
            // and entry 1 hidden, shown is [0, 2, 3], and the row for entry 2 moves to 0 going up
            // and to 3 going down. -1 marks the first or last row and disables its button.
            int up = k > 0 ? shown[k - 1] : -1;
            int down = k < shown.Count - 1 ? shown[k + 1] : -1;
            var arrows = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(8, 0, 8, 0) };
            arrows.Children.Add(PairMoveButton("\uE70E", Loc.T("Pairs.Up"), up >= 0, () => MovePair(index, up)));
            arrows.Children.Add(PairMoveButton("\uE70D", Loc.T("Pairs.Down"), down >= 0, () => MovePair(index, down)));
            Grid.SetColumn(arrows, 3);
            row.Children.Add(arrows);

            var toggle = new CheckBox { IsChecked = setting.Enabled, VerticalAlignment = VerticalAlignment.Center };
            toggle.SetResourceReference(StyleProperty, "ToggleSwitch");
            AutomationProperties.SetName(toggle, name.Text);
            // Changes the stored entry's enabled flag directly, then notifies, which rebuilds the
            // list through Refresh.
            toggle.Click += (_, _) => { setting.Enabled = toggle.IsChecked == true; _settings.NotifyChanged(userInitiated: true); };
            Grid.SetColumn(toggle, 4);
            row.Children.Add(toggle);

            var item = new Border
            {
                Child = row,
                Padding = new Thickness(10, 8, 10, 8),
                CornerRadius = new CornerRadius(6),
                Background = System.Windows.Media.Brushes.Transparent,
                AllowDrop = true
            };

            // Dragging starts only from the grip and carries the source entry's settings index as
            // an int; marking the event handled keeps it from reaching the row beneath.
            grip.MouseLeftButtonDown += (_, e2) =>
            {
                e2.Handled = true;
                DragDrop.DoDragDrop(item, new DataObject(typeof(int), index), DragDropEffects.Move);
            };
            // Drops are accepted only when they carry an int index, and the row under the pointer
            // is highlighted.
            item.DragOver += (_, e2) =>
            {
                e2.Effects = e2.Data.GetDataPresent(typeof(int)) ? DragDropEffects.Move : DragDropEffects.None;
                item.SetResourceReference(Border.BackgroundProperty, "ControlHover");
                e2.Handled = true;
            };
            item.DragLeave += (_, _) => item.Background = System.Windows.Media.Brushes.Transparent;
            // Dropping moves the dragged entry into this row's settings index; a drop onto its own
            // row does nothing because MovePair ignores from equal to to.
            item.Drop += (_, e2) =>
            {
                item.Background = System.Windows.Media.Brushes.Transparent;
                if (e2.Data.GetData(typeof(int)) is int from)
                    MovePair(from, index);
            };

            PairList.Children.Add(item);
        }
    }

    /// <summary>
    /// Builds a small icon button that runs the move action, carrying the localised name as both
    /// tooltip and accessibility name.
    /// </summary>
    private static Button PairMoveButton(string glyph, string name, bool enabled, Action move)
    {
        var button = new Button { Content = glyph, IsEnabled = enabled, ToolTip = name };
        button.SetResourceReference(StyleProperty, "BtnIconSmall");
        AutomationProperties.SetName(button, name);
        button.Click += (_, _) => move();
        return button;
    }

    /// <summary>
    /// Moves one pair entry in the settings list and notifies. The entry is removed first and then
    /// inserted at the target index, so with [A, B, C] a move from 0 to 2 gives [B, C, A] and a
    /// move from 2 to 0 gives [C, A, B].
    /// </summary>
    private void MovePair(int from, int to)
    {
        List<LayoutPairSetting> entries = _settings.LayoutPairs;
        // Equal or out-of-range indexes do nothing and raise no change.
        if (from == to || from < 0 || to < 0 || from >= entries.Count || to >= entries.Count) return;
        LayoutPairSetting moved = entries[from];
        entries.RemoveAt(from);
        entries.Insert(to, moved);
        _settings.NotifyChanged(userInitiated: true);
    }

    private void AddApp_Click(object sender, RoutedEventArgs e) => AddApp(AppInput.Text);

    private void AppInput_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Return)
        {
            AddApp(AppInput.Text);
            e.Handled = true;
        }
    }

    /// <summary>
    /// Adds a process name to the excluded apps after normalising it; the input box is cleared even
    /// when the name is rejected.
    /// </summary>
    private void AddApp(string name)
    {
        name = Settings.NormalizeApp(name);
        AppInput.Clear();
        // Names that are empty after normalising, or already listed under any letter case, are
        // ignored.
        if (name.Length == 0 || _settings.ExcludedApps.Contains(name, StringComparer.OrdinalIgnoreCase)) return;
        _settings.ExcludedApps.Add(name);
        _settings.NotifyChanged(userInitiated: true);
    }

    /// <summary>
    /// Rebuilds the excluded-app list, one row per entry with an icon, the name and a remove
    /// button, then shows the empty placeholder if the list is empty.
    /// </summary>
    private void RefreshApps()
    {
        AppList.Children.Clear();
        foreach (string app in _settings.ExcludedApps)
        {
            var grid = new Grid { Margin = new Thickness(0, 2, 0, 2) };
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            UIElement icon;
            // Uses the icon of a running process with that name when one is found; otherwise a
            // generic icon-font glyph.
            ImageSource? runningIcon = AppIcon(app);
            if (runningIcon is not null)
            {
                icon = new Image { Width = 20, Height = 20, Source = runningIcon, Margin = new Thickness(2, 0, 12, 0) };
            }
            else
            {
                var glyph = new TextBlock { Text = "\uE71D", FontSize = 16, Width = 20, Margin = new Thickness(2, 0, 12, 0), VerticalAlignment = VerticalAlignment.Center };
                glyph.SetResourceReference(TextBlock.FontFamilyProperty, "IconFont");
                glyph.SetResourceReference(TextBlock.ForegroundProperty, "TextTertiary");
                icon = glyph;
            }
            grid.Children.Add(icon);

            // Stored names are shown with ".exe" appended.
            var name = new TextBlock { Text = app + ".exe", FontSize = 13.5, VerticalAlignment = VerticalAlignment.Center };
            name.SetResourceReference(TextBlock.ForegroundProperty, "TextPrimary");
            Grid.SetColumn(name, 1);
            grid.Children.Add(name);

            // As with exception words, the Tag carries the app name that the remove handler
            // deletes.
            var remove = new Button { Tag = app };
            remove.SetResourceReference(StyleProperty, "BtnRemove");
            remove.Click += (s, _) =>
            {
                _settings.ExcludedApps.Remove((string)((Button)s!).Tag);
                _settings.NotifyChanged(userInitiated: true);
            };
            Grid.SetColumn(remove, 2);
            grid.Children.Add(remove);

            var row = new Border { Child = grid, Padding = new Thickness(6), CornerRadius = new CornerRadius(6) };
            row.MouseEnter += (_, _) => row.SetResourceReference(Border.BackgroundProperty, "ControlHover");
            row.MouseLeave += (_, _) => row.Background = System.Windows.Media.Brushes.Transparent;
            AppList.Children.Add(row);
        }

        AppsEmpty.Visibility = _settings.ExcludedApps.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
    }

    /// <summary>
    /// Lists the processes that currently have a titled main window, other than this one and those
    /// already excluded, in a menu under the pick button; choosing an entry adds it through AddApp.
    /// </summary>
    private void PickApp_Click(object sender, RoutedEventArgs e)
    {
        var menu = new ContextMenu { PlacementTarget = PickAppButton, Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom };
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var found = new List<(string Name, string Title, ImageSource? Icon)>();
        foreach (System.Diagnostics.Process p in System.Diagnostics.Process.GetProcesses())
        {
            try
            {
                // Reading process properties can throw, for example when the process exits or
                // access is denied; the catch below skips that process and the finally disposes it
                // either way.
                if (p.MainWindowHandle == IntPtr.Zero || p.Id == Environment.ProcessId) continue;
                // seen.Add returns false for a name already collected, so each process name
                // appears once, taken from the first process found.
                if (string.IsNullOrWhiteSpace(p.MainWindowTitle) || !seen.Add(p.ProcessName) || _settings.IsExcludedApp(p.ProcessName)) continue;
                found.Add((p.ProcessName, p.MainWindowTitle, IconFromProcess(p)));
            }
            catch { }
            finally { p.Dispose(); }
        }
        // Sorted by process name without regard to case, so the menu order does not depend on
        // process enumeration order.
        foreach ((string name, string title, ImageSource? icon) in found.OrderBy(c => c.Name, StringComparer.OrdinalIgnoreCase))
        {
            var header = new StackPanel();
            header.Children.Add(new TextBlock { Text = name + ".exe" });
            var sub = new TextBlock { Text = title, FontSize = 11.5, MaxWidth = 280, TextTrimming = TextTrimming.CharacterEllipsis };
            sub.SetResourceReference(TextBlock.ForegroundProperty, "TextTertiary");
            header.Children.Add(sub);
            var item = new MenuItem { Header = header, Icon = icon is null ? null : new Image { Source = icon, Width = 18, Height = 18 } };
            item.Click += (_, _) => AddApp(name);
            menu.Items.Add(item);
        }
        // An empty result still opens the menu, with one disabled item explaining that no windows
        // were found.
        if (menu.Items.Count == 0)
            menu.Items.Add(new MenuItem { Header = Loc.T("Exc.NoWindows"), IsEnabled = false });
        menu.IsOpen = true;
    }

    /// <summary>
    /// Returns the icon associated with the process's executable, reading it from the shared cache
    /// by process name when possible and storing the result, null included, once extraction has
    /// been tried.
    /// </summary>
    private static ImageSource? IconFromProcess(System.Diagnostics.Process p)
    {
        // A cached null also returns here, so a process whose icon failed once is not queried
        // again.
        if (IconCache.TryGetValue(p.ProcessName, out ImageSource? cached))
            return cached;
        ImageSource? source = null;
        try
        {
            // MainModule can throw for processes this one may not inspect; the catch turns that
            // into a null icon.
            if (p.MainModule?.FileName is { } path)
            {
                using System.Drawing.Icon? icon = System.Drawing.Icon.ExtractAssociatedIcon(path);
                if (icon is not null)
                {
                    source = System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(
                        icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                    // Frozen so the cached image is immutable and can be shared by every window
                    // that reads it.
                    source.Freeze();
                }
            }
        }
        catch { }
        IconCache[p.ProcessName] = source;
        return source;
    }

    /// <summary>
    /// Finds an icon for a stored app name: first the shared cache, then each running process with
    /// that name, recording a miss when none yields one.
    /// </summary>
    private ImageSource? AppIcon(string processName)
    {
        if (IconCache.TryGetValue(processName, out ImageSource? cached)) return cached;
        if (_iconMisses.Contains(processName)) return null;
        System.Diagnostics.Process[] processes = System.Diagnostics.Process.GetProcessesByName(processName);
        try
        {
            foreach (System.Diagnostics.Process p in processes)
                if (IconFromProcess(p) is { } fresh) return fresh;
        }
        finally
        {
            // GetProcessesByName returns new Process objects, so all of them are disposed,
            // including after an early return.
            foreach (System.Diagnostics.Process p in processes) p.Dispose();
        }
        // Only reached when no process with that name produced an icon, including when none is
        // running.
        _iconMisses.Add(processName);
        return null;
    }

    /// <summary>
    /// Draws a small mock of the window (sidebar bars and a card with three lines) to illustrate a
    /// light or dark theme.
    /// </summary>
    private static UIElement ThemePreview(bool dark)
    {
        // Fixed colours rather than theme resources, so each preview keeps its own palette
        // whatever theme is active.
        Brush B(string light, string darkHex) => (SolidColorBrush)new BrushConverter().ConvertFrom(dark ? darkHex : light)!;

        var grid = new Grid { Background = B("#F6F7F9", "#16181D") };

        var sidebar = new Border { Width = 34, HorizontalAlignment = HorizontalAlignment.Left, Background = B("#EDEFF3", "#111317") };
        var stack = new StackPanel { Margin = new Thickness(6, 10, 6, 0) };
        // Four sidebar bars; the first uses the strong text colour as the selected item.
        for (int i = 0; i < 4; i++)
            stack.Children.Add(new Border
            {
                Height = 5,
                CornerRadius = new CornerRadius(2.5),
                Margin = new Thickness(0, 0, 0, 6),
                Background = i == 0 ? B("#171A21", "#ECEEF2") : B("#C9CED7", "#3A3F49")
            });
        sidebar.Child = stack;
        grid.Children.Add(sidebar);

        var card = new Border
        {
            Margin = new Thickness(44, 12, 10, 12),
            CornerRadius = new CornerRadius(5),
            Background = B("#FFFFFF", "#1E2127"),
            BorderBrush = B("#E2E5EA", "#2A2E36"),
            BorderThickness = new Thickness(1)
        };
        var lines = new StackPanel { Margin = new Thickness(8, 9, 8, 0) };
        for (int i = 0; i < 3; i++)
        {
            var line = new Grid { Margin = new Thickness(0, 0, 0, 9) };
            line.Children.Add(new Border
            {
                Height = 4,
                Width = 38,
                CornerRadius = new CornerRadius(2),
                HorizontalAlignment = HorizontalAlignment.Left,
                Background = B("#C9CED7", "#3A3F49")
            });
            line.Children.Add(new Border
            {
                Height = 8,
                Width = 15,
                CornerRadius = new CornerRadius(4),
                HorizontalAlignment = HorizontalAlignment.Right,
                Background = i == 1 ? B("#C9CED7", "#3A3F49") : B("#1F2430", "#E6E8EE")
            });
            lines.Children.Add(line);
        }
        card.Child = lines;
        grid.Children.Add(card);

        return grid;
    }

    /// <summary>
    /// The installed layouts, or every known layout when there is no switcher or it reports none.
    /// </summary>
    private IReadOnlyList<Lang> ShownLanguages
        => _switcher?.Languages is { Count: > 0 } langs ? langs : Layouts.All;

    /// <summary>
    /// Redraws the three tray icon previews in the current taskbar brightness, layouts and enabled
    /// state; it also runs on theme change because the taskbar colour may have changed.
    /// </summary>
    private void RefreshTrayPreviews()
    {
        bool taskbarLight = ThemeManager.TaskbarIsLight;
        IReadOnlyList<Lang> languages = ShownLanguages;
        TrayState state = CurrentTrayState;
        TrayPreviewKeycap.Child = TrayStrip(TrayIconStyle.Keycap, taskbarLight, languages, state);
        TrayPreviewText.Child = TrayStrip(TrayIconStyle.Text, taskbarLight, languages, state);
        TrayPreviewFlag.Child = TrayStrip(TrayIconStyle.Flag, taskbarLight, languages, state);
    }

    /// <summary>
    /// Disabled takes precedence: when the app is disabled, the auto-switch flag is ignored.
    /// </summary>
    private TrayState CurrentTrayState
        => !_settings.Enabled ? TrayState.Disabled : (_settings.AutoSwitch ? TrayState.Active : TrayState.AutoOff);

    /// <summary>
    /// Draws one preview strip: a taskbar-coloured background holding one tray icon per layout in
    /// the given style and state.
    /// </summary>
    private static UIElement TrayStrip(TrayIconStyle style, bool taskbarLight, IReadOnlyList<Lang> languages, TrayState state)
    {
        var background = new Border
        {
            Background = new SolidColorBrush(taskbarLight
                ? System.Windows.Media.Color.FromRgb(238, 240, 243)
                : System.Windows.Media.Color.FromRgb(28, 29, 34))
        };
        var row = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
        foreach (Lang lang in languages)
            row.Children.Add(TrayImage(LayoutPair.CodeOf(lang), lang, style, state, taskbarLight));
        background.Child = row;
        return background;
    }

    /// <summary>
    /// Renders one tray icon with the same factory as the real tray at 64 pixels and converts it to
    /// a frozen WPF image shown at 24 by 24.
    /// </summary>
    private static System.Windows.Controls.Image TrayImage(string code, Lang lang, TrayIconStyle style, TrayState state, bool taskbarLight)
    {
        using var bitmap = TrayIconFactory.Render(code, lang, style, state, taskbarLight, 64);
        // The colour passed to GetHbitmap fills transparent areas; an all-zero ARGB value keeps
        // them transparent.
        IntPtr hBitmap = bitmap.GetHbitmap(System.Drawing.Color.FromArgb(0));
        BitmapSource source;
        try
        {
            source = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(
                hBitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
        }
        finally
        {
            // In a finally so the GDI handle is freed even if the conversion throws.
            DeleteObject(hBitmap);
        }
        source.Freeze();
        var image = new System.Windows.Controls.Image { Source = source, Width = 24, Height = 24, Margin = new Thickness(4, 0, 4, 0) };
        // High-quality scaling keeps the 64-pixel bitmap smooth when drawn at 24 units.
        RenderOptions.SetBitmapScalingMode(image, BitmapScalingMode.HighQuality);
        return image;
    }

    private void TestSound_Click(object sender, RoutedEventArgs e) => _sounds?.Preview();

    /// <summary>
    /// Opens only https links, and marks every request handled so the hyperlink never navigates on
    /// its own.
    /// </summary>
    private void Link_RequestNavigate(object sender, RequestNavigateEventArgs e)
    {
        if (e.Uri.Scheme == Uri.UriSchemeHttps) Links.Open(e.Uri);
        e.Handled = true;
    }

    private void Support_Click(object sender, RoutedEventArgs e) => Links.Open(Links.Support);

    private void ResetAdaptation_Click(object sender, RoutedEventArgs e) => _vm.ResetAdaptation();

    /// <summary>
    /// Saves first so the file on disk is current, then opens Explorer with the settings file
    /// selected.
    /// </summary>
    private void OpenFolder_Click(object sender, RoutedEventArgs e)
    {
        _store.Save();
        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("explorer.exe", $"/select,\"{SettingsStore.FilePath}\"") { UseShellExecute = true });
    }

    /// <summary>
    /// Saves first, then opens the settings file with the program associated with its type; if that
    /// fails, for example when no program is associated, it opens in Notepad instead.
    /// </summary>
    private void EditFile_Click(object sender, RoutedEventArgs e)
    {
        _store.Save();
        try
        {
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(SettingsStore.FilePath) { UseShellExecute = true });
        }
        catch
        {
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("notepad.exe", $"\"{SettingsStore.FilePath}\"") { UseShellExecute = true });
        }
    }

    /// <summary>
    /// Suggests a file name holding today's date and exports the settings to the chosen path,
    /// reporting success or the exception message in the About status line.
    /// </summary>
    private void Export_Click(object sender, RoutedEventArgs e)
    {
        var dialog = new Microsoft.Win32.SaveFileDialog
        {
            FileName = $"EvroFen-{DateTime.Now:yyyy-MM-dd}.json",
            Filter = Loc.T("About.FileFilter")
        };
        if (dialog.ShowDialog(this) != true) return;
        try
        {
            _store.Export(dialog.FileName);
            ShowStatus(Loc.T("About.Exported", Path.GetFileName(dialog.FileName)), success: true);
        }
        catch (Exception ex)
        {
            ShowStatus(Loc.T("About.ExportFailed", ex.Message), success: false);
        }
    }

    /// <summary>
    /// Imports settings from the chosen file and shows the outcome; on failure the store supplies
    /// the error text, and an empty string is used when it gives none.
    /// </summary>
    private void Import_Click(object sender, RoutedEventArgs e)
    {
        var dialog = new Microsoft.Win32.OpenFileDialog { Filter = Loc.T("About.FileFilterAll") };
        if (dialog.ShowDialog(this) != true) return;
        if (_store.Import(dialog.FileName, out string? error))
            ShowStatus(Loc.T("About.Imported"), success: true);
        else
            ShowStatus(Loc.T("About.ImportFailed", error ?? ""), success: false);
    }

    /// <summary>
    /// Resetting takes two clicks: the first changes the button label and starts the four-second
    /// timer, and only a second click while it runs resets to defaults.
    /// </summary>
    private void Reset_Click(object sender, RoutedEventArgs e)
    {
        // A running DispatcherTimer reports IsEnabled true, so this detects whether a first click
        // is still pending.
        if (!_resetConfirm.IsEnabled)
        {
            ResetButton.Content = Loc.T("About.ResetConfirm");
            _resetConfirm.Start();
            return;
        }
        // Stopping the timer and restoring the label first means a later click starts a fresh
        // confirmation.
        _resetConfirm.Stop();
        ResetButton.Content = Loc.T("About.ResetButton");
        _settings.ResetToDefaults();
        ShowStatus(Loc.T("About.ResetDone"), success: true);
    }

    /// <summary>
    /// Shows a message in the About status line, coloured with the success or danger resource, and
    /// makes the line visible if it was hidden.
    /// </summary>
    private void ShowStatus(string text, bool success)
    {
        AboutStatus.Text = text;
        AboutStatus.SetResourceReference(TextBlock.ForegroundProperty, success ? "Success" : "Danger");
        AboutStatus.Visibility = Visibility.Visible;
    }
}
