/*
 * A content control for one setting row, whose icon glyph, title and description are string
 * dependency properties so they can be bound or styled, while the setting's own control is the
 * content.
 */
using System.Windows;
using System.Windows.Controls;

namespace EvroFen.UI;

/// <summary>
/// One setting: an icon glyph, a title and a description, with the setting's control as the content.
/// </summary>
public sealed class SettingRow : ContentControl
{
    /// <summary>
    /// No metadata is given, so each property defaults to null.
    /// </summary>
    public static readonly DependencyProperty IconProperty =
        DependencyProperty.Register(nameof(Icon), typeof(string), typeof(SettingRow));

    public static readonly DependencyProperty TitleProperty =
        DependencyProperty.Register(nameof(Title), typeof(string), typeof(SettingRow));

    public static readonly DependencyProperty DescriptionProperty =
        DependencyProperty.Register(nameof(Description), typeof(string), typeof(SettingRow));

    /// <summary>
    /// Bindings and styles bypass these wrappers, so logic added to a setter won't run for them.
    /// </summary>
    public string? Icon
    {
        get => (string?)GetValue(IconProperty);
        set => SetValue(IconProperty, value);
    }

    public string? Title
    {
        get => (string?)GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }

    public string? Description
    {
        get => (string?)GetValue(DescriptionProperty);
        set => SetValue(DescriptionProperty, value);
    }
}
