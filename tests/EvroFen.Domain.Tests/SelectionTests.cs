/*
 * Drives SelectionConverter against an in-memory host that plays the text field, clipboard and
 * layout. The converter copies the selection through the host's clipboard, transforms it, writes
 * it back by typing or pasting, and restores the clipboard. The tests check the transformed text,
 * that the clipboard ends as "kept", the layout switch, and three cases that leave the field
 * untouched.
 */
using EvroFen.Domain.Keyboard;
using EvroFen.Domain.Selection;
using EvroFen.Domain.Typing;

namespace EvroFen.Domain.Tests;

/// <summary>The selection hotkeys' job: copy, transform, type or paste back, and put the clipboard back.</summary>
public sealed class SelectionTests
{
    /// <summary>A text field with a selection, a clipboard and a layout, in place of the operating system.</summary>
    private sealed class FieldHost(string selection) : ISelectionHost
    {
        public string Selection = selection;
        public string Clipboard = "kept";
        /// <summary>
        /// Counts each clipboard write, as the system clipboard sequence number does, so a copy
        /// shows up as a change.
        /// </summary>
        public long Sequence;
        public Lang? Layout;
        public ClipboardState State = ClipboardState.Readable;
        private static readonly FocusContext Focus = new(1, 2);

        public FocusContext? CaptureFocus() => Focus;
        public Task WaitForModifiersReleaseAsync() => Task.CompletedTask;
        /// <summary>
        /// Snapshots the current State and text; setting State to Sensitive beforehand makes the
        /// converter stop before touching the field.
        /// </summary>
        public Task<ClipboardBackup> BackupClipboardAsync() => Task.FromResult(new ClipboardBackup(State, Clipboard));
        public long GetClipboardSequence() => Sequence;
        /// <summary>
        /// A copy with nothing selected writes nothing and leaves Sequence unchanged, as a real
        /// copy of an empty selection would.
        /// </summary>
        public void SendCopy() => _ = Selection.Length > 0 && WriteClipboard(Selection);
        public Task<string> ReadClipboardTextAsync() => Task.FromResult(Clipboard);
        public Task<bool> WriteTemporaryClipboardTextAsync(string text) => Task.FromResult(WriteClipboard(text));
        public Task<bool> WaitClipboardFreeAsync() => Task.FromResult(true);
        public void SendPaste() => Selection = Clipboard;
        /// <summary>
        /// Typing replaces the whole selection and reports success for any non-null text.
        /// </summary>
        public bool TypeText(string text) => (Selection = text) is not null;
        public void SwitchLayout(Lang lang) => Layout = lang;
        public bool IsLayoutAvailable(Lang lang) => true;
        public LayoutPairs Pairs => LayoutPairs.Default;
        /// <summary>
        /// Restoring writes the saved text back and bumps Sequence like any other write.
        /// </summary>
        public Task RestoreClipboardAsync(ClipboardBackup backup) => Task.FromResult(WriteClipboard((string)backup.Payload!));
        public Task DelayAsync(int milliseconds) => Task.CompletedTask;

        private bool WriteClipboard(string text)
        {
            Clipboard = text;
            Sequence++;
            return true;
        }
    }

    /// <summary>
    /// Latin text is transliterated to Cyrillic and Cyrillic to Latin, and the soft sign "Ь" has no
    /// Latin letter, so "буква Ь" becomes "bukva ".
    /// </summary>
    [Theory]
    [InlineData(SelectionAction.ConvertLayout, "ghbdtn vbh", "привет мир")]
    [InlineData(SelectionAction.ConvertLayout, "(ghbdtn)", "(привет)")]
    [InlineData(SelectionAction.InvertCase, "Hello World", "hELLO wORLD")]
    [InlineData(SelectionAction.Transliterate, "Щука и ёж", "Shchuka i yozh")]
    [InlineData(SelectionAction.Transliterate, "privet xorosho", "привет хорошо")]
    [InlineData(SelectionAction.Transliterate, "буква Ь", "bukva ")]
    public async Task TheSelectionIsTransformedAndTheClipboardPutBack(SelectionAction action, string selected, string expected)
    {
        var host = new FieldHost(selected);
        var result = await new SelectionConverter().RunAsync(action, new FocusContext(1, 2), host);
        Assert.Equal(SelectionStatus.Done, result.Status);
        Assert.Equal(expected, host.Selection);
        // Whatever the converter stored in the clipboard along the way, the original "kept" text
        // must be back at the end.
        Assert.Equal("kept", host.Clipboard);
        // Only layout conversion switches the layout, here to Russian; the other actions leave
        // Layout null.
        Assert.Equal(action == SelectionAction.ConvertLayout ? Lang.Ru : null, host.Layout);
    }

    [Fact]
    public async Task NoSelectionASensitiveClipboardOrAnotherWindowLeaveTheFieldAlone()
    {
        var converter = new SelectionConverter();
        var nothing = new FieldHost("");
        Assert.Equal(SelectionStatus.NothingSelected,
            (await converter.RunAsync(SelectionAction.InvertCase, new FocusContext(1, 2), nothing)).Status);

        var sensitive = new FieldHost("secret") { State = ClipboardState.Sensitive };
        Assert.Equal(SelectionStatus.SensitiveClipboard,
            (await converter.RunAsync(SelectionAction.InvertCase, new FocusContext(1, 2), sensitive)).Status);
        Assert.Equal("secret", sensitive.Selection);

        var elsewhere = new FieldHost("text");
        // The focus passed in, (9, 9), differs from the (1, 2) the host reports, so the converter
        // sees a different window and does nothing.
        Assert.Equal(SelectionStatus.WindowChanged,
            (await converter.RunAsync(SelectionAction.InvertCase, new FocusContext(9, 9), elsewhere)).Status);
        Assert.Equal("text", elsewhere.Selection);
    }
}
