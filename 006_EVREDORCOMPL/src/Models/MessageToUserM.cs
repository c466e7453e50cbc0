using System;

namespace EVREDOR.COM.PL.Models
{
    /// <summary>
    /// A message to the user as the views show it.
    /// </summary>
    public class MessageToUserM
    {
        public int Id { get; set; }
        public string Uid { get; set; }
        public string Title { get; set; }
        public string Content { get; set; }
        public string LinkUri { get; set; }
        public DateTime ModifiedDateAndTime { get; set; }
    }
}
