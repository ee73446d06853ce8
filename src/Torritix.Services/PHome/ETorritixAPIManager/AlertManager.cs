/*
 * Posts a small XML test alert naming this host to the PhoneHomeURL app setting, then reads the
 * server's XML reply and reports success only when its Acknowledged element reads true. The single
 * instance keeps no state, so each call builds a fresh request.
 */
using System.IO;
using System.Net;
using System.Text;
using System.Xml.Linq;
using Torritix.Services.PHome.Setting;

namespace Torritix.Services.PHome.ETorritixAPIManager
{
    /// <summary>
    /// Sends alerts to the SupportAssist server
    /// </summary>
    public class AlertManager
    {
        public static AlertManager Instance { get; } = new AlertManager();

        private AlertManager()
        {
        }

        /// <summary>
        /// Sends a test alert; true when the server acknowledges it
        /// </summary>
        public bool TestCommunications()
        {
            byte[] alert = Encoding.UTF8.GetBytes(new XElement("Alert", new XAttribute("Type", "Test"), new XElement("Host", Dns.GetHostName())).ToString());
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Settings.GetInstance().PhoneHomeURL);
            request.Method = "POST";
            request.ContentType = "text/xml";
            using (Stream body = request.GetRequestStream())
            {
                body.Write(alert, 0, alert.Length);
            }

            // GetResponse throws a WebException on an error status or a failed connection rather
            // than returning false, and XElement.Parse throws when the reply is not XML.
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
            {
                XElement answer = XElement.Parse(reader.ReadToEnd());
                // A missing Acknowledged element casts to null, which gives false.
                return (string)answer.Element("Acknowledged") == "true";
            }
        }
    }
}
