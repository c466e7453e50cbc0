using SyroVel.PL.Models.TP;

namespace SyroVel.PL.Models.AddPkt
{
    /// <summary>
    /// The palette entry of ELLERIA_ADD_PKT: the category and palette names of TPM, and the name
    /// and folder of the last add-on file chosen.
    /// </summary>
    public class AddPktM : TPM
    {
        public string PktName { get; set; } = string.Empty;
        public string PktPath { get; set; } = string.Empty;
    }
}
