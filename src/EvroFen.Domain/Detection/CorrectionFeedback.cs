namespace EvroFen.Domain.Detection;

/// <summary>
/// A user's reaction to an automatic conversion. <see cref="FalseCorrection"/> says the replacement was wrong —
/// the word was meant as typed; <see cref="MissedCorrection"/> says a conversion the user asked for ought to have
/// happened on its own. Each has a retracted counterpart for taking the feedback back.
/// </summary>
public enum CorrectionFeedback
{
    FalseCorrection,
    /// <summary>
    /// Each retraction follows the feedback it takes back; implicit values run 0–3.
    /// </summary>
    FalseCorrectionRetracted,
    MissedCorrection,
    MissedCorrectionRetracted,
}
