using SyroVel.Core.MVVM;

namespace SyroVel.PL.Models.PointsByAOE
{
    /// <summary>
    /// Settings of the points by AOE dialog, kept between runs. No file tells what the command
    /// computes, so no choice of its own is kept here yet.
    /// </summary>
    public class PointsByAOESettingsM : BaseM
    {
        public static PointsByAOESettingsM GetDefaults()
        {
            return new PointsByAOESettingsM();
        }
    }
}
