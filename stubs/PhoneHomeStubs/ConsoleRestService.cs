// Stand-in for the systems-management console's REST service (a server that commands other machines): answers
// the device and account look-ups of the library's REST connector from an XML file of devices and accounts:
// <Console><Device Id="" Address="" GroupAddress="" /><Account Name="" Password="" Role="Admin|User" /></Console>
using System;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;

namespace PhoneHomeStubs
{
    public class ConsoleRestService
    {
        private readonly XElement data;

        public ConsoleRestService(string dataFile)
        {
            data = XElement.Load(dataFile);
        }

        /// <summary>
        /// GET /UserRole, /Devices/{id}/IPAddress, /Devices/{id}/GroupAddress, with basic authentication
        /// </summary>
        public (int, string) Answer(HttpListenerRequest request, string path)
        {
            XElement account = Authenticate(request.Headers["Authorization"]);
            if (account == null)
            {
                return (401, "unauthorised");
            }

            if (path == "/UserRole")
            {
                return (200, (string)account.Attribute("Role"));
            }

            string[] parts = path.Split('/');
            XElement device = parts.Length == 4 && parts[1] == "Devices"
                ? data.Elements("Device").FirstOrDefault(d => (string)d.Attribute("Id") == Uri.UnescapeDataString(parts[2]))
                : null;
            if (device == null || (parts[3] != "IPAddress" && parts[3] != "GroupAddress"))
            {
                return (404, "not found");
            }

            return (200, (string)device.Attribute(parts[3] == "IPAddress" ? "Address" : "GroupAddress") ?? string.Empty);
        }

        private XElement Authenticate(string authorization)
        {
            if (authorization == null || !authorization.StartsWith("Basic "))
            {
                return null;
            }

            string[] pair = Encoding.UTF8.GetString(Convert.FromBase64String(authorization.Substring(6))).Split(':', 2);
            return data.Elements("Account").FirstOrDefault(a => (string)a.Attribute("Name") == pair[0] && (string)a.Attribute("Password") == pair[1]);
        }
    }
}
