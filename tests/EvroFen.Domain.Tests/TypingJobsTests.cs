/*
 * Types keys through the Typist harness, as the program feeds a TypingSession, and checks what the
 * field shows, which layout ends up active and which effects are emitted. The tests cover
 * automatic correction, choosing Ukrainian when it is installed, manual conversion by Pause and by
 * a double Shift, undoing an automatic switch, the selection hotkeys, and the rules for hotkey
 * bindings.
 */
using EvroFen.Domain.Detection;
using EvroFen.Domain.Keyboard;
using EvroFen.Domain.Typing;

namespace EvroFen.Domain.Tests;

/// <summary>The core's typing jobs, driven as the program drives them.</summary>
public sealed class TypingJobsTests
{
    [Fact]
    public void AWordTypedInTheWrongLayoutIsSwitchedAndRetyped()
    {
        var english = new Typist(Lang.En).Type("ghbdtn ");
        Assert.Equal("привет ", english.ToString());
        Assert.Equal(Lang.Ru, english.Layout);
        // Typist appends a key unless it is swallowed, and this result only holds if the space was
        // swallowed. The screen then shows "ghbdtn" (6 characters), 6 are erased and "привет "
        // with its space is typed, giving "привет ".
        Assert.Contains(new TypeText(6, "привет "), english.Effects);

        Assert.Equal("hello ", new Typist(Lang.Ru).Type("руддщ ").ToString());

        var right = new Typist(Lang.En).Type("hello ");
        Assert.Equal("hello ", right.ToString());
        // A word already right produces no effects at all.
        Assert.Empty(right.Effects);
    }

    [Fact]
    public void WithUkrainianInstalledTheUkrainianWordIsChosen()
    {
        // With Ukrainian installed, the same keys, ending in "s" rather than "t", give the
        // Ukrainian word, and the layout switches to Ukrainian.
        var typist = new Typist(Lang.En, installed: [Lang.En, Lang.Ru, Lang.Uk]).Type("ghbdsn ");
        Assert.Equal("привіт ", typist.ToString());
        Assert.Equal(Lang.Uk, typist.Layout);
    }

    [Fact]
    public void PauseConvertsTheLastWord()
    {
        // With AutoSwitch off the word stays, and only Pause converts it and switches the layout.
        var typist = new Typist(Lang.En, new SessionOptions { AutoSwitch = false }).Type("ghbdtn ");
        Assert.Equal("ghbdtn ", typist.ToString());
        typist.Press(VirtualKeys.Pause);
        Assert.Equal("привет ", typist.ToString());
        Assert.Equal(Lang.Ru, typist.Layout);
    }

    [Fact]
    public void PauseRightAfterAnAutomaticSwitchUndoesItAndLearnsTheWord()
    {
        // Bold sensitivity makes this word convert automatically, which gives Pause a switch to
        // undo.
        var typist = new Typist(Lang.En, sensitivity: Sensitivity.Bold).Type("dthty ");
        Assert.Equal("верен ", typist.ToString());
        typist.Press(VirtualKeys.Pause);
        Assert.Equal("dthty ", typist.ToString());
        Assert.Equal(Lang.En, typist.Layout);
        // Undoing also teaches the word as an exception and records the switch as a false
        // correction for the settings' feedback.
        Assert.Contains(new LearnException("dthty"), typist.Effects);
        Assert.Contains(new RecordFeedback(CorrectionFeedback.FalseCorrection), typist.Effects);
    }

    [Fact]
    public void TwoLoneShiftTapsConvertTheLastWordOnlyWhenDoubleShiftIsOn()
    {
        // Two lone Shift taps convert the last word only when DoubleShift is set; otherwise they
        // do nothing.
        var on = new Typist(Lang.En, new SessionOptions { AutoSwitch = false, DoubleShift = true }).Type("ghbdtn ");
        on.TapShift().TapShift();
        Assert.Equal("привет ", on.ToString());

        var off = new Typist(Lang.En, new SessionOptions { AutoSwitch = false }).Type("ghbdtn ");
        off.TapShift().TapShift();
        Assert.Equal("ghbdtn ", off.ToString());
    }

    [Fact]
    public void TheSelectionHotkeysAskForTheirActions()
    {
        var typist = new Typist(Lang.En)
            .Press(VirtualKeys.Pause, KeyModifiers.Shift)
            .Press(VirtualKeys.Pause, KeyModifiers.Alt)
            .Press(VirtualKeys.Scroll, KeyModifiers.Alt);
        // Each of the three hotkeys emits a RunSelection effect, and they appear in the order
        // pressed.
        Assert.Equal(
            [SelectionAction.ConvertLayout, SelectionAction.InvertCase, SelectionAction.Transliterate],
            typist.Effects.OfType<RunSelection>().Select(r => r.Action));
    }

    [Fact]
    public void TheDefaultHotkeysRoundTripAndSanitizeRefusesBareLettersAndDuplicates()
    {
        foreach (var binding in SessionOptions.DefaultHotkeys)
            Assert.Equal(binding.Chord, KeyChord.Parse(binding.Chord.ToString()));
        Assert.Equal("Shift+Pause", SessionOptions.DefaultHotkeys[1].Chord.ToString());

        var letter = new HotkeyBinding(new KeyChord(VirtualKeys.A, KeyModifiers.Shift), HotkeyAction.InvertCase);
        var ctrlLetter = new HotkeyBinding(new KeyChord(VirtualKeys.A, KeyModifiers.Control), HotkeyAction.InvertCase);
        var twice = SessionOptions.DefaultHotkeys[0] with { Action = HotkeyAction.Transliterate };
        // A chord with only Shift counts as a bare letter and is rejected, while Ctrl+A is kept. A
        // second binding on the first default's chord is rejected even though its action differs.
        // Both lists keep the input order.
        var (kept, rejected) = HotkeyRules.Sanitize([SessionOptions.DefaultHotkeys[0], letter, ctrlLetter, twice]);
        Assert.Equal([SessionOptions.DefaultHotkeys[0], ctrlLetter], kept);
        Assert.Equal([letter, twice], rejected);
    }
}
