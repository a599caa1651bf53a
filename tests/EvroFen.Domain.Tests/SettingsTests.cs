/*
 * Checks how settings are saved, loaded, reloaded, exported and imported, including broken or
 * locked files that must survive until the user changes something. It also checks the rules the
 * Settings type keeps: resets, exception words, excluded programs, feedback-driven policy and
 * layout pairs. The autostart command, interface language and rank thresholds are covered last.
 * Each test works in its own temporary folder, removed by Dispose.
 */
using System.Text.Json;
using EvroFen.Domain.Configuration;
using EvroFen.Domain.Detection;
using EvroFen.Domain.Keyboard;

namespace EvroFen.Domain.Tests;

/// <summary>The settings: their file, their rules, the autostart entry, the interface language and the ranks.</summary>
public sealed class SettingsTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for every test, so each test gets its own empty folder and
    /// Dispose deletes it with everything in it.
    /// </summary>
    private readonly string _folder = Directory.CreateTempSubdirectory("evrofen-").FullName;
    private string FilePath => Path.Combine(_folder, "settings.json");

    public void Dispose() => Directory.Delete(_folder, true);

    /// <summary>
    /// Differs from the defaults in many fields, so a round trip that dropped any of them would
    /// show in the JSON comparison.
    /// </summary>
    private static Settings Changed()
    {
        var settings = new Settings { AutoSwitch = false, SoundVolume = 35, Theme = AppTheme.Dark, TotalCorrections = 42 };
        settings.ChooseSensitivity(Sensitivity.Bold);
        settings.Hotkeys.InvertCase = "Ctrl+Alt+K";
        settings.AddException("Привет");
        settings.LayoutPairs.Reverse();
        return settings;
    }

    /// <summary>
    /// Settings are compared through their serialized JSON rather than by object equality.
    /// </summary>
    private static string Json(Settings settings) => JsonSerializer.Serialize(settings);

    [Fact]
    public void SavedSettingsLoadBackAndABrokenFileIsKeptUntilTheUserChangesSomething()
    {
        new SettingsFile(_folder).Save(Changed(), userChange: false);
        var loaded = new SettingsFile(_folder).Load();
        Assert.Equal(SettingsLoadStatus.Loaded, loaded.Status);
        Assert.Equal(Json(Changed()), Json(loaded.Settings));
        // The theme is written as its enum name, not a number.
        Assert.Contains("\"Dark\"", File.ReadAllText(FilePath));

        File.WriteAllText(FilePath, "{ \"Enabled\": tru");
        var file = new SettingsFile(_folder);
        var broken = file.Load();
        // An unparsable file loads as defaults, with the parse error kept for display.
        Assert.Equal(SettingsLoadStatus.Defaulted, broken.Status);
        Assert.NotNull(broken.Error);
        Assert.Equal(Json(new Settings()), Json(broken.Settings));
        file.Save(broken.Settings, userChange: false);
        // A save that the user did not ask for leaves the broken file in place, so the user's text
        // is not lost.
        Assert.Equal("{ \"Enabled\": tru", File.ReadAllText(FilePath));
        var locked = new SettingsFile(_folder);
        // While the file is open with FileShare.None it cannot be read, so Load falls back to
        // defaults.
        using (File.Open(FilePath, FileMode.Open, FileAccess.Read, FileShare.None))
            Assert.Equal(SettingsLoadStatus.Defaulted, locked.Load().Status);
        // That defaulted instance must not overwrite the file either.
        locked.Save(new Settings(), userChange: false);
        Assert.Equal("{ \"Enabled\": tru", File.ReadAllText(FilePath));
        // Only a save the user asked for replaces the broken file with valid settings.
        file.Save(broken.Settings, userChange: true);
        Assert.Equal(SettingsLoadStatus.Loaded, new SettingsFile(_folder).Load().Status);
    }

    [Fact]
    public void AnOutsideEditIsReloadedTheProgramsOwnSaveIsNotAndABrokenEditIsKept()
    {
        var file = new SettingsFile(_folder);
        file.Save(new Settings(), userChange: true);
        // Right after the program's own save there is nothing new on disk, so the reload yields
        // neither settings nor an error.
        Assert.Equal((null, null), file.ReadForReload());

        // Export writes the file outside this SettingsFile instance, which ReadForReload then
        // treats as an outside edit.
        SettingsFile.Export(Changed(), FilePath);
        var (reloaded, error) = file.ReadForReload();
        Assert.Null(error);
        Assert.Equal(Json(Changed()), Json(reloaded!));

        File.WriteAllText(FilePath, "[");
        Assert.NotNull(file.ReadForReload().Error);
        // After a broken outside edit, a save the user did not ask for still leaves the edited
        // text alone.
        file.Save(reloaded!, userChange: false);
        Assert.Equal("[", File.ReadAllText(FilePath));
    }

    [Fact]
    public void ExportedSettingsImportThroughRead()
    {
        var path = Path.Combine(_folder, "export.json");
        SettingsFile.Export(Changed(), path);
        var (imported, error) = SettingsFile.Read(path);
        Assert.Null(error);
        var current = new Settings();
        // With counters: true the import also takes TotalCorrections, so the result matches the
        // export in full.
        current.CopyFrom(imported!, counters: true);
        Assert.Equal(Json(Changed()), Json(current));

        var reloaded = new Settings { TotalCorrections = 7 };
        // With counters: false the current count of 7 is kept.
        reloaded.CopyFrom(imported!, counters: false);
        Assert.Equal(7, reloaded.TotalCorrections);
        // A missing file is reported as an error rather than thrown.
        Assert.NotNull(SettingsFile.Read(Path.Combine(_folder, "missing.json")).Error);
    }

    [Fact]
    public void ResetToDefaultsKeepsTheCountersAndNotifiesAUserChange()
    {
        var settings = Changed();
        bool? user = null;
        settings.Committed += userInitiated => user = userInitiated;
        // A reset is raised as a user change and keeps TotalCorrections at 42; clearing it
        // afterwards must leave exactly the defaults.
        settings.ResetToDefaults();
        Assert.True(user);
        Assert.Equal(42, settings.TotalCorrections);
        settings.TotalCorrections = 0;
        Assert.Equal(Json(new Settings()), Json(settings));
    }

    [Fact]
    public void ExceptionsMatchTheNormalizedWordAndProgramsTheirProcessName()
    {
        var settings = new Settings();
        // The word is trimmed and normalized before storing, so "елка" counts as a duplicate of "
        // Ёлка " and the blank entry is refused.
        Assert.True(settings.AddException(" Ёлка "));
        Assert.False(settings.AddException("елка"));
        Assert.False(settings.AddException("  "));
        Assert.True(settings.IsException(LanguageModel.Normalize("ЁЛКА")));

        Assert.Equal("notepad", Settings.NormalizeApp("Notepad.exe"));
        // Directory, a ".exe" extension in any letter case and surrounding spaces are dropped, and
        // the name is lowercased.
        Assert.Equal("notepad", Settings.NormalizeApp(@"C:\Windows\notepad.EXE"));
        Assert.Equal("notepad", Settings.NormalizeApp(" notepad "));
        settings.ExcludedApps.Add("KeePass.exe");
        // The stored "KeePass.exe" is matched against the normalized name "keepass".
        Assert.True(settings.IsExcludedApp("keepass"));
        Assert.False(settings.IsExcludedApp("notepad"));
    }

    [Fact]
    public void FeedbackMovesThePolicyWhileAdaptationIsOn()
    {
        var settings = new Settings();
        var normal = settings.CurrentPolicy();
        // A false correction raises KnownRatio, its retraction brings the policy back to exactly
        // the starting one, and a missed correction lowers it. Each returns true because the
        // policy moved.
        Assert.True(settings.ApplyFeedback(CorrectionFeedback.FalseCorrection));
        Assert.True(settings.CurrentPolicy().KnownRatio > normal.KnownRatio);
        Assert.True(settings.ApplyFeedback(CorrectionFeedback.FalseCorrectionRetracted));
        Assert.Equal(normal, settings.CurrentPolicy());
        Assert.True(settings.ApplyFeedback(CorrectionFeedback.MissedCorrection));
        Assert.True(settings.CurrentPolicy().KnownRatio < normal.KnownRatio);

        settings.Caution = 1;
        // At Caution 1 a further false correction reports no change.
        Assert.False(settings.ApplyFeedback(CorrectionFeedback.FalseCorrection));
        settings.AdaptToUser = false;
        // With adaptation off, the policy is the plain one whatever Caution holds, feedback is
        // refused and Caution stays at 1.
        Assert.Equal(normal, settings.CurrentPolicy());
        Assert.False(settings.ApplyFeedback(CorrectionFeedback.MissedCorrection));
        Assert.Equal(1, settings.Caution);
    }

    [Fact]
    public void CurrentPairsKeepTheOrderAndADisabledPairIsNotAllowed()
    {
        var settings = new Settings();
        settings.LayoutPairs.Reverse();
        settings.LayoutPairs[1].Enabled = false;
        settings.LayoutPairs.Add(new LayoutPairSetting { Layouts = "EN-XX" });
        var pairs = settings.CurrentPairs();
        // The reversed order is kept, and the disabled pair is still listed, while the entry with
        // the unknown code "EN-XX" does not appear.
        Assert.Equal(["RU-UA", "EN-UA", "EN-RU"], pairs.Entries.Select(e => e.Pair.Code));
        // The disabled EN-UA pair is not allowed.
        Assert.False(pairs.IsAllowed(Lang.En, Lang.Uk));
        // RU-UA comes first, so its rank is 0.
        Assert.Equal(0, pairs.Rank(Lang.Uk, Lang.Ru));
    }

    [Fact]
    public void TheAutostartCommandIsRepairedAfterAMoveAndKeySwitcherIsRecognized()
    {
        // The executable path is quoted; a path to the dotnet host gives no command.
        Assert.Equal("\"C:\\Apps\\EvroFen.exe\"", AutoStartEntry.Command(@"C:\Apps\EvroFen.exe"));
        Assert.Null(AutoStartEntry.Command(@"C:\Program Files\dotnet\dotnet.exe"));

        // The predicate reports the old path as present, so nothing needs repairing and the result
        // is null.
        Assert.Null(AutoStartEntry.Repaired("\"C:\\Old\\EvroFen.exe\"", @"C:\New\EvroFen.exe", _ => true));
        // The old path is reported missing, so the command is rewritten to the new path.
        Assert.Equal("\"C:\\New\\EvroFen.exe\"",
            AutoStartEntry.Repaired("\"C:\\Old\\EvroFen.exe\"", @"C:\New\EvroFen.exe", path => path != @"C:\Old\EvroFen.exe"));

        // Recognized by file name in any letter case, with or without quotes and arguments.
        Assert.True(AutoStartEntry.IsLegacyKeySwitcher("\"C:\\Tools\\KeySwitcher.exe\" --tray"));
        Assert.True(AutoStartEntry.IsLegacyKeySwitcher(@"C:\Tools\keyswitcher.exe"));
        Assert.False(AutoStartEntry.IsLegacyKeySwitcher("\"C:\\Apps\\EvroFen.exe\""));
        // With no override the settings folder is EvroFen under the given base; an override is
        // used as given.
        Assert.Equal(Path.Combine("D:", "EvroFen"), SettingsLocation.Resolve(null, "D:"));
        Assert.Equal("E:\\Home", SettingsLocation.Resolve("E:\\Home", "D:"));
    }

    [Fact]
    public void TheInterfaceLanguageFollowsTheCultureAndWritesItsNumbers()
    {
        // System follows the culture name, an unsupported culture such as "de" falls back to
        // English, and an explicit choice wins over the culture.
        Assert.Equal(Lang.Uk, UiLanguages.Resolve(UiLanguage.System, "uk"));
        Assert.Equal(Lang.Ru, UiLanguages.Resolve(UiLanguage.System, "ru"));
        Assert.Equal(Lang.En, UiLanguages.Resolve(UiLanguage.System, "de"));
        Assert.Equal(Lang.Ru, UiLanguages.Resolve(UiLanguage.Ru, "uk"));
        Assert.Equal("12,345", UiLanguages.Number(12345, Lang.En));
        // English groups thousands with a comma, Ukrainian with a no-break space.
        Assert.Equal("12\u00A0345", UiLanguages.Number(12345, Lang.Uk));
    }

    [Fact]
    public void RanksAtAndBetweenThresholds()
    {
        Assert.Equal(Rank.Novice, Ranks.Of(0));
        Assert.Equal(Rank.Apprentice, Ranks.Of(Ranks.Threshold(Rank.Apprentice)));
        Assert.Equal(Rank.Apprentice, Ranks.Of(Ranks.Threshold(Rank.Typist) - 1));
        // Progress counts from Novice at zero, so half the Apprentice threshold gives 0.5.
        Assert.Equal(0.5, Ranks.Progress(Ranks.Threshold(Rank.Apprentice) / 2));
        Assert.Equal((Rank.Typist, Ranks.Threshold(Rank.Typist)), Ranks.Next(Ranks.Threshold(Rank.Apprentice)));
        var top = Enum.GetValues<Rank>().Max();
        // The top rank has no next rank, and progress beyond it stays capped at 1.
        Assert.Null(Ranks.Next(Ranks.Threshold(top)));
        Assert.Equal(1, Ranks.Progress(Ranks.Threshold(top) * 2));
    }
}
