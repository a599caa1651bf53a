namespace EvroFen.Domain.Keyboard
{
    /// <summary>
    /// One physical key press: the virtual key, the Shift and Caps Lock state, and the layout
    /// it was typed in. <see cref="Render"/> gives the character it produces in that layout;
    /// the same key in another layout gives that layout's character.
    /// </summary>
    public readonly record struct KeyStroke(int Vk, bool Shift, bool Caps, Lang Lang)
    {
        /// <summary>The same physical key and state entered in another installed layout.</summary>
        public KeyStroke In(Lang layout) => this with { Lang = layout };
        /// <summary>
        /// The same key and state in the layout that Layouts.Other gives for this one.
        /// </summary>
        public KeyStroke Flip() => In(Layouts.Other(Lang));
        /// <summary>
        /// The result is nullable, so callers must handle a key that yields no character.
        /// </summary>
        public char? Render() => Layouts.Render(Vk, Shift, Caps, Lang);
    }
}
