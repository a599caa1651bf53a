/*
 * Record carrying a SelectionStatus plus an optional Correction, which defaults to null when
 * omitted.
 */
using EvroFen.Domain.Typing;

namespace EvroFen.Domain.Selection;

public sealed record SelectionResult(
    SelectionStatus Status,
    Correction? Correction = null);
