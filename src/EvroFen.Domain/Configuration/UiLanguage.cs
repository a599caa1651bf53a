namespace EvroFen.Domain.Configuration;

/// <summary>
/// The choice of the user interface language. <see cref="System"/> follows the operating system; the others fix
/// the language.
/// </summary>
public enum UiLanguage
{
    System,
    En,
    Uk,
    Ru,
}
