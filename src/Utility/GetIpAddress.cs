using System.Net;
using System.Net.Sockets;

namespace SOLRITRA.Web.Utility
{
    /// <summary>
    /// This machine's name and IPv4 address, recorded with the users it creates or edits.
    /// </summary>
    public static class GetIpAddress
    {
        public static string GetHostName()
        {
            return Dns.GetHostName();
        }

        public static string GetLocalIPAddress()
        {
            IPAddress address = Dns.GetHostAddresses(GetHostName()).FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork);
            return address?.ToString() ?? IPAddress.Loopback.ToString();
        }
    }
}
