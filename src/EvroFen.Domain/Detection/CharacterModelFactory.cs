using EvroFen.Domain.Keyboard;

namespace EvroFen.Domain.Detection;

/// <summary>
/// Builds a character model from a layout's alphabet and a word-frequency list.
/// </summary>
public delegate ICharacterModel CharacterModelFactory(Lang lang, string alphabet, IReadOnlyList<(string Word, long Count)> words);
