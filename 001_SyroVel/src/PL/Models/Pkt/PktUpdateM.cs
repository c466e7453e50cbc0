using System;
using System.Collections.Generic;

namespace SyroVel.PL.Models.Pkt
{
    /// <summary>
    /// State of the PKT update: where the remote files are served from, and the remote files by
    /// file name. Kept as JSON (versiones.json, PktSettings.data).
    /// </summary>
    public class PktUpdateM
    {
        public string BaseURL { get; set; } = string.Empty;
        public Dictionary<string, PktFileM> RemoteFiles { get; set; } = new();
    }

    /// <summary>One remote PKT file as the metas file lists it.</summary>
    public class PktFileM
    {
        public string Name { get; set; } = string.Empty;
        public string? url { get; set; }
        public DateTime modified_date_time { get; set; }
    }
}
