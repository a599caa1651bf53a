/*
 * Supplies one model per language, built on first use from an embedded dictionary resource. For
 * maps a Lang to its model, and any value other than En or Ru gets the Ukrainian one. Warmup
 * starts background neighbor-index builds so that calls from the hook find them ready.
 */
using EvroFen.Domain.Keyboard;
namespace EvroFen.Domain.Detection;

/// <summary>
/// Встроенные словари. Каждый строится один раз, при первом обращении,
/// и дальше не меняется.
/// </summary>
public static class LanguageModels
{
    /// <summary>
    /// English also loads abbreviations as lookup-only words, so they are found in lookups but do
    /// not train the letter model.
    /// </summary>
    private static readonly Lazy<LanguageModel> EnModel = new(() => LanguageModel.Create(
            Lang.En, ReadResource("en"), lookupOnly: ReadResource("en_abbreviations")));

    private static readonly Lazy<LanguageModel> RuModel = new(() => LanguageModel.Create(
            Lang.Ru, ReadResource("ru")));

    private static readonly Lazy<LanguageModel> UkModel = new(() => LanguageModel.Create(
            Lang.Uk, ReadResource("uk")));

    public static LanguageModel En => EnModel.Value;
    public static LanguageModel Ru => RuModel.Value;
    public static LanguageModel Uk => UkModel.Value;

    public static LanguageModel For(Lang lang) => lang switch
    {
        Lang.En => En, Lang.Ru => Ru, _ => Uk
    };

    /// <summary>Чтение встроенного текста счётов (<see cref="LanguageModel.Parse"/>).</summary>
    public static IReadOnlyList<(string Word, long Count)> ReadResource(string name)
    {
        // A missing resource throws here rather than producing an empty model.
        var stream = typeof(LanguageModels).Assembly
                         .GetManifestResourceStream($"EvroFen.Domain.Dictionaries.{name}.txt")
                     ?? throw new InvalidOperationException($"Словарь {name} не найден в ресурсах");
        using (stream)
        using (StreamReader reader = new(stream))
        {
            // Parse yields lazily, so the list must be built before the using blocks dispose the
            // reader.
            return [.. LanguageModel.Parse(reader)];
        }
    }

    /// <param name="languages">Языки для прогрева. По умолчанию — все языки раскладок.</param>
    public static void Warmup(IEnumerable<Lang>? languages = null)
    {
        // Each call only schedules a task, so Warmup returns before the indexes are built.
        foreach (var lang in languages ?? Layouts.All)
            For(lang).WarmUpNeighbors(DetectionPolicy.Default.NearWordMinFrequency);
    }
}
