using System.Windows;
using EvroFen.Domain.Detection;
using EvroFen.Localization;
using EvroFen.UI;

namespace EvroFen;

/// <summary>
/// The WPF application: starts the settings, the interface language and theme, the sounds and the tray, and opens the
/// settings window when asked, by a switch or by a second start of the program.
/// </summary>
internal sealed partial class App : Application
{
    private const string ShowSettingsName = @"Local\EvroFen.ShowSettings";

    private SettingsStore? _store;
    private Sounds? _sounds;
    private TrayButton? _tray;
    private SettingsWindow? _window;
    private EventWaitHandle? _showSettings;

    public void Start(bool openSettings)
    {
        SettingsStore.MigrateFromKeySwitcher();
        _store = new SettingsStore();
        SettingsStore.RepairAutoStart();
        _store.StartWatching(Dispatcher);

        var settings = _store.Current;
        ApplyLook();
        settings.Changed += ApplyLook;

        _sounds = new Sounds(settings);
        _tray = new TrayButton(_store, _sounds, new ClipboardWorker(), ShowSettings);
        LanguageModels.Warmup(_tray.Switcher.Languages);

        _showSettings = new EventWaitHandle(false, EventResetMode.AutoReset, ShowSettingsName);
        ThreadPool.RegisterWaitForSingleObject(_showSettings, (_, _) => Dispatcher.BeginInvoke(() => ShowSettings(0)),
            null, Timeout.Infinite, false);

        if (openSettings) ShowSettings(0);
    }

    private void ApplyLook()
    {
        Loc.Apply(Loc.Resolve(_store!.Current.Language));
        ThemeManager.Apply(_store.Current.Theme);
    }

    /// <summary>Opens the settings window at the page, or brings the open one to the front.</summary>
    private void ShowSettings(int page)
    {
        if (_window is null)
        {
            _window = new SettingsWindow(_store!, _tray!.Switcher, _sounds!);
            _window.Closed += (_, _) => _window = null;
            _window.Show();
        }
        if (_window.WindowState == WindowState.Minimized) _window.WindowState = WindowState.Normal;
        _window.ShowPage(page);
        _window.Activate();
    }

    protected override void OnExit(ExitEventArgs e)
    {
        _store?.Save();
        _tray?.Dispose();
        _sounds?.Dispose();
        base.OnExit(e);
    }
}
