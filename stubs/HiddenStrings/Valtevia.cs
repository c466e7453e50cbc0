// Stand-in for the hidden-string lookups of 004_AutoCAD and 002_part: the real tables are not in
// the code base and are not decoded; each lookup returns its key number as text.
internal static class ResourceStrings
{
    internal static string GetString(int key) => key.ToString();
}

internal static class MYcw9uffxdYPAXmUtn
{
    internal static string pyM1eVFCveMv9BuGJ6(int key) => key.ToString();
}
