/*
 * Keeps one record per network test name in the persistence store through write-only properties,
 * each of which passes its own test name to Store. When a record with that name already exists,
 * Store copies the new error code, status and run time into it and saves that record instead, so
 * each test has a single record. Otherwise the given result is added.
 */
using Torritix.Services.PHome.Objects.Persistable;

namespace Torritix.Services.Ph.Ome.Persistence.Classes
{
    /// <summary>
    /// Stores the latest result of each network test
    /// </summary>
    public static class NetworkConnectivityTest
    {
        public static ConnectivityResult DellFTPSite { set { Store("DellFTPSite", value); } }
        public static ConnectivityResult InternetConnectivity { set { Store("InternetConnectivity", value); } }
        public static ConnectivityResult UploadFileServer { set { Store("UploadFileServer", value); } }
        public static ConnectivityResult SMTPConfiguration { set { Store("SMTPConfiguration", value); } }
        public static ConnectivityResult SupportAssistServer { set { Store("SupportAssistServer", value); } }
        public static ConnectivityResult CredentialCheckRESTAPI { set { Store("CredentialCheckRESTAPI", value); } }

        private static void Store(string testName, ConnectivityResult result)
        {
            PersistenceManager pm = PersistenceManager.GetInstance();
            ConnectivityResult earlier = pm.Get<ConnectivityResult>().Find(r => r.ConnectivityTestName == testName);
            if (earlier != null)
            {
                earlier.ErrorCode = result.ErrorCode;
                earlier.Status = result.Status;
                earlier.TestRunDateTime = result.TestRunDateTime;
                result = earlier;
            }

            // The name is set after the merge, so any name already on the passed result is
            // replaced by the property's name.
            result.ConnectivityTestName = testName;
            pm.Update(result);
        }
    }
}
