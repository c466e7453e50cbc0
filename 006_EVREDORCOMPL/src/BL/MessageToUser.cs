using System;

namespace EVREDOR.COM.BL
{
    /// <summary>
    /// A message as the message server sends it; mapped to MessageToUserM for the views.
    /// </summary>
    public class MessageToUser
    {
        public int Id { get; set; }
        public string Uid { get; set; }
        public string Title { get; set; }
        public string Content { get; set; }
        public string LinkUri { get; set; }
        public DateTime ModifiedDateAndTime { get; set; }
    }

    /// <summary>
    /// A message the server keeps for one application user (GetMessage).
    /// </summary>
    public class TCADMessage : MessageToUser
    {
    }
}
