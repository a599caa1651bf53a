using System.Windows;
using System.Windows.Interop;
using EvroFen.Domain.Configuration;
using EvroFen.Native;
using Microsoft.Win32;

namespace EvroFen;

/// <summary>
/// The light and dark themes: App.xaml holds both palettes ("Theme.Light", "Theme.Dark"), and the chosen one is merged
/// into the application's resources. <see cref="AppTheme.System"/> follows Windows' app theme.
/// </summary>
internal static class ThemeManager
{
    private const string PersonalizeKey = @"Software\Microsoft\Windows\CurrentVersion\Themes\Personalize";

    private static AppTheme _theme;
    private static ResourceDictionary? _palette;
    private static bool _watching;

    /// <summary>Raised when the applied palette or the Windows theme changes.</summary>
    public static event Action? Changed;

    public static bool IsDark { get; private set; }

    /// <summary>Whether the taskbar is light (Windows' SystemUsesLightTheme).</summary>
    public static bool TaskbarIsLight => ReadPersonalize("SystemUsesLightTheme");

    public static void Apply(AppTheme theme)
    {
        _theme = theme;
        if (!_watching)
        {
            _watching = true;
            SystemEvents.UserPreferenceChanged += (_, e) =>
            {
                if (e.Category == UserPreferenceCategory.General)
                    Application.Current?.Dispatcher.BeginInvoke(() => Refresh(force: true));
            };
        }
        Refresh(force: false);
    }

    private static void Refresh(bool force)
    {
        var dark = _theme == AppTheme.Dark || (_theme == AppTheme.System && !ReadPersonalize("AppsUseLightTheme"));
        if (Application.Current is not { } app || (!force && dark == IsDark && _palette is not null)) return;
        IsDark = dark;
        if (_palette is not null) app.Resources.MergedDictionaries.Remove(_palette);
        _palette = (ResourceDictionary)app.Resources[dark ? "Theme.Dark" : "Theme.Light"];
        app.Resources.MergedDictionaries.Add(_palette);
        Changed?.Invoke();
    }

    /// <summary>A pack URI to a resource built into the program.</summary>
    public static Uri Pack(string path) => new($"pack://application:,,,/{path.TrimStart('/')}", UriKind.Absolute);

    /// <summary>Gives the window's title bar the theme's colours.</summary>
    public static void ApplyWindowChrome(Window window)
    {
        var hwnd = new WindowInteropHelper(window).Handle;
        if (hwnd == 0) return;
        int dark = IsDark ? 1 : 0;
        NativeMethods.DwmSetWindowAttribute(hwnd, NativeMethods.DWMWA_USE_IMMERSIVE_DARK_MODE, ref dark, sizeof(int));
    }

    /// <summary>A light-theme flag of Windows' personalization; light when it is not set.</summary>
    private static bool ReadPersonalize(string name)
    {
        using var key = Registry.CurrentUser.OpenSubKey(PersonalizeKey);
        return key?.GetValue(name) is not int value || value != 0;
    }
}
