using System.Globalization;
using EvroFen.Domain.Detection;
using EvroFen.Domain.Keyboard;
using EvroFen.Domain.Typing;
using EvroFen.Native;

namespace EvroFen;

/// <summary>
/// The command-line diagnostics: the start-up line in the log, the check of the switches, and the reports that
/// print to the console the program was started from.
/// </summary>
internal static class DiagnosticTools
{
    /// <summary>Switches that stand alone; --dictionary and --scramble take values after them.</summary>
    private static readonly string[] Switches =
        ["--settings", "--autostart-on", "--autostart-off", "--restore", "--exit", "--pseudoloc", "--smoke", "--dictionary", "--scramble"];

    /// <summary>Attaches to the console of the program that started this one, so the reports can print.</summary>
    public static void ApplyEnvironment()
    {
        if (!NativeMethods.AttachConsole(NativeMethods.ATTACH_PARENT_PROCESS)) return;
        Console.OutputEncoding = System.Text.Encoding.UTF8;
        Console.SetOut(new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true });
    }

    public static void Run(string[] args)
    {
        var version = typeof(DiagnosticTools).Assembly.GetName().Version;
        Log.Info($"EvroFen {version} on {Environment.OSVersion}, arguments: {string.Join(" ", args)}");
    }

    /// <summary>Whether every argument is a known switch or a value of one; else prints the unknown one and the list.</summary>
    public static bool ValidateArgs(string[] args)
    {
        for (var i = 0; i < args.Length; i++)
        {
            if (args[i] == "--scramble") return true;
            if (args[i] == "--dictionary")
            {
                i += args.Skip(i + 1).Take(2).TakeWhile(a => !a.StartsWith("--", StringComparison.Ordinal)).Count();
                continue;
            }
            if (Switches.Contains(args[i])) continue;
            Console.WriteLine($"Unknown argument: {args[i]}");
            Console.WriteLine("Known: " + string.Join(" ", Switches) + " (--dictionary en|ru|uk [n], --scramble word…)");
            return false;
        }
        return true;
    }

    /// <summary>--smoke: types a few words in the wrong layout through a session built as the Switcher builds it.</summary>
    public static bool PrintSmokeReport(string[] args)
    {
        if (!args.Contains("--smoke")) return false;
        var settings = new SettingsStore().Current;
        var layouts = new LayoutManager();
        var session = new TypingSession(
            LayoutDetector.WithBuiltInModels(settings.CurrentPolicy(), [.. layouts.InstalledLanguages]).WithPairs(settings.CurrentPairs()),
            new SessionOptions { IsException = settings.IsException, IsLayoutAvailable = layouts.IsInstalled });
        foreach (var (word, lang) in new[] { ("ghbdtn", Lang.En), ("руддщ", Lang.Ru), ("ghbdsn", Lang.En), ("hello", Lang.En) })
        {
            session.Reset();
            var result = word;
            long now = 0;
            foreach (var c in word + " ")
            {
                if (!Layouts.TryGetKey(c, lang, out var vk, out var shift)) break;
                var mods = shift ? KeyModifiers.Shift : KeyModifiers.None;
                var reaction = session.OnKey(new KeyEvent(vk, true, mods, false, lang, false, now += 50));
                if (reaction.Effects.OfType<TypeText>().LastOrDefault() is { } typed) result = typed.Text.TrimEnd();
                session.OnKey(new KeyEvent(vk, false, mods, false, lang, false, now += 50));
            }
            Console.WriteLine($"{word} ({LayoutPair.CodeOf(lang)}) -> {result}");
        }
        return true;
    }

    /// <summary>--dictionary en|ru|uk [n]: the n most frequent words of a built-in dictionary with their counts.</summary>
    public static bool PrintDictionarySample(string[] args)
    {
        var at = Array.IndexOf(args, "--dictionary");
        if (at < 0) return false;
        var name = args.ElementAtOrDefault(at + 1);
        if (name is not ("en" or "ru" or "uk"))
        {
            Console.WriteLine("Usage: --dictionary en|ru|uk [n]");
            return true;
        }
        var count = int.TryParse(args.ElementAtOrDefault(at + 2), NumberStyles.Integer, CultureInfo.InvariantCulture, out var n) ? n : 20;
        foreach (var (word, occurrences) in LanguageModels.ReadResource(name).OrderByDescending(w => w.Count).Take(count))
            Console.WriteLine($"{word} {occurrences}");
        return true;
    }

    /// <summary>--scramble word…: each word re-read on the other layouts, with the detector's verdict, as the settings window's playground shows it.</summary>
    public static bool PrintScrambleProbe(string[] args)
    {
        var at = Array.IndexOf(args, "--scramble");
        if (at < 0) return false;
        var settings = new SettingsStore().Current;
        var detector = LayoutDetector.WithBuiltInModels(settings.CurrentPolicy(), [.. new LayoutManager().InstalledLanguages])
            .WithPairs(settings.CurrentPairs());
        foreach (var word in args.Skip(at + 1))
        {
            var lang = Layouts.DetectDirection(word)?.From ?? Lang.En;
            var keys = new List<KeyStroke>();
            foreach (var c in word)
                if (Layouts.TryGetKey(c, lang, out var vk, out var shift)) keys.Add(new KeyStroke(vk, shift, false, lang));
            if (keys.Count != word.Length)
            {
                Console.WriteLine($"{word}: outside the layouts");
                continue;
            }
            var readings = Layouts.All.Where(l => l != lang).Select(l => $"{LayoutPair.CodeOf(l)} {Layouts.Render(keys.Select(k => k.In(l)))}");
            var verdict = detector.Evaluate(keys, settings.IsException);
            var target = verdict.Target is { } t ? LayoutPair.CodeOf(t) : "-";
            Console.WriteLine($"{word} ({LayoutPair.CodeOf(lang)}): {string.Join(", ", readings)}; " +
                              $"{(verdict.Convert ? "convert" : "keep")} {target}, {verdict.Reason}");
        }
        return true;
    }
}
