namespace WelroNo.Utils
{
    /// <summary>
    /// Key prefixes of a library section in dwgexplorermain.ini / dwgexplorersub.ini, as Library.ToString
    /// writes them: "[" + libName + name + "]", then one "key=value" line per field.
    /// </summary>
    public static class INIFields
    {
        public const string libName = "libName=";
        public const string appName = "appName=";
        public const string workDirPath = "workDirPath=";
        public const string extension = "extension=";
        public const string status = "status=";
        public const string layerName = "layerName=";
        public const string colour = "colour=";
    }
}
