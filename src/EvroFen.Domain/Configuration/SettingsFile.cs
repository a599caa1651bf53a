using System.Text.Json;
using System.Text.Json.Serialization;

namespace EvroFen.Domain.Configuration;

/// <summary>How settings.json was read.</summary>
public enum SettingsLoadStatus
{
    /// <summary>The file was read.</summary>
    Loaded,

    /// <summary>There is no file yet; the defaults are used.</summary>
    Missing,

    /// <summary>The file can't be read; the defaults are used and the file is left as it is.</summary>
    Defaulted,
}

public sealed record SettingsLoadResult(Settings Settings, SettingsLoadStatus Status, string? Error);

/// <summary>Where settings.json lives.</summary>
public static class SettingsLocation
{
    /// <summary>EVROFEN_HOME when it is set, else the EvroFen folder in the user's application data.</summary>
    public static string Resolve(string? evrofenHome, string appData) =>
        string.IsNullOrWhiteSpace(evrofenHome) ? Path.Combine(appData, "EvroFen") : evrofenHome;
}

/// <summary>
/// settings.json in a folder, as readable JSON with enums by name. A file that can't be read is not overwritten
/// until the user changes something, and the program's own saves are not taken for outside edits.
/// </summary>
public sealed class SettingsFile(string folder)
{
    private static readonly JsonSerializerOptions Json = new()
    {
        WriteIndented = true,
        Converters = { new JsonStringEnumConverter() },
    };

    private readonly string _path = Path.Combine(folder, "settings.json");
    private bool _defaulted;
    private string? _lastText;

    public SettingsLoadResult Load()
    {
        if (!File.Exists(_path)) return new(new Settings(), SettingsLoadStatus.Missing, null);
        try
        {
            _lastText = File.ReadAllText(_path);
        }
        catch (IOException ex)
        {
            _defaulted = true;
            return new(new Settings(), SettingsLoadStatus.Defaulted, ex.Message);
        }
        var (settings, error) = Parse(_lastText);
        _defaulted = settings is null;
        return settings is null
            ? new(new Settings(), SettingsLoadStatus.Defaulted, error)
            : new(settings, SettingsLoadStatus.Loaded, null);
    }

    /// <summary>Writes the settings; a file that loaded as Defaulted is kept until <paramref name="userChange"/>.</summary>
    public void Save(Settings settings, bool userChange)
    {
        if (_defaulted && !userChange) return;
        Directory.CreateDirectory(folder);
        _lastText = JsonSerializer.Serialize(settings, Json);
        File.WriteAllText(_path, _lastText);
        _defaulted = false;
    }

    /// <summary>
    /// The settings after an outside edit of the file, or the error that keeps them from being read; nothing and no
    /// error when the file holds what this program itself last wrote or read.
    /// </summary>
    public (Settings? Settings, string? Error) ReadForReload()
    {
        string text;
        try
        {
            text = File.ReadAllText(_path);
        }
        catch (IOException ex)
        {
            return (null, ex.Message);
        }
        if (text == _lastText) return (null, null);
        var (settings, error) = Parse(text);
        _lastText = text;
        _defaulted = settings is null;
        return (settings, error);
    }

    /// <summary>Reads a settings file, such as an exported one.</summary>
    public static (Settings? Settings, string? Error) Read(string path)
    {
        try
        {
            return Parse(File.ReadAllText(path));
        }
        catch (IOException ex)
        {
            return (null, ex.Message);
        }
    }

    public static void Export(Settings settings, string path) =>
        File.WriteAllText(path, JsonSerializer.Serialize(settings, Json));

    private static (Settings?, string?) Parse(string text)
    {
        try
        {
            return JsonSerializer.Deserialize<Settings>(text, Json) is { } settings
                ? (settings, null)
                : (null, "settings.json holds no settings");
        }
        catch (JsonException ex)
        {
            return (null, ex.Message);
        }
    }
}
