using System.Windows.Threading;
using EvroFen.Domain.Configuration;
using EvroFen.Domain.Keyboard;
using EvroFen.Localization;
using EvroFen.Native;
using Forms = System.Windows.Forms;

namespace EvroFen;

/// <summary>
/// The tray icon and the parts it starts: the layouts, the <see cref="Switcher"/> and the keyboard hook. The icon
/// shows the foreground window's layout in the chosen style and state; its menu turns the switcher on and off, opens
/// the settings and exits, and corrections appear as balloon hints.
/// </summary>
internal sealed class TrayButton : IDisposable
{
    private const int HintMs = 2500;

    private readonly SettingsStore _store;
    private readonly Settings _settings;
    private readonly LayoutManager _layouts = new();
    private readonly KeyboardHook _hook;
    private readonly Forms.NotifyIcon _icon;
    private readonly Forms.ToolStripMenuItem _enabled, _autoSwitch, _open, _exit;
    private readonly DispatcherTimer _layoutWatch;
    private string? _shown;

    public TrayButton(SettingsStore store, Sounds sounds, ClipboardWorker clipboard, Action<int> showSettings)
    {
        _store = store;
        _settings = store.Current;
        // The Switcher posts to this thread's context, which WPF installs only once Application.Run starts.
        if (SynchronizationContext.Current is null)
            SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(Dispatcher.CurrentDispatcher));
        Switcher = new Switcher(_settings, _layouts, sounds, clipboard);
        _hook = new KeyboardHook(Switcher);
        _hook.Start();

        _enabled = new Forms.ToolStripMenuItem { CheckOnClick = true };
        _enabled.Click += (_, _) => Toggle(() => _settings.Enabled = _enabled.Checked);
        _autoSwitch = new Forms.ToolStripMenuItem { CheckOnClick = true };
        _autoSwitch.Click += (_, _) => Toggle(() => _settings.AutoSwitch = _autoSwitch.Checked);
        _open = new Forms.ToolStripMenuItem();
        _open.Click += (_, _) => showSettings(0);
        _exit = new Forms.ToolStripMenuItem();
        _exit.Click += (_, _) => System.Windows.Application.Current?.Shutdown();
        var menu = new Forms.ContextMenuStrip();
        menu.Items.AddRange([_enabled, _autoSwitch, new Forms.ToolStripSeparator(), _open, _exit]);
        _icon = new Forms.NotifyIcon { ContextMenuStrip = menu, Visible = true };
        _icon.DoubleClick += (_, _) => showSettings(0);

        Switcher.Corrected += c => Hint(Loc.T("Tray.Corrected", c.From, c.To));
        Switcher.Notify += Hint;
        _settings.Changed += Redraw;
        ThemeManager.Changed += Redraw;
        Loc.Changed += Redraw;
        _layoutWatch = new DispatcherTimer(TimeSpan.FromMilliseconds(250), DispatcherPriority.Background, (_, _) => Redraw(),
            Dispatcher.CurrentDispatcher);
        _layoutWatch.Start();
        Redraw();
    }

    public Switcher Switcher { get; }

    private TrayState State =>
        !_settings.Enabled ? TrayState.Disabled : _settings.AutoSwitch ? TrayState.Active : TrayState.AutoOff;

    private void Toggle(Action apply)
    {
        apply();
        _settings.NotifyChanged(userInitiated: true);
    }

    private void Hint(string text)
    {
        if (_settings.ShowHints) _icon.ShowBalloonTip(HintMs, "EvroFen", text, Forms.ToolTipIcon.None);
    }

    /// <summary>Draws the icon again when the layout, the style, the state, the taskbar or the language changed.</summary>
    private void Redraw()
    {
        var lang = _layouts.CurrentLang(NativeMethods.GetForegroundWindow()) ?? Lang.En;
        var taskbarLight = ThemeManager.TaskbarIsLight;
        var key = $"{lang}|{_settings.TrayStyle}|{State}|{taskbarLight}|{Loc.Current}";
        if (key == _shown) return;
        _shown = key;

        var size = Forms.SystemInformation.SmallIconSize.Width;
        using (var bitmap = TrayIconFactory.Render(LayoutPair.CodeOf(lang), lang, _settings.TrayStyle, State, taskbarLight, size))
        {
            var handle = bitmap.GetHicon();
            var old = _icon.Icon;
            _icon.Icon = (System.Drawing.Icon)System.Drawing.Icon.FromHandle(handle).Clone();
            NativeMethods.DestroyIcon(handle);
            old?.Dispose();
        }
        _icon.Text = $"EvroFen: {Loc.LayoutName(lang)} — {Loc.T("Tray.State." + State)}";
        _enabled.Text = Loc.T("Tray.Enabled");
        _enabled.Checked = _settings.Enabled;
        _autoSwitch.Text = Loc.T("Tray.AutoSwitch");
        _autoSwitch.Checked = _settings.AutoSwitch;
        _open.Text = Loc.T("Tray.Settings");
        _exit.Text = Loc.T("Tray.Exit");
    }

    /// <summary>
    /// Program's --restore: the switcher forgets its typing state, modifier keys still held by the program's own input
    /// are released, the settings are saved, the icon is removed and the process exits.
    /// </summary>
    public void RestoreAllAndExit()
    {
        Switcher.Invalidate();
        InputSender.ReleaseModifiers();
        _store.Save();
        Dispose();
        Environment.Exit(0);
    }

    public void Dispose()
    {
        _layoutWatch.Stop();
        _settings.Changed -= Redraw;
        ThemeManager.Changed -= Redraw;
        Loc.Changed -= Redraw;
        _hook.Dispose();
        _icon.Visible = false;
        _icon.Dispose();
    }
}
