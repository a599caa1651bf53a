using EvroFen.Domain.Keyboard;
namespace EvroFen.Domain.Detection;

/// <summary>Итог анализа уже набранного слова.</summary>
public readonly record struct Verdict(
    bool Convert,
    VerdictReason Reason,
    double CurScore,
    double AltScore,
    Lang? Target = null,
    double AltFrequency = 0);
