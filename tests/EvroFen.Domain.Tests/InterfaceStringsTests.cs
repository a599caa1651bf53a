/*
 * Checks that the built program's embedded English, Russian and Ukrainian string tables contain
 * every key the source code asks for. Keys are gathered from every Loc.T call under src/EvroFen,
 * plus keys built at run time and the Rank and Reason enum names. The other two tables must then
 * match English key for key and placeholder for placeholder.
 */
using System.Reflection;
using System.Text.Json;
using System.Text.RegularExpressions;
using EvroFen.Domain.Configuration;
using EvroFen.Domain.Detection;

namespace EvroFen.Domain.Tests;

/// <summary>The program's three interface languages, built into it, hold every text its code asks for.</summary>
public sealed class InterfaceStringsTests
{
    /// <summary>
    /// Walks up from the test output folder until it finds the one holding EvroFen.sln; if no
    /// folder up to the root has it, Parent becomes null and the loop throws.
    /// </summary>
    private static string Program(string path)
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(dir.FullName, "EvroFen.sln"))) dir = dir.Parent!;
        return Path.Combine(dir.FullName, "src", "EvroFen", path);
    }

    [Fact]
    public void EveryKeyTheCodeAsksForIsInAllThreeLanguagesWithItsPlaceholders()
    {
        // Collects the first string argument of each Loc.T call that has a dot followed by
        // letters; keys assembled at run time cannot be found this way, so they are listed by hand
        // below.
        var asked = Directory.EnumerateFiles(Program(""), "*.cs", SearchOption.AllDirectories)
            .SelectMany(file => Regex.Matches(File.ReadAllText(file), "Loc\\.T\\(\"([^\"]+\\.[A-Za-z]+)\"").Select(m => m.Groups[1].Value))
            .Concat(["HotkeyBox.Tip", "Key.Space", "Layout.En", "Layout.Ru", "Layout.Uk", "Tray.State.Active", "Tray.State.AutoOff", "Tray.State.Disabled"])
            .Concat(Enum.GetNames<Rank>().Select(r => "Rank." + r))
            .Concat(Enum.GetNames<VerdictReason>().Select(r => "Reason." + r));
        var english = Strings("en");
        Assert.All(asked, key => Assert.True(english.ContainsKey(key), key));
        foreach (var language in new[] { "ru", "uk" })
        {
            var strings = Strings(language);
            // Russian and Ukrainian must hold exactly the English key set: a missing key and an
            // extra one both fail.
            Assert.Equal(english.Keys.Order(), strings.Keys.Order());
            // Placeholder sets are compared after sorting, so translations may reorder them, e.g.
            // "{1} of {0}" and "{0}: {1}" both give "{0},{1}".
            Assert.All(english, e => Assert.Equal(Placeholders(e.Value), Placeholders(strings[e.Key])));
        }
    }

    /// <summary>The strings as the built program holds them, under the names Loc reads.</summary>
    private static Dictionary<string, string> Strings(string language)
    {
        // The configuration is the parent folder of the test output, e.g. "Debug" for
        // …/bin/Debug/net10.0/, so the program built in that configuration is loaded and must
        // already exist.
        var configuration = new DirectoryInfo(AppContext.BaseDirectory).Parent!.Name;
        using var stream = Assembly.LoadFrom(Program($"bin/{configuration}/net10.0-windows/EvroFen.dll"))
            .GetManifestResourceStream($"EvroFen.Localization.strings.{language}.json");
        return JsonSerializer.Deserialize<Dictionary<string, string>>(stream!)!;
    }

    /// <summary>
    /// Only single-digit placeholders such as {0}–{9} are counted.
    /// </summary>
    private static string Placeholders(string text) => string.Join(",", Regex.Matches(text, "\\{\\d\\}").Select(m => m.Value).Order());
}
