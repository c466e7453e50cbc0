using System;

namespace EVREDOR.COM.PL.Models
{
    /// <summary>
    /// One action of the client, posted to the message server.
    /// </summary>
    public class ClientActionM
    {
        public string ClientUid { get; set; }
        public string ActionName { get; set; }
        public DateTime ActDateAndTime { get; set; }
        public string Email { get; set; }
        public string CompanyName { get; set; }
        public string Phone { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
    }
}
