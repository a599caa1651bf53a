namespace EvroFen.Domain.Configuration;

/// <summary>The command the Windows Run key holds to start EvroFen with Windows.</summary>
public static class AutoStartEntry
{
    /// <summary>The quoted path of EvroFen.exe; null when the program runs through dotnet.</summary>
    public static string? Command(string? processPath) =>
        string.IsNullOrEmpty(processPath) || Settings.NormalizeApp(processPath) == "dotnet" ? null : $"\"{processPath}\"";

    /// <summary>The command to register instead when the registered file is gone; null when it needs no repair.</summary>
    public static string? Repaired(string command, string? processPath, Func<string, bool> fileExists)
    {
        if (fileExists(PathOf(command))) return null;
        var repaired = Command(processPath);
        return repaired == command ? null : repaired;
    }

    /// <summary>Whether the command starts KeySwitcher.exe, the program EvroFen replaces.</summary>
    public static bool IsLegacyKeySwitcher(string command) => Settings.NormalizeApp(PathOf(command)) == "keyswitcher";

    /// <summary>The program's path: the quoted part, else the text up to ".exe".</summary>
    private static string PathOf(string command)
    {
        var text = command.Trim();
        if (text.StartsWith('"'))
        {
            var end = text.IndexOf('"', 1);
            return end < 0 ? text[1..] : text[1..end];
        }
        var exe = text.IndexOf(".exe", StringComparison.OrdinalIgnoreCase);
        return exe < 0 ? text : text[..(exe + 4)];
    }
}
