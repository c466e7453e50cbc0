// Stand-in for the hidden-string lookup of 006_EVREDORCOMPL: the real table is not in the code
// base and is not decoded; each lookup returns its key number as text.
internal static class ResourceStrings
{
    internal static string GetResourceString(int key) => key.ToString();
}
