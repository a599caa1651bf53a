using System.Globalization;
using EvroFen.Domain.Keyboard;

namespace EvroFen.Domain.Configuration;

/// <summary>The interface language the user chose, resolved, and numbers as that language writes them.</summary>
public static class UiLanguages
{
    /// <summary><see cref="UiLanguage.System"/> follows the culture: Ukrainian, Russian, else English.</summary>
    public static Lang Resolve(UiLanguage setting, string twoLetterIsoName) => setting switch
    {
        UiLanguage.En => Lang.En,
        UiLanguage.Uk => Lang.Uk,
        UiLanguage.Ru => Lang.Ru,
        _ => twoLetterIsoName switch
        {
            "uk" => Lang.Uk,
            "ru" => Lang.Ru,
            _ => Lang.En,
        },
    };

    /// <summary>Digit groups split by a comma in English and by a no-break space in Russian and Ukrainian.</summary>
    public static string Number(long value, Lang lang)
    {
        var text = value.ToString("#,0", CultureInfo.InvariantCulture);
        return lang == Lang.En ? text : text.Replace(',', '\u00A0');
    }
}
