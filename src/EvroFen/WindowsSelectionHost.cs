using EvroFen.Domain.Keyboard;
using EvroFen.Domain.Selection;
using static EvroFen.Native.NativeMethods;

namespace EvroFen;

/// <summary>The selection conversion's operating system: focus, the clipboard, synthesized keys and layouts.</summary>
internal sealed class WindowsSelectionHost(ClipboardWorker clipboard, LayoutManager layouts, Func<LayoutPairs> pairs)
    : ISelectionHost
{
    private const int ModifierWaitMs = 2000;
    private const int PollMs = 15;

    /// <summary>The foreground window and the control in it that has the keyboard focus.</summary>
    public FocusContext? CaptureFocus()
    {
        var window = GetForegroundWindow();
        var info = new GUITHREADINFO { cbSize = (uint)System.Runtime.InteropServices.Marshal.SizeOf<GUITHREADINFO>() };
        if (window == 0 || !GetGUIThreadInfo(GetWindowThreadProcessId(window, out _), ref info)) return null;
        return new FocusContext(window, info.hwndFocus);
    }

    public async Task WaitForModifiersReleaseAsync()
    {
        for (var waited = 0; waited < ModifierWaitMs
             && (IsDown(VK_SHIFT) || IsDown(VK_CONTROL) || IsDown(VK_MENU) || IsDown(VK_LWIN) || IsDown(VK_RWIN));
             waited += PollMs)
            await Task.Delay(PollMs);
    }

    public Task<ClipboardBackup> BackupClipboardAsync() => clipboard.BackupAsync();

    public long GetClipboardSequence() => clipboard.Sequence;

    public void SendCopy() => InputSender.Chord(VK_CONTROL, 'C');

    public Task<string> ReadClipboardTextAsync() => clipboard.ReadTextAsync();

    public Task<bool> WriteTemporaryClipboardTextAsync(string text) => clipboard.WriteTextAsync(text);

    public Task<bool> WaitClipboardFreeAsync() => clipboard.WaitFreeAsync();

    public void SendPaste() => InputSender.Chord(VK_CONTROL, 'V');

    public bool TypeText(string text) => InputSender.Replace(0, text);

    public void SwitchLayout(Lang lang) => layouts.SwitchAndWait(lang, 80);

    public bool IsLayoutAvailable(Lang lang) => layouts.IsInstalled(lang);

    public LayoutPairs Pairs => pairs();

    public Task RestoreClipboardAsync(ClipboardBackup backup) => clipboard.RestoreAsync(backup);

    public Task DelayAsync(int milliseconds) => Task.Delay(milliseconds);
}
