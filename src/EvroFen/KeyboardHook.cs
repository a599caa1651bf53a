using System.Runtime.InteropServices;
using System.Windows.Automation;
using System.Windows.Threading;
using EvroFen.Domain.Input;
using static EvroFen.Native.NativeMethods;

namespace EvroFen;

/// <summary>
/// Feeds the <see cref="Switcher"/>: the low-level keyboard and mouse hooks, a watchdog that reinstalls the keyboard
/// hook when Windows has silently dropped it, and the focus changes that enter and leave password fields.
/// </summary>
internal sealed class KeyboardHook : IDisposable
{
    private readonly Switcher _switcher;
    private readonly HookProc _keyboardProc;
    private readonly HookProc _mouseProc;
    private readonly DispatcherTimer _watchdog;
    private readonly AutomationFocusChangedEventHandler _focusChanged;
    private nint _keyboardHook, _mouseHook;
    private long _lastHookEvent = Environment.TickCount64;
    private long _lastReinstall = Environment.TickCount64;

    public KeyboardHook(Switcher switcher)
    {
        _switcher = switcher;
        _keyboardProc = OnKeyboard;
        _mouseProc = OnMouse;
        _watchdog = new DispatcherTimer(TimeSpan.FromMilliseconds(500), DispatcherPriority.Background, (_, _) => Watch(),
            Dispatcher.CurrentDispatcher);
        var dispatcher = Dispatcher.CurrentDispatcher;
        _focusChanged = (sender, _) =>
        {
            bool password;
            try
            {
                password = sender is AutomationElement element && element.Current.IsPassword;
            }
            catch (ElementNotAvailableException)
            {
                password = false;
            }
            dispatcher.BeginInvoke(() => _switcher.SetInPasswordField(password));
        };
    }

    public void Start()
    {
        Install();
        _watchdog.Start();
        Task.Run(() => Automation.AddAutomationFocusChangedEventHandler(_focusChanged));
    }

    private void Install()
    {
        var module = GetModuleHandle(null);
        _keyboardHook = SetWindowsHookEx(WH_KEYBOARD_LL, _keyboardProc, module, 0);
        _mouseHook = SetWindowsHookEx(WH_MOUSE_LL, _mouseProc, module, 0);
        if (_keyboardHook == 0) Log.Info("The keyboard hook is not installed, error " + Marshal.GetLastWin32Error());
    }

    private void Uninstall()
    {
        if (_keyboardHook != 0) UnhookWindowsHookEx(_keyboardHook);
        if (_mouseHook != 0) UnhookWindowsHookEx(_mouseHook);
        _keyboardHook = _mouseHook = 0;
    }

    private nint OnKeyboard(int code, nint wParam, nint lParam)
    {
        if (code >= 0)
        {
            _lastHookEvent = Environment.TickCount64;
            var key = Marshal.PtrToStructure<KBDLLHOOKSTRUCT>(lParam);
            bool down = wParam is WM_KEYDOWN or WM_SYSKEYDOWN;
            try
            {
                if (_switcher.OnKey((int)key.vkCode, down, (key.flags & LLKHF_INJECTED) != 0, key.dwExtraInfo))
                    return 1;
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }
        return CallNextHookEx(_keyboardHook, code, wParam, lParam);
    }

    private nint OnMouse(int code, nint wParam, nint lParam)
    {
        if (code >= 0) _lastHookEvent = Environment.TickCount64;
        if (code >= 0 && wParam is WM_LBUTTONDOWN or WM_RBUTTONDOWN or WM_MBUTTONDOWN or WM_XBUTTONDOWN)
        {
            try
            {
                _switcher.OnMouseDown();
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }
        return CallNextHookEx(_mouseHook, code, wParam, lParam);
    }

    /// <summary>Reinstalls the hooks when input reaches the foreground while they hear nothing.</summary>
    private void Watch()
    {
        var info = new LASTINPUTINFO { cbSize = (uint)Marshal.SizeOf<LASTINPUTINFO>() };
        if (!GetLastInputInfo(ref info)) return;
        var now = Environment.TickCount64;
        long sinceInput = unchecked((uint)Environment.TickCount - info.dwTime);
        if (!HookWatchdog.ShouldReinstall(sinceInput, now - _lastHookEvent, now - _lastReinstall)) return;
        Log.Info("The keyboard hook went silent; reinstalling it");
        Uninstall();
        Install();
        _lastReinstall = _lastHookEvent = now;
        _switcher.Invalidate();
    }

    public void Dispose()
    {
        _watchdog.Stop();
        Uninstall();
        Automation.RemoveAutomationFocusChangedEventHandler(_focusChanged);
    }
}
