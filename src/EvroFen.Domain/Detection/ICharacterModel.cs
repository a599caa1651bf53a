namespace EvroFen.Domain.Detection;

/// <summary>
/// Scores the naturalness of text against a word-frequency list.
/// </summary>
public interface ICharacterModel
{
    /// <summary>The score of <paramref name="word"/>.</summary>
    double Score(string word);
}
