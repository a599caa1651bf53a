using System;
using System.Linq;
using System.Threading.Tasks;
using EvroFen.Domain.Detection;
using EvroFen.Domain.Keyboard;
using EvroFen.Domain.Text;
using EvroFen.Domain.Typing;

namespace EvroFen.Domain.Selection
{
    /// <summary>
    /// Converts the selected text: copies it, transforms it (layout, case or transliteration)
    /// and types or pastes the result back, re-checking the target window both after the copy
    /// and right before the paste.
    /// </summary>
    public sealed class SelectionConverter
    {
        /// <summary>
        /// How long to wait for the copy to change the clipboard; when nothing is selected no
        /// change ever arrives.
        /// </summary>
        private const int CopyTimeoutMs = 500;
        /// <summary>
        /// With a 500 ms timeout this gives at most 25 polls.
        /// </summary>
        private const int PollMs = 20;

        /// <summary>Bound on waiting for the clipboard to free up for a write.</summary>
        private const int TemporaryWriteTimeoutMs = 2000;
        /// <summary>
        /// The write loop runs at waited = 0, 60, … 1980, so it makes at most 34 attempts.
        /// </summary>
        private const int TemporaryWriteRetryMs = 60;
        /// <summary>
        /// Extra settle after the paste is sent, before waiting for the clipboard to free up;
        /// the target application may read the clipboard only after the keystroke arrives.
        /// </summary>
        private const int PasteSettleMs = 300;

        /// <summary>
        /// Longest text typed directly; longer text is pasted.
        /// </summary>
        private const int MaxTypeOverLength = 2000;

        /// <summary>
        /// Line breaks, tabs, brackets and quotes trigger auto-indent, auto-closing and similar
        /// editor behaviour when typed, so text containing them is pasted instead.
        /// </summary>
        private static readonly char[] UnsafeToType =
            { '\r', '\n', '\t', '(', ')', '[', ']', '{', '}', '"', '\'', '`', '<', '>' };

        /// <summary>
        /// The caller's clipboard is restored on every path after the copy changed it. Returns
        /// before that point never touch the clipboard.
        /// </summary>
        public async Task<SelectionResult> RunAsync(
            SelectionAction action, FocusContext requested, ISelectionHost host)
        {
            // The hotkey's modifier would otherwise corrupt the injected copy.
            await host.WaitForModifiersReleaseAsync();
            if (host.CaptureFocus() != requested) return new SelectionResult(SelectionStatus.WindowChanged);

            // The backup is taken before the copy overwrites the clipboard. An unreadable or
            // sensitive clipboard stops the run before anything is copied.
            var backup = await host.BackupClipboardAsync();
            if (backup.State == ClipboardState.Unreadable) return new SelectionResult(SelectionStatus.ClipboardUnavailable);
            if (backup.State == ClipboardState.Sensitive) return new SelectionResult(SelectionStatus.SensitiveClipboard);

            // The sequence is read before SendCopy, so any later change counts as the copy's
            // result.
            var sequence = host.GetClipboardSequence();
            host.SendCopy();
            int waited = 0;
            while (host.GetClipboardSequence() == sequence && waited < CopyTimeoutMs)
            {
                await host.DelayAsync(PollMs);
                waited += PollMs;
            }
            // The check is repeated after the loop because the last poll may have run out the
            // timeout. An unchanged clipboard needs no restore.
            if (host.GetClipboardSequence() == sequence)
                return new SelectionResult(SelectionStatus.NothingSelected);

            // The restore runs in finally, so it also happens when the conversion throws.
            try
            {
                return await ConvertCopiedAsync(action, requested, host);
            }
            finally
            {
                await host.RestoreClipboardAsync(backup);
            }
        }

        private static async Task<SelectionResult> ConvertCopiedAsync(
            SelectionAction action, FocusContext requested, ISelectionHost host)
        {
            // Focus is checked again because the window may have changed while the copy was
            // awaited.
            if (host.CaptureFocus() != requested) return new SelectionResult(SelectionStatus.WindowChanged);

            var read = await host.ReadClipboardTextAsync();
            // An empty or null read counts as Unchanged.
            var converted = string.IsNullOrEmpty(read)
                ? null
                : Transform(action, read, host.IsLayoutAvailable, host.Pairs);
            if (converted is not (var text, var target))
                return new SelectionResult(SelectionStatus.Unchanged);

            var correction = new Correction(Shorten(read), Shorten(text), target.GetValueOrDefault(), false, false);

            if (CanTypeOver(text))
            {
                if (target is { } t) host.SwitchLayout(t);
                return host.TypeText(text)
                    ? new SelectionResult(SelectionStatus.Done, correction)
                    : new SelectionResult(SelectionStatus.InputRejected);
            }

            bool written = false;
            for (int waited = 0; !written && waited <= TemporaryWriteTimeoutMs;
                 waited += TemporaryWriteRetryMs)
            {
                written = await host.WriteTemporaryClipboardTextAsync(text);

                if (!written) await host.DelayAsync(TemporaryWriteRetryMs);
            }

            // The finally block in RunAsync still puts the backup back.
            if (!written) return new SelectionResult(SelectionStatus.ClipboardUnavailable);
            await host.WaitClipboardFreeAsync();
            // This is the last focus check before the paste. Leaving here discards the temporary
            // text when the backup is restored.
            if (host.CaptureFocus() != requested) return new SelectionResult(SelectionStatus.WindowChanged);
            if (target is { } layout) host.SwitchLayout(layout);
            host.SendPaste();

            // The settle and the second wait keep the restore in RunAsync from replacing the text
            // before the target has read it.
            await host.DelayAsync(PasteSettleMs);
            await host.WaitClipboardFreeAsync();
            return new SelectionResult(SelectionStatus.Done, correction);
        }

        // The text to place on the clipboard, and the layout to turn to afterwards; null when
        // the text would stay as it is.
        public static (string Text, Lang? Target)? Transform(
            SelectionAction action, string text, Func<Lang, bool>? isLayoutAvailable = null,
            LayoutPairs? pairs = null)
        {
            (string Text, Lang? Target)? result = action switch
            {
                SelectionAction.InvertCase => (TextTools.InvertCase(text), null),
                SelectionAction.Transliterate => (TextTools.Transliterate(text), null),
                _ => ConvertLayout(text, isLayoutAvailable ?? (_ => true), pairs ?? LayoutPairs.Default),
            };
            // Null also covers a transform that leaves the text as it was, and a layout conversion
            // that found nothing to do.
            return result is { } r && r.Text != text ? r : null;
        }

        private static (string, Lang?)? ConvertLayout(
            string text, Func<Lang, bool> isLayoutAvailable, LayoutPairs pairs)
        {
            // Text with no recognised script is not converted.
            if (Layouts.ScriptOf(text) is not { } from) return null;

            var candidates = Layouts.All
                .Where(to => to != from && isLayoutAvailable(to) && pairs.IsAllowed(from, to))
                .ToList();
            // A Cyrillic selection converts to English whenever English is a candidate, never
            // to the other Cyrillic layout.
            if (Layouts.IsCyrillic(from) && candidates.Contains(Lang.En)) candidates = new() { Lang.En };
            // No candidate remains when every other layout is uninstalled or its pair is disabled.
            if (candidates.Count == 0) return null;

            var converted = candidates.Select(to => (Text: Layouts.ConvertText(text, from, to), To: to)).ToList();
            bool sameText = converted.All(c => c.Text == converted[0].Text);

            var chosen = converted
                // The candidate with more known words wins; when all candidates came out as the
                // same text, word counts cannot tell them apart and the pair rank decides.
                .OrderByDescending(c => sameText ? 0 : KnownWords(c.Text, LanguageModels.For(c.To)))
                .ThenBy(c => pairs.Rank(from, c.To))
                .First();

            return (chosen.Text, chosen.To);
        }

        /// <summary>
        /// Runs of separators produce empty pieces; the length check keeps them from being counted.
        /// </summary>
        private static int KnownWords(string text, LanguageModel model) =>
            text.Split(' ', '\n', '\r', '\t')
                .Count(w => LayoutDetector.Core(w) is { Length: > 0 } core && model.Frequency(core) > 0);

        /// <summary>
        /// Whether the text is short enough and free of the characters in
        /// <see cref="UnsafeToType"/>, so it can be typed directly instead of pasted.
        /// </summary>
        public static bool CanTypeOver(string text) =>
            text.Length <= MaxTypeOverLength && text.IndexOfAny(UnsafeToType) < 0;

        /// <summary>
        /// Keeps the correction preview to one short line.
        /// </summary>
        private static string Shorten(string s)
        {
            // A 40-character line becomes its first 31 characters plus "…", 32 in all.
            s = s.ReplaceLineEndings(" ").Trim();
            return s.Length <= 32 ? s : s[..31] + "…";
        }
    }
}
