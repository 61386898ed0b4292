/*
 * Holds what an activation form collects: license key, email and name, flags for using the IP
 * address and a proxy, and a separate proxy model with address, port and credentials used with
 * UseAuthentication.
 */
using TELTATRO.CoreKit;
using TELTATRO.ActivationCommonKit;

namespace TELTATRO.LicensingKit.Models
{
    public class ActivateProductModel
    {
        public bool UseIpAddress { get; set; }
        public string LicenseKey { get; set; }
        public string EmailAddress { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public bool UseProxy { get; set; }

        public ActivateProductProxyModel Proxy { get; set; }
    }

    public class ActivateProductProxyModel
    {
        public string Address { get; set; }
        public int Port { get; set; }
        public bool UseAuthentication { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
    }
}
