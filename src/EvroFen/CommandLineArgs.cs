using System.Text;

namespace EvroFen;

/// <summary>Undoes the escaping that reaches the program's arguments: \" for a quote and \\ for a backslash.</summary>
internal static class CommandLineArgs
{
    /// <summary>Decodes every argument but the first, which is left as it is.</summary>
    public static string[] Decode(string[] args) => [.. args.Select((arg, i) => i == 0 ? arg : Unescape(arg))];

    private static string Unescape(string arg)
    {
        var sb = new StringBuilder(arg.Length);
        for (var i = 0; i < arg.Length; i++)
        {
            if (arg[i] == '\\' && i + 1 < arg.Length && arg[i + 1] is '"' or '\\') i++;
            sb.Append(arg[i]);
        }
        return sb.ToString();
    }
}
