// Stand-in for the hidden-string lookup of 007_PELVEDEX: the real table is not in the code base
// and is not decoded; the lookup returns its key number as text.
internal static class ResourceStrings
{
    internal static string pyM1eVFCveMv9BuGJ6(int key) => key.ToString();
}
