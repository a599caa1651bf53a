using System.Text.Json;
using EvroFen.Domain.Configuration;
using EvroFen.Domain.Keyboard;

namespace EvroFen.Localization;

/// <summary>
/// Switches the whole user interface between the three built-in languages. The
/// active strings are loaded from an embedded resource and exposed as application resources under
/// keys matching the XAML <c>x:Key</c> values, so a <c>DynamicResource</c> binding updates live when
/// the language changes.
/// </summary>
internal static class Loc
{
    private static readonly Dictionary<Lang, Dictionary<string, string>> Cache = [];
    private static System.Windows.ResourceDictionary? _resources;

    public static Lang Current { get; private set; } = Resolve(UiLanguage.System);

    /// <summary>While set, <see cref="T"/> returns pseudo-localized text, accented and bracketed, so untranslated text stands out.</summary>
    public static bool UsePseudo { get; set; }

    /// <summary>Raised after the active language changes.</summary>
    public static event Action? Changed;

    /// <summary>Resolves a persisted setting to the language to display, given the host UI culture.</summary>
    public static Lang Resolve(UiLanguage setting) =>
        UiLanguages.Resolve(setting, System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName);

    /// <summary>
    /// The resources are always replaced and the bindings refresh through the dictionary merge;
    /// <see cref="Changed"/> is raised only when the language actually changes or nothing was loaded yet.
    /// </summary>
    public static void Apply(Lang language)
    {
        bool reload = language != Current || _resources is null;
        Current = language;

        var app = System.Windows.Application.Current;
        if (app is not null)
        {
            var dictionary = new System.Windows.ResourceDictionary();
            foreach (var (key, value) in Strings(language))
            {
                dictionary[$"L.{key}"] = value;
            }

            if (_resources is not null)
            {
                app.Resources.MergedDictionaries.Remove(_resources);
            }

            app.Resources.MergedDictionaries.Add(dictionary);
            _resources = dictionary;
        }

        if (reload)
        {
            Changed?.Invoke();
        }
    }

    /// <summary>The text for a resource key, or the key itself when it is unknown.</summary>
    public static string T(string key, params object?[] args)
    {
        if (!Strings(Current).TryGetValue(key, out var text) &&
            !Strings(Lang.En).TryGetValue(key, out text))
        {
            text = key;
        }

        if (UsePseudo)
        {
            text = "[" + string.Concat(text.Select(c => "aeiouAEIOU".IndexOf(c) is var i and >= 0 ? "áéíóúÁÉÍÓÚ"[i] : c)) + "]";
        }

        return args.Length == 0 ? text : string.Format(System.Globalization.CultureInfo.CurrentCulture, text, args);
    }

    /// <summary>A number grouped by the current language's own digit-grouping separator.</summary>
    public static string Number(long value) => UiLanguages.Number(value, Current);

    /// <summary>The display name of a keyboard layout in the current language.</summary>
    public static string LayoutName(Lang lang) => T($"Layout.{lang}");

    /// <summary>The on-screen label of a keyboard key, localized when the key is the space bar.</summary>
    public static string KeyLabel(string label) => label == "Space" ? T("Key.Space") : label;

    /// <summary>Uppercases the first letter only — the rule the capitalize action defines.</summary>
    public static string Capitalize(string text) =>
        text.Length == 0
            ? text
            : char.ToUpper(text[0], System.Globalization.CultureInfo.CurrentCulture) + text[1..];

    private static Dictionary<string, string> Strings(Lang language)
    {
        lock (Cache)
        {
            if (Cache.TryGetValue(language, out var strings))
            {
                return strings;
            }

            string file = language switch
            {
                Lang.Ru => "ru",
                Lang.Uk => "uk",
                _ => "en",
            };

            using var stream = typeof(Loc).Assembly
                .GetManifestResourceStream($"EvroFen.Localization.strings.{file}.json")
                ?? throw new InvalidOperationException($"Missing interface strings: {file}");

            strings = JsonSerializer.Deserialize<Dictionary<string, string>>(stream) ?? [];
            Cache[language] = strings;
            return strings;
        }
    }
}
