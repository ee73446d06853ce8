/*
 * Reads REST error records from an XML file in the common application data folder and turns them
 * into ConnectivityResult entries. Each error kind is reported at most once per 24 hours, enforced
 * by storing a notification timestamp back into the file. Two kinds are tracked, unauthorised and
 * other, and each has nodes under the RestErrors root for the error text, the last occurrence time
 * and the last notification time. Writes go through a lock-protected load-modify-save helper, and
 * the code expects the file to hold every node it selects.
 */
namespace PhoneHomeCapability
{
    using Torritix.Services.PHome.Objects.Persistable;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Xml;
    using Torritix.Services.PHome.Common;

    /// <summary>
    /// Request Initiator
    /// </summary>
    public enum RequestInitiator
	{
        Default,
        Group,
        Individual,
        DiscoverDevice
	}

    /// <summary>
    /// Holds no instance state apart from the static file path and lock, so any instance behaves
    /// the same.
    /// </summary>
    public class RestWebServiceErrorManagaer
    {
        private static readonly string RestErrorFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "SupportAssist_RestError.xml");
        /// <summary>
        /// Serialises writes made through AddToRestErrorNode within this process.
        /// </summary>
        private static object RestErrorFileLock = new object();

        /// <summary>
        /// Returns an empty list when the file is absent. A kind is reported when its error text is
        /// non-empty and it has either never been notified or was last notified more than 24 hours
        /// ago; reporting it also stamps now as the new notification time. For example, a
        /// notification 25 hours ago yields a result, one 3 hours ago does not, and an unparsable
        /// timestamp suppresses the report.
        /// </summary>
        public List<ConnectivityResult> GetRestErrorList()
        {
            List<ConnectivityResult> connectivityResults = new List<ConnectivityResult>();
            if (File.Exists(RestErrorFile))
            {
                List<string> nodeList = new List<string>() { "UnauthorisedError", "LastUnauthorisedTimestamp", "UnauthorisedErrorNotificationTimestamp",
                    "OtherRestError", "OtherRestErrorTimestamp", "OtherRestErrorNotificationTimestamp"};
                Dictionary<string, string> restErrorFileNodeValue = GetRestErrorFileNodeValue(nodeList);
                DateTime notificationDateTime = new DateTime();
                if (!string.IsNullOrEmpty(restErrorFileNodeValue["UnauthorisedError"]))
                {
                    if (string.IsNullOrEmpty(restErrorFileNodeValue["UnauthorisedErrorNotificationTimestamp"]) ||
                        (DateTime.TryParse(restErrorFileNodeValue["UnauthorisedErrorNotificationTimestamp"], out notificationDateTime) &&
                            (DateTime.Now - notificationDateTime).TotalHours > 24))
                    {
                        // TestRunDateTime carries the time the error last occurred, not the time
                        // of this check.
                        connectivityResults.Add(new ConnectivityResult
                        {
                            ConnectivityTestName = "OpenManage_Essentials_Service",
                            ErrorCode = restErrorFileNodeValue["UnauthorisedError"],
                            TestRunDateTime = restErrorFileNodeValue["LastUnauthorisedTimestamp"]
                        });
                        AddToRestErrorNode("UnauthorisedErrorNotificationTimestamp", DateTime.Now.ToString());
                    }
                }

                if (!string.IsNullOrEmpty(restErrorFileNodeValue["OtherRestError"]))
                {
                    if (string.IsNullOrEmpty(restErrorFileNodeValue["OtherRestErrorNotificationTimestamp"]) ||
                        (DateTime.TryParse(restErrorFileNodeValue["OtherRestErrorNotificationTimestamp"], out notificationDateTime) && (DateTime.Now - notificationDateTime).TotalHours > 24))

                    {
                        connectivityResults.Add(new ConnectivityResult
                        {
                            ConnectivityTestName = "OpenManage_Essentials_Service",
                            ErrorCode = restErrorFileNodeValue["OtherRestError"],
                            TestRunDateTime = restErrorFileNodeValue["OtherRestErrorTimestamp"]
                        });
                        AddToRestErrorNode("OtherRestErrorNotificationTimestamp", DateTime.Now.ToString());
                    }
                }
            }

            return connectivityResults;
        }

        /// <summary>
        /// Stamps now as the notification time for each result whose code is RestUserUnauthorised
        /// or RestError, so GetRestErrorList skips that kind for the next 24 hours. Other codes,
        /// such as RestUserNonAdmin, are ignored, and a duplicate only rewrites the same node.
        /// </summary>
        public void UpdateRestErrorLastNotificationValue(List<ConnectivityResult> restErrors)
        {
            foreach (ConnectivityResult restError in restErrors)
            {
                switch (restError.ErrorCode)
                {
                    case "RestUserUnauthorised":
                        AddToRestErrorNode("UnauthorisedErrorNotificationTimestamp", DateTime.Now.ToString());
                        break;
                    case "RestError":
                        AddToRestErrorNode("OtherRestErrorNotificationTimestamp", DateTime.Now.ToString());
                        break;
                }
            }
        }

        /// <summary>
        /// Loads the file once and returns one entry per requested node name. Empty text is stored
        /// as null; otherwise trailing newline characters and then surrounding whitespace are
        /// trimmed. A duplicate name in nodeList would throw on Dictionary.Add.
        /// </summary>
        private Dictionary<string, string> GetRestErrorFileNodeValue(List<string> nodeList)
        {
            Dictionary<string, string> restErrorFileNodeValue = new Dictionary<string, string>();
            XmlDocument doc = new XmlDocument();
            // A null resolver stops the loader from fetching external DTDs or entities.
            doc.XmlResolver = null;
            doc.Load(RestErrorFile);
            foreach (string nodeName in nodeList)
            {
                XmlNode restErrorNode = doc.SelectSingleNode("/RestErrors/" + nodeName);
                string nodeValue = !string.IsNullOrEmpty(restErrorNode.InnerText) ? restErrorNode.InnerText.TrimEnd(Environment.NewLine.ToCharArray()).Trim() : null;
                restErrorFileNodeValue.Add(nodeName, nodeValue);
            }

            return restErrorFileNodeValue;
        }

        /// <summary>
        /// Reloads the file on every call, so each update starts from the latest saved content, and
        /// then writes it straight back.
        /// </summary>
        private static void AddToRestErrorNode(string nodeName, string nodeValue)
        {
            lock (RestErrorFileLock)
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load(RestErrorFile);
                XmlNode restErrorNode = doc.SelectSingleNode("/RestErrors/" + nodeName);
                restErrorNode.InnerText = nodeValue;
                doc.Save(RestErrorFile);
            }
        }
    }
}
