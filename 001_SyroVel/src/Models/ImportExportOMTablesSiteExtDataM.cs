namespace SyroVel.Models.ImportExportOmTablesSite
{
    /// <summary>Layer names of the site table blocks, shared with the viewport coordinate frame.</summary>
    public static class ImportExportOMTablesSiteExtDataM
    {
        /// <summary>The layer of the north arrow's cross lines.</summary>
        public const string BORDER_EquipmentOpenings = "BORDER_EquipmentOpenings";
    }
}
