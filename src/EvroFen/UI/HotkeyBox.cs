/*
 * A WPF border control that records a keyboard chord and shows it as keycaps. A click, or Enter or
 * Space while focused, sets the recording flag; OnPreviewKeyDown then swallows keys until a
 * non-modifier key arrives. That key plus the held modifiers is checked by HotkeyRules and then
 * the optional Validate callback: a rejection shows a timed inline message, and an accepted chord
 * goes through Commit, which stores it and raises HotkeyChanged. Render rebuilds the whole display
 * from the value, recording and error fields after every change.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using EvroFen.Domain.Typing;
using EvroFen.Localization;

namespace EvroFen.UI;

/// <summary>
/// A hotkey capture control: idle, it shows the current chord as keycaps; activated, it records the next
/// key press. Chords refused by the hotkey rules or by the caller's check are rejected with an inline
/// notice. Press Esc to cancel, Delete/Backspace to clear.
/// </summary>
internal sealed class HotkeyBox : Border
{
    private readonly StackPanel _keys;
    private readonly TextBlock _edit;
    private readonly DispatcherTimer _errorTimer;
    /// <summary>
    /// Null means no hotkey is assigned; the value is shown as keycaps while not recording.
    /// </summary>
    private KeyChord? _value;
    private bool _recording;
    /// <summary>
    /// While set, Render shows only this message, even during recording; the error timer or
    /// StartRecording clears it.
    /// </summary>
    private string? _error;

    public HotkeyBox()
    {
        _keys = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
        _edit = new TextBlock { Text = "\uE70F", FontSize = 12, Margin = new Thickness(10, 0, 0, 0) };

        Focusable = true;
        // With the default focus rectangle removed, the border colour set in StartRecording is
        // what marks the active state.
        FocusVisualStyle = null;
        Cursor = Cursors.Hand;
        CornerRadius = new CornerRadius(6);
        BorderThickness = new Thickness(1);
        Padding = new Thickness(8, 4, 10, 4);
        MinWidth = 168;
        MinHeight = 34;
        SetResourceReference(BackgroundProperty, "InputBg");
        SetResourceReference(BorderBrushProperty, "ControlBorder");
        _edit.SetResourceReference(TextBlock.FontFamilyProperty, "IconFont");
        _edit.SetResourceReference(TextBlock.ForegroundProperty, "TextTertiary");
        _edit.VerticalAlignment = VerticalAlignment.Center;
        SetResourceReference(ToolTipProperty, "L.HotkeyBox.Tip");

        var grid = new Grid();
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        grid.Children.Add(_keys);
        Grid.SetColumn(_edit, 1);
        grid.Children.Add(_edit);
        Child = grid;

        // One-shot timer: each tick stops it, clears the error and redraws the chord or prompt.
        _errorTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(2.2) };
        _errorTimer.Tick += (_, _) =>
        {
            _errorTimer.Stop();
            _error = null;
            Render();
        };

        MouseLeftButtonUp += (_, _) =>
        {
            Focus();
            StartRecording();
        };

        PreviewKeyDown += OnPreviewKeyDown;
        PreviewKeyUp += (_, e) =>
        {
            // A lone modifier press moves the live preview; the chord commits on the regular key.
            if (_recording)
            {
                e.Handled = true;
                Render();
            }
        };
        // Leaving the control abandons recording without changing the value.
        LostKeyboardFocus += (_, _) => StopRecording();
        MouseEnter += (_, _) =>
        {
            // While recording, the border keeps the highlight set by StartRecording instead of
            // taking hover colours.
            if (!_recording)
                SetResourceReference(BorderBrushProperty, "ControlBorderHover");
        };
        MouseLeave += (_, _) =>
        {
            if (!_recording)
                SetResourceReference(BorderBrushProperty, "ControlBorder");
        };

        Render();
    }

    /// <summary>The current chord; null means unassigned.</summary>
    public KeyChord? Value
    {
        get => _value;
        // Assigning here only redraws; HotkeyChanged is raised only from Commit, after user input.
        set
        {
            _value = value;
            Render();
        }
    }

    /// <summary>Raised with the chord, or null when the user clears the hotkey.</summary>
    public event Action<KeyChord?>? HotkeyChanged;

    /// <summary>Extra conflict check run on a candidate chord; return a message to explain a rejection.</summary>
    public Func<KeyChord, string?>? Validate { get; set; }

    private void StartRecording()
    {
        _recording = true;
        _error = null;
        SetResourceReference(BorderBrushProperty, "TextPrimary");
        Render();
    }

    private void StopRecording()
    {
        // The guard makes repeated calls, such as a focus loss after Commit, do nothing.
        if (!_recording)
            return;
        _recording = false;
        SetResourceReference(BorderBrushProperty, "ControlBorder");
        Render();
    }

    private void OnPreviewKeyDown(object sender, KeyEventArgs e)
    {
        // With Alt held, WPF reports Key.System and puts the real key in SystemKey.
        var key = e.Key == Key.System ? e.SystemKey : e.Key;

        if (!_recording)
        {
            // Enter or Space starts recording.
            if (key is Key.Return or Key.Space)
            {
                StartRecording();
                e.Handled = true;
            }

            return;
        }

        // From here every key press is consumed, so keys used in a chord don't reach other
        // controls.
        e.Handled = true;
        var mods = CurrentModifiers();

        // Modifier-only and IME or dead-key presses just refresh the preview; recording goes on
        // until a regular key.
        if (key is Key.LeftCtrl or Key.RightCtrl or Key.LeftAlt or Key.RightAlt or Key.LeftShift or Key.RightShift
            or Key.LWin or Key.RWin or Key.ImeProcessed or Key.DeadCharProcessed)
        {
            Render();
            return;
        }

        // Esc or Delete or Backspace count as commands only with no modifiers; Ctrl+Delete, for
        // example, is recorded as a chord.
        if (mods == ModifierKeys.None && key is Key.Escape)
        {
            StopRecording();
            return;
        }

        if (mods == ModifierKeys.None && key is Key.Delete or Key.Back)
        {
            Commit(null);
            return;
        }

        var vk = KeyInterop.VirtualKeyFromKey(key);
        // A key with no virtual-key code is ignored and recording stays active.
        if (vk == 0)
            return;

        var chord = new KeyChord(vk, (KeyModifiers)mods);
        if (!HotkeyRules.IsAllowed(chord))
        {
            ShowError(Loc.T("HotkeyBox.NeedModifier"));
            return;
        }

        // The caller's check runs only after the built-in rules pass; any non-null string rejects
        // the chord and is shown as the message.
        var clash = Validate?.Invoke(chord);
        if (clash is not null)
        {
            ShowError(clash);
            return;
        }

        Commit(chord);
    }

    private void Commit(KeyChord? hotkey)
    {
        // The value is set before StopRecording so its Render shows the new chord, and listeners
        // are told after the display is updated.
        _value = hotkey;
        StopRecording();
        HotkeyChanged?.Invoke(hotkey);
    }

    private void ShowError(string text)
    {
        _error = text;
        // Stop then Start restarts the countdown, so each new rejection stays visible for the full
        // interval.
        _errorTimer.Stop();
        _errorTimer.Start();
        Render();
    }

    private static ModifierKeys CurrentModifiers()
    {
        // Only Ctrl, Alt and Shift are taken from Keyboard.Modifiers; the Windows flag comes from
        // the LWin and RWin key states.
        var mods = Keyboard.Modifiers & (ModifierKeys.Control | ModifierKeys.Alt | ModifierKeys.Shift);
        if (Keyboard.IsKeyDown(Key.LWin) || Keyboard.IsKeyDown(Key.RWin))
            mods |= ModifierKeys.Windows;
        return mods;
    }

    private void Render()
    {
        _keys.Children.Clear();
        // The trailing icon is hidden while recording.
        _edit.Visibility = _recording ? Visibility.Collapsed : Visibility.Visible;

        if (_error is not null)
        {
            _keys.Children.Add(Label(_error, "Danger"));
            return;
        }

        if (_recording)
        {
            var mods = CurrentModifiers();
            foreach (var part in KeyNames.ModifierParts((KeyModifiers)mods))
                _keys.Children.Add(Keycap(part));
            // With no modifiers held the prompt text is shown; once some are held, an ellipsis
            // follows their keycaps to ask for the final key.
            _keys.Children.Add(Label(mods == ModifierKeys.None ? Loc.T("HotkeyBox.Press") : "…", "TextSecondary"));
            return;
        }

        if (_value is not { } chord)
        {
            _keys.Children.Add(Label(Loc.T("HotkeyBox.None"), "TextTertiary"));
            return;
        }

        foreach (var part in KeyNames.DisplayParts(chord))
            _keys.Children.Add(Keycap(Loc.KeyLabel(part)));
    }

    public static Border Keycap(string text)
    {
        var label = new TextBlock { Text = text };
        label.SetResourceReference(StyleProperty, "KeycapLabel");
        var cap = new Border { Child = label };
        cap.SetResourceReference(StyleProperty, "Keycap");
        return cap;
    }

    private static TextBlock Label(string text, string brush)
    {
        var t = new TextBlock { Text = text, FontSize = 13, VerticalAlignment = VerticalAlignment.Center };
        t.SetResourceReference(TextBlock.ForegroundProperty, brush);
        return t;
    }
}
