namespace EVREDOR.COM.PL.Models
{
    /// <summary>
    /// Who this client is; saved beside the status file and sent with requests.
    /// </summary>
    public class AppClientM
    {
        public string ClientUid { get; set; }
        public string ClientEmail { get; set; }
        public string CompanyName { get; set; }
        public string Phone { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
    }
}
