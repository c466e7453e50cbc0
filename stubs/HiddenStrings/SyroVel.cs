// Stand-in for the hidden-string lookups of 001_SyroVel (StringTable, PKFn, Resources.Error): the
// real tables are not in the code base and are not decoded; each lookup returns its key number as text.
internal static class StringTable
{
    internal static string Get(int key) => key.ToString();
}

internal static class PKFn
{
    internal static string jC1dVTq(int key) => key.ToString();
}

namespace SyroVel
{
    internal static partial class Resources
    {
        internal static string Error(int key) => key.ToString();
    }
}
