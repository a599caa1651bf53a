using System.Text;
using EvroFen.Domain.Detection;
using EvroFen.Domain.Keyboard;
using EvroFen.Domain.Typing;

namespace EvroFen.Domain.Tests;

/// <summary>
/// Joins a TypingSession as the program's Switcher does, with a text field in place of the screen: keys go in,
/// the effects come back and are carried out on the field.
/// </summary>
internal sealed class Typist
{
    public readonly TypingSession Session;
    public readonly StringBuilder Screen = new();
    public readonly List<Effect> Effects = [];
    public Lang Layout;
    private long _now = 10_000;

    public Typist(Lang layout, SessionOptions? options = null, Sensitivity sensitivity = Sensitivity.Normal,
        LayoutPairs? pairs = null, params Lang[] installed)
    {
        Layout = layout;
        var detector = LayoutDetector.WithBuiltInModels(DetectionPolicy.For(sensitivity, false),
            installed.Length > 0 ? installed : [Lang.En, Lang.Ru]).WithPairs(pairs ?? LayoutPairs.Default);
        Session = new TypingSession(detector, options ?? new SessionOptions());
    }

    public override string ToString() => Screen.ToString();

    /// <summary>Types the text key by key on the current layout; Shift is held for the shifted characters.</summary>
    public Typist Type(string text)
    {
        foreach (var c in text)
        {
            Assert.True(Layouts.TryGetKey(c, Layout, out var vk, out var shift), $"no key for '{c}' on {Layout}");
            Press(vk, shift ? KeyModifiers.Shift : KeyModifiers.None);
        }
        return this;
    }

    /// <summary>A key pressed and released; what the field shows is updated when the key is not swallowed.</summary>
    public Typist Press(int vk, KeyModifiers modifiers = KeyModifiers.None)
    {
        var down = Session.OnKey(new KeyEvent(vk, true, modifiers, false, Layout, false, _now += 60));
        if (!down.Swallow)
        {
            if (vk == VirtualKeys.Back && Screen.Length > 0) Screen.Length--;
            else if (Layouts.Render(vk, modifiers.HasFlag(KeyModifiers.Shift), false, Layout) is { } c
                     && (modifiers & ~KeyModifiers.Shift) == 0)
                Screen.Append(c);
        }
        Carry(down.Effects);
        Carry(Session.OnKey(new KeyEvent(vk, false, modifiers, false, Layout, false, _now += 60)).Effects);
        return this;
    }

    /// <summary>Time passes with no key pressed.</summary>
    public Typist Wait(long ms)
    {
        _now += ms;
        return this;
    }

    /// <summary>A lone tap of the Shift key.</summary>
    public Typist TapShift()
    {
        Carry(Session.OnKey(new KeyEvent(VirtualKeys.LShift, true, KeyModifiers.Shift, false, Layout, false, _now += 60)).Effects);
        Carry(Session.OnKey(new KeyEvent(VirtualKeys.LShift, false, KeyModifiers.None, false, Layout, false, _now += 60)).Effects);
        return this;
    }

    private void Carry(IReadOnlyList<Effect> effects)
    {
        foreach (var effect in effects)
        {
            Effects.Add(effect);
            switch (effect)
            {
                case SwitchLayout s:
                    Layout = s.Target;
                    break;
                case TypeText t:
                    Screen.Length -= t.Erase;
                    Screen.Append(t.Text);
                    break;
            }
        }
    }
}
