using SyroVel.Services;

namespace SyroVel.PL.Models
{
    /// <summary>
    /// Settings shared by the dialogs.
    /// </summary>
    public class GlobalSettingsM
    {
        /// <summary>
        /// Where the dialogs' help is found, as a URL: the help folder beside the plug-in.
        /// </summary>
        public static string GetHelpUrlHotsSyroVel()
        {
            return new Uri(App.GetService<IDataIOService>().GetHelpCmdRtfFile("")).AbsoluteUri;
        }
    }
}
