namespace EVREDOR.COM.PL.Models
{
    /// <summary>
    /// What the client posts to the message server with a request for messages.
    /// </summary>
    public class ClientDataM
    {
        public AppClientM Client { get; set; }
        public AppStatusM Status { get; set; }

        public ClientDataM(AppClientM client, AppStatusM status)
        {
            Client = client;
            Status = status;
        }
    }
}
