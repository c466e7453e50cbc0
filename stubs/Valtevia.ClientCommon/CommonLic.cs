// Stand-in for the licence client (Valtevia.ClientCommon): not the real library. It stands for a
// licence server, which can't be had here, so every request is refused.
namespace Valtevia.ClientCommon
{
    public static class CommonLic
    {
        /// <summary>Always refuses; says on standard output which product and version were asked for.</summary>
        public static bool GetLicense(string productName, string version, List<string> options, bool showAbout)
        {
            Console.WriteLine($"licence refused: {productName} {version}");
            return false;
        }
    }

    public static class CommonLibrary
    {
        public static string PluginName => "Valtevia.Client.AutoCAD";
    }
}
