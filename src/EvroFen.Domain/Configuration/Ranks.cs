namespace EvroFen.Domain.Configuration;

/// <summary>The ranks the Home page shows, earned by total corrections.</summary>
public enum Rank
{
    Novice,
    Apprentice,
    Typist,
    Expert,
    Master,
    Legend,
}

/// <summary>Which rank a number of corrections earns, and how far it is to the next.</summary>
public static class Ranks
{
    private static readonly long[] Thresholds = [0, 100, 500, 2_000, 10_000, 50_000];

    /// <summary>The corrections that earn <paramref name="rank"/>.</summary>
    public static long Threshold(Rank rank) => Thresholds[(int)rank];

    public static Rank Of(long corrections) => (Rank)Array.FindLastIndex(Thresholds, t => corrections >= t);

    /// <summary>The next rank and its threshold; null at the top.</summary>
    public static (Rank, long)? Next(long corrections)
    {
        var next = (int)Of(corrections) + 1;
        return next < Thresholds.Length ? ((Rank)next, Thresholds[next]) : null;
    }

    /// <summary>From 0 to 1, the way from the current rank to the next; 1 at the top.</summary>
    public static double Progress(long corrections)
    {
        if (Next(corrections) is not { } next) return 1;
        var from = Threshold(Of(corrections));
        return (double)(corrections - from) / (next.Item2 - from);
    }
}
