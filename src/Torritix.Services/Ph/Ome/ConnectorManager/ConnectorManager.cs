/*
 * Looks up device addresses and an account's role through the systems-management console's REST
 * service. Each read of ConsoleConnector.Connector builds a new RestConnector from the
 * ConsoleRestUrl app setting. Device look-ups sign in with the account in ApplicationSettings,
 * while the role check uses the credentials passed to it. Every call goes through Get, which turns
 * an empty reply into null. On a WebException, Get records the failure in a shared XML file and
 * then rethrows it to the caller.
 */
using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Text;
using System.Xml.Linq;
using Torritix.Services.PHome.Common;

namespace Torritix.Services.Ph.Ome.ConnectorManager
{
    /// <summary>
    /// Role of a console account
    /// </summary>
    public enum SystemCredentialUserType
    {
        Admin,
        User
    }

    /// <summary>
    /// Look-ups in the systems-management console
    /// </summary>
    public interface IConnector
    {
        string GetIpAddressForDevice(string deviceId);

        /// <summary>
        /// Group address of an EqualLogic array, null when it has none
        /// </summary>
        string GetPingableIPforEQL(string deviceId);

        SystemCredentialUserType GetSystemCredentialUserType(string userName, string password);
    }

    public static class ConsoleConnector
    {
        /// <summary>
        /// Connector to the console's REST service at the app setting ConsoleRestUrl; null when it is not set
        /// </summary>
        public static IConnector Connector
        {
            get
            {
                string url = ConfigurationManager.AppSettings["ConsoleRestUrl"];
                return string.IsNullOrEmpty(url) ? null : new RestConnector(url.TrimEnd('/'));
            }
        }
    }

    /// <summary>
    /// Connector to the console's REST service; records failed calls in SupportAssist_RestError.xml
    /// </summary>
    public class RestConnector : IConnector
    {
        private static readonly string RestErrorFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "SupportAssist_RestError.xml");
        private static readonly object RestErrorFileLock = new object();
        private readonly string baseUrl;

        public RestConnector(string baseUrl)
        {
            this.baseUrl = baseUrl;
        }

        public string GetIpAddressForDevice(string deviceId)
        {
            // EscapeDataString keeps a device id that contains slashes or spaces inside one path
            // segment, e.g. "a/b" becomes "a%2Fb".
            return Get("/Devices/" + Uri.EscapeDataString(deviceId) + "/IPAddress", ApplicationSettings.UserName, ApplicationSettings.Password);
        }

        public string GetPingableIPforEQL(string deviceId)
        {
            return Get("/Devices/" + Uri.EscapeDataString(deviceId) + "/GroupAddress", ApplicationSettings.UserName, ApplicationSettings.Password);
        }

        public SystemCredentialUserType GetSystemCredentialUserType(string userName, string password)
        {
            // Enum.Parse throws when the reply is not a role name, and throws
            // ArgumentNullException when Get returned null for an empty reply.
            return (SystemCredentialUserType)Enum.Parse(typeof(SystemCredentialUserType), Get("/UserRole", userName, password));
        }

        private string Get(string path, string userName, string password)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(baseUrl + path);
                // Basic authentication: "user:password" is encoded as UTF-8, then Base64, and sent
                // with the first request instead of waiting for a challenge.
                request.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(userName + ":" + password));
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                {
                    string value = reader.ReadToEnd().Trim();
                    return value.Length == 0 ? null : value;
                }
            }
            catch (WebException ex)
            {
                HttpWebResponse response = ex.Response as HttpWebResponse;
                if (response != null && response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    RecordRestError("UnauthorisedError", "RestUserUnauthorised", "LastUnauthorisedTimestamp");
                }
                else
                {
                    RecordRestError("OtherRestError", "RestError", "OtherRestErrorTimestamp");
                }

                // A bare throw keeps the original stack, so callers still get the failure after it
                // has been recorded.
                throw;
            }
        }

        private static void RecordRestError(string errorNode, string errorCode, string timestampNode)
        {
            lock (RestErrorFileLock)
            {
                // A missing file is created with all six nodes, and the notification timestamp
                // nodes stay empty here. An existing file must already hold the named nodes,
                // because Element gives null for a node it lacks.
                XDocument doc = File.Exists(RestErrorFile) ? XDocument.Load(RestErrorFile) : new XDocument(new XElement("RestErrors",
                    new XElement("UnauthorisedError"), new XElement("LastUnauthorisedTimestamp"), new XElement("UnauthorisedErrorNotificationTimestamp"),
                    new XElement("OtherRestError"), new XElement("OtherRestErrorTimestamp"), new XElement("OtherRestErrorNotificationTimestamp")));
                doc.Root.Element(errorNode).Value = errorCode;
                // Each failure overwrites the code and time for its kind, so the file keeps only
                // the latest unauthorised error and the latest other error. The time is written in
                // the current culture's format.
                doc.Root.Element(timestampNode).Value = DateTime.Now.ToString();
                doc.Save(RestErrorFile);
            }
        }
    }
}
