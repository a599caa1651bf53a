/*
 * Immutable value pair of two long identifiers, Window and Control, compared field by field.
 */
namespace EvroFen.Domain.Selection;

public readonly record struct FocusContext(long Window, long Control);
