/*
 * Immutable record pairing a ClipboardState with an optional payload object, compared by value.
 */
namespace EvroFen.Domain.Selection;

public sealed record ClipboardBackup(ClipboardState State, object? Payload);
