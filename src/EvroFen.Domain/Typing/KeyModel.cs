using EvroFen.Domain.Keyboard;

namespace EvroFen.Domain.Typing;

/// <summary>A key with its modifiers: the unit hotkeys bind and match on.</summary>
public readonly record struct KeyChord(int Vk, KeyModifiers Modifiers)
{

    /// <summary>Accepts "Ctrl+Alt+K", "F8", "Ctrl+Shift+Oem4"; null when unreadable.</summary>
    public static KeyChord? Parse(string text)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return null;
        }

        KeyModifiers modifiers = KeyModifiers.None;
        int? vk = null;
        // Tokens may come in any order, so "K+Ctrl" parses like "Ctrl+K". A repeated modifier is
        // simply absorbed by the OR.
        foreach (string raw in text.Split('+'))
        {
            string token = raw.Trim();
            // Splitting on '+' leaves an empty token for "Ctrl++" or a trailing '+', so such text
            // is rejected and the plus key cannot be named this way.
            if (token.Length == 0)
            {
                return null;
            }

            // Modifier names match in any case. The key token goes to KeyNames.Parse as typed.
            switch (token.ToLowerInvariant())
            {
                case "ctrl" or "control":
                    modifiers |= KeyModifiers.Control;
                    continue;
                case "alt":
                    modifiers |= KeyModifiers.Alt;
                    continue;
                case "shift":
                    modifiers |= KeyModifiers.Shift;
                    continue;
                case "win" or "windows":
                    modifiers |= KeyModifiers.Windows;
                    continue;
                default:
                    if (vk is not null)
                    {
                        return null; // two keys in one chord
                    }

                    vk = KeyNames.Parse(token);
                    if (vk is null)
                    {
                        return null;
                    }

                    break;
            }
        }

        // Text with only modifiers, such as "Ctrl+Alt", leaves vk null and yields null.
        return vk is null ? null : new KeyChord(vk.Value, modifiers);
    }

    /// <summary>Diagnostic form: modifiers then key, stable names.</summary>
    public override string ToString() =>
        string.Join("+", KeyNames.ModifierParts(Modifiers).Append(KeyNames.Stable(Vk)));
}

public readonly record struct HotkeyBinding(KeyChord Chord, HotkeyAction Action);

/// <summary>
///     One layout translation: <paramref name="From" /> became <paramref name="To" /> for the
///     <paramref name="Target" /> layout. <paramref name="Undo" /> marks the reversing edit.
/// </summary>
public readonly record struct Correction(string From, string To, Lang Target, bool Automatic, bool Undo);

/// <summary>
///     One key transition, with the modifiers and lock state captured at the moment it happened.
/// </summary>
public readonly record struct KeyEvent(int Vk, bool Down, KeyModifiers Modifiers,
    bool CapsLock, Lang? Layout, bool IsAutoRepeat, long Timestamp);

public abstract record Effect;
