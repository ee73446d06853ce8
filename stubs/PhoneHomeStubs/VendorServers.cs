// Stand-in for the vendor's servers: its web site (/web), FTP site (/ftp), upload server (/upload) and the
// SupportAssist server's web service (/SupportAssist: GET ?wsdl, POST of an alert).
using System.IO;
using System.Net;
using System.Xml;
using System.Xml.Linq;

namespace PhoneHomeStubs
{
    public static class VendorServers
    {
        public static (int, string) Answer(HttpListenerRequest request, string path)
        {
            switch (path)
            {
                case "/web":
                    return (200, "<html><body>Vendor web site</body></html>");
                case "/ftp":
                    return (200, "pub/");
                case "/upload":
                    return (405, "uploads only");
                case "/SupportAssist":
                    return SupportAssist(request);
                default:
                    return (404, "not found");
            }
        }

        private static (int, string) SupportAssist(HttpListenerRequest request)
        {
            if (request.HttpMethod == "GET")
            {
                return request.Url.Query == "?wsdl" ? (200, "<definitions name=\"SupportAssist\" />") : (400, "no operation");
            }

            try
            {
                XElement alert = XElement.Parse(new StreamReader(request.InputStream).ReadToEnd());
                if (alert.Name == "Alert" && alert.Attribute("Type") != null)
                {
                    return (200, "<AlertResponse><Acknowledged>true</Acknowledged></AlertResponse>");
                }
            }
            catch (XmlException)
            {
            }

            return (400, "<AlertResponse><Acknowledged>false</Acknowledged></AlertResponse>");
        }
    }
}
