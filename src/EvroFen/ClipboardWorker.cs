using System.Runtime.InteropServices;
using EvroFen.Domain.Selection;
using EvroFen.Native;

namespace EvroFen;

/// <summary>
/// The clipboard work of the selection conversion, retried while another program holds the clipboard (Windows
/// Forms' clipboard calls retry by themselves): backing it up and restoring it, reading and writing text, and waiting
/// until it is free.
/// </summary>
internal sealed class ClipboardWorker
{
    /// <summary>The format with which password managers mark what no clipboard tool should read.</summary>
    private const string SensitiveFormat = "ExcludeClipboardContentFromMonitorProcessing";

    private const int RetryMs = 30;
    private const int FreeTimeoutMs = 1000;

    public long Sequence => NativeMethods.GetClipboardSequenceNumber();

    public Task<ClipboardBackup> BackupAsync()
    {
        var copy = Try(() =>
        {
            var data = System.Windows.Forms.Clipboard.GetDataObject();
            if (data is null) return new ClipboardBackup(ClipboardState.Empty, null);
            if (data.GetDataPresent(SensitiveFormat)) return new ClipboardBackup(ClipboardState.Sensitive, null);
            var saved = new System.Windows.Forms.DataObject();
            foreach (var format in data.GetFormats(false))
            {
                if (data.GetData(format, false) is { } value) saved.SetData(format, false, value);
            }
            return new ClipboardBackup(saved.GetFormats().Length == 0 ? ClipboardState.Empty : ClipboardState.Readable, saved);
        });
        return Task.FromResult(copy ?? new ClipboardBackup(ClipboardState.Unreadable, null));
    }

    public Task<string> ReadTextAsync() =>
        Task.FromResult(Try(() => System.Windows.Forms.Clipboard.ContainsText() ? System.Windows.Forms.Clipboard.GetText() : "") ?? "");

    public Task<bool> WriteTextAsync(string text) =>
        Task.FromResult(Try<object>(() =>
        {
            System.Windows.Forms.Clipboard.SetDataObject(text, true);
            return text;
        }) is not null);

    public async Task<bool> WaitFreeAsync()
    {
        for (var waited = 0; waited < FreeTimeoutMs; waited += RetryMs)
        {
            if (NativeMethods.GetOpenClipboardWindow() == 0) return true;
            await Task.Delay(RetryMs);
        }
        return false;
    }

    public Task RestoreAsync(ClipboardBackup backup)
    {
        if (backup.State is ClipboardState.Sensitive or ClipboardState.Unreadable) return Task.CompletedTask;
        Try<object>(() =>
        {
            if (backup.Payload is System.Windows.Forms.DataObject saved && backup.State == ClipboardState.Readable)
                System.Windows.Forms.Clipboard.SetDataObject(saved, true);
            else
                System.Windows.Forms.Clipboard.Clear();
            return backup;
        });
        return Task.CompletedTask;
    }

    /// <summary>Runs a clipboard call; null when the clipboard stayed busy through its own retries.</summary>
    private static T? Try<T>(Func<T> action) where T : class
    {
        try
        {
            return action();
        }
        catch (ExternalException ex)
        {
            Log.Info("The clipboard stays busy: " + ex.Message);
            return null;
        }
    }
}
