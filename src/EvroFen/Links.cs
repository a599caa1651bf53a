using System.Diagnostics;

namespace EvroFen;

/// <summary>The program's web links, opened in the user's browser.</summary>
internal static class Links
{
    public static readonly Uri Support = new("https://evrofen.example/support");

    public static void Open(Uri uri)
    {
        try
        {
            Process.Start(new ProcessStartInfo(uri.AbsoluteUri) { UseShellExecute = true });
        }
        catch (Exception ex)
        {
            Log.Error(ex);
        }
    }
}
