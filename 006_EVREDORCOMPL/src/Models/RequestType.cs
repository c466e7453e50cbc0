/*
 * Enumerates the license request kinds, each tagged with a readable Description attribute for
 * display.
 */
using System.ComponentModel;
using EVREDOR.COM.BL;

namespace EVREDOR.COM.PL.Models
{
    public enum RequestType
    {
        [Description("Standalone activation request.")]
        ACTIVATION_STANDALONE,
        [Description("Standalone deactivation request.")]
        DEACTIVATION_STANDALONE,
        [Description("Floating activation request.")]
        ACTIVATION_FLOATING
    }
}
