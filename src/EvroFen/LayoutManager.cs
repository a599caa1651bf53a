using EvroFen.Domain.Keyboard;
using Microsoft.Win32;
using static EvroFen.Native.NativeMethods;

namespace EvroFen;

/// <summary>The keyboard layouts installed for the user, the layout of a window, and switching it.</summary>
internal sealed class LayoutManager
{
    private readonly Lazy<Dictionary<int, string>> _klids = new(ReadKlids);
    private Lang? _forced;

    /// <summary>The languages of the installed layouts, in the order Windows lists them.</summary>
    public IReadOnlyList<Lang> InstalledLanguages =>
        [.. InstalledLayouts().Select(hkl => KeyboardLayoutId.Classify(hkl, KlidOf)).OfType<Lang>().Distinct()];

    public bool IsInstalled(Lang lang) => InstalledLanguages.Contains(lang);

    /// <summary>The layout of the window's thread, or the one <see cref="SwitchAndWait"/> forced until <see cref="ClearForced"/>.</summary>
    public Lang? CurrentLang(nint hwnd) =>
        _forced ?? KeyboardLayoutId.Classify(LayoutOf(hwnd), KlidOf);

    /// <summary>Asks the foreground window to take the language's layout and waits at most <paramref name="ms"/> for it.</summary>
    public void SwitchAndWait(Lang lang, int ms)
    {
        if (KeyboardLayoutId.Preferred(InstalledLayouts(), lang, KlidOf) is not { } hkl) return;
        var hwnd = GetForegroundWindow();
        PostMessage(hwnd, WM_INPUTLANGCHANGEREQUEST, 0, (nint)(int)hkl);
        _forced = lang;
        for (var waited = 0; waited < ms && LayoutOf(hwnd) != hkl; waited += 5)
            Thread.Sleep(5);
    }

    public void ClearForced() => _forced = null;

    private static uint LayoutOf(nint hwnd) =>
        (uint)GetKeyboardLayout(GetWindowThreadProcessId(hwnd, out _));

    private static uint[] InstalledLayouts()
    {
        var list = new nint[Math.Max(GetKeyboardLayoutList(0, null), 0)];
        var count = GetKeyboardLayoutList(list.Length, list);
        return [.. list.Take(count).Select(hkl => (uint)hkl)];
    }

    private string? KlidOf(int layoutId) => _klids.Value.GetValueOrDefault(layoutId);

    /// <summary>The registry's KLIDs by their "Layout Id", the id that a variant layout's HKL carries.</summary>
    private static Dictionary<int, string> ReadKlids()
    {
        var klids = new Dictionary<int, string>();
        using var layouts = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\Keyboard Layouts");
        foreach (var klid in layouts?.GetSubKeyNames() ?? [])
        {
            using var key = layouts!.OpenSubKey(klid);
            if (key?.GetValue("Layout Id") is string id
                && int.TryParse(id, System.Globalization.NumberStyles.HexNumber, null, out var layoutId))
                klids.TryAdd(layoutId, klid);
        }
        return klids;
    }
}
