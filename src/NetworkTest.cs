/*
 * Runs a set of connectivity checks (HTTP reachability of configured endpoints, an SMTP greeting
 * exchange, a server communication test and a credential role check) and records each outcome as a
 * ConnectivityResult in a slot of the static NetworkConnectivityTest. Every check first stores an
 * "In Progress" result in its slot and then overwrites it with a "Connected" or "Error" result, so
 * anything reading the slot during a run sees its state. WebException statuses are narrowed to a
 * fixed set of error codes by GetNetworkValidationErrorCode, and the SMTP check drives a raw
 * socket through SendData and CheckResponse. Results read through PersistenceManager are
 * reformatted for display or reduced to an overall pass/fail verdict.
 */
namespace PhoneHomeCapability
{
    using Torritix.Services.PHome.Objects;
    using Torritix.Services.PHome.Objects.Persistable;
    using Torritix.Services.PHome.Common;
    using Torritix.Services.Ph.Ome.Persistence;
    using Torritix.Services.Ph.Ome.Persistence.Classes;
    using Torritix.Services.PHome.ETorritixAPIManager;
    using System;
    using System.Net;
    using System.Configuration;
    using System.Collections.Generic;
    using System.Threading;
    using Torritix.Services.Ph.Ome.ConnectorManager;
    using System.Net.Sockets;
    using System.Text;
    using Torritix.Services.PHome.SharedLibrary;
    using Torritix.Services.PHome.Setting;
    using System.Globalization;

    /// <summary>
    /// Returns the overall status of the network test.
    /// </summary>
    public enum ErrorStatus
    {
        /// <summary>
        /// Network Test was successful.
        /// </summary>
        Success = 0,

        /// <summary> 
        /// One or more of the tests failed.
        /// </summary>
        Error = 1, 
 
        /// <summary> 
        /// One or more of the tests is in progress. 
        /// </summary>
        InProgress = 2, 

        /// <summary>
        /// One or more of the tests gave a warning, but all tests have completed.
        /// </summary>
        Warning = 3, 

        /// <summary>
        /// The network test has executed without any test being run.
        /// </summary>
        Unknown = 4
    }

    /// <summary>
    /// Each public check is independent and can be called in any order. All of them share the
    /// settings singleton and the timeout computed when the instance is created. They report by
    /// assigning NetworkConnectivityTest slots rather than by a return value, except
    /// TestCommunications, which returns a bool and lets exceptions through.
    /// </summary>
    public class NetworkValidation
    {
        #region Private Vars
        /// <summary>
        /// Supplies the server URL used by the plain reachability path of the server check.
        /// </summary>
        private readonly Settings settings = Settings.GetInstance();
        /// <summary>
        /// Configured minutes converted to milliseconds for the HTTP and socket timeouts. For
        /// example, a setting of 2 gives 2 * 60 * 1000 = 120000 ms. The value is read once per
        /// instance, so a configuration change only takes effect on a new instance.
        /// </summary>
        private readonly int timeout = Convert.ToInt32(ConfigurationManager.AppSettings["NetworkValidationTimeoutInMinutes"]) * 60 * 1000;
        #endregion
        
        #region Public Methods
        /// <summary>
        /// Issues a GET to the FTP-site endpoint and discards the response. Only a response that
        /// GetResponse returns without throwing, that is, a non-error HTTP status, counts as
        /// connected.
        /// </summary>
        public void FtpValidation()
        {
            //initilize in progress
            ConnectivityResult result = new ConnectivityResult
                {
                    Status = "In Progress",
                    TestRunDateTime = DateTime.Now.ToString()
                };
            NetworkConnectivityTest.DellFTPSite = result;
            try
            {
                // Built-in address, used unless the FtpUrl app setting is non-empty.
                string url = "https://ftp.vendor.example/";
                if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["FtpUrl"]))
                {
                    url = ConfigurationManager.AppSettings["FtpUrl"];
                }
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Timeout = timeout;
                // The response is disposed at once, which releases the connection; reaching the
                // server is all that matters here.
                using (HttpWebResponse res = (HttpWebResponse)request.GetResponse()) { }
                result = new ConnectivityResult
                {
                    ErrorCode = "Success",
                    Status = "Connected",
                    TestRunDateTime = DateTime.Now.ToString(),
                };
                NetworkConnectivityTest.DellFTPSite = result;
            }
            catch (WebException ex)
            {
                // Known statuses such as Timeout or NameResolutionFailure are kept as they are.
                // Any other status, for example ProtocolError from an HTTP error reply, becomes
                // ConnectFailure.
                result = new ConnectivityResult
                {
                    ErrorCode = GetNetworkValidationErrorCode(ex.Status.ToString(), "ConnectFailure"),
                    Status = "Error",
                    TestRunDateTime = DateTime.Now.ToString()
                };
                NetworkConnectivityTest.DellFTPSite = result;
            }
            catch (Exception)
            {
                // Non-web failures, such as an invalid URL in configuration making
                // WebRequest.Create throw, are reported as ConnectFailure.
                result = new ConnectivityResult
                {
                    ErrorCode = "ConnectFailure",
                    Status = "Error",
                    TestRunDateTime = DateTime.Now.ToString()
                };
                NetworkConnectivityTest.DellFTPSite = result;
            }
        }

        /// <summary>
        /// Follows the same pattern as the FTP check, against the general internet URL, which the
        /// InternetUrl setting can override.
        /// </summary>
        public void InternetConnectivityValidation()
        {
            //initiliaze in progress
            ConnectivityResult result = new ConnectivityResult
            {
                Status = "In Progress",
                TestRunDateTime = DateTime.Now.ToString()
            };
            NetworkConnectivityTest.InternetConnectivity = result;
            try
            {
                string url = "http://vendor.example";
                if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["InternetUrl"]))
                {
                    url = ConfigurationManager.AppSettings["InternetUrl"];
                }
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Timeout = timeout;
                using (HttpWebResponse res = (HttpWebResponse)request.GetResponse()) { }
                result = new ConnectivityResult
                {
                    ErrorCode = "Success",
                    Status = "Connected",
                    TestRunDateTime = DateTime.Now.ToString(),
                };
                NetworkConnectivityTest.InternetConnectivity = result;
            }
            catch (WebException ex)
            {
                // Uses the helper's default, so unlisted statuses become UnknownError here rather
                // than ConnectFailure as in the other HTTP checks.
                result = new ConnectivityResult
                {
                    ErrorCode = GetNetworkValidationErrorCode(ex.Status.ToString()),
                    Status = "Error",
                    TestRunDateTime = DateTime.Now.ToString()
                };
                NetworkConnectivityTest.InternetConnectivity = result;
            }
            catch (Exception)
            {
                // Any other exception is also reported as UnknownError, matching the web-failure
                // default above.
                result = new ConnectivityResult
                {
                    ErrorCode = "UnknownError",
                    Status = "Error",
                    TestRunDateTime = DateTime.Now.ToString()
                };
                NetworkConnectivityTest.InternetConnectivity = result;
            }
        }

        /// <summary>
        /// Unlike the other HTTP checks, this one counts any HTTP answer below 500 as connected,
        /// because an answer at all proves the upload server is reachable.
        /// </summary>
        public void UploadServerValidation()
        {
            //initiliaze in progress
            ConnectivityResult result = new ConnectivityResult
            {
                Status = "In Progress",
                TestRunDateTime = DateTime.Now.ToString()
            };
            NetworkConnectivityTest.UploadFileServer = result;
            try
            {
                string url = "https://upload.vendor.example";
                if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["UploadServerUrl"]))
                {
                    url = ConfigurationManager.AppSettings["UploadServerUrl"];
                }
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Timeout = timeout;
                using (HttpWebResponse res = (HttpWebResponse)request.GetResponse()) { }
                result = new ConnectivityResult
                {
                    ErrorCode = "Success",
                    Status = "Connected",
                    TestRunDateTime = DateTime.Now.ToString(),
                };
                NetworkConnectivityTest.UploadFileServer = result;
            }
            catch (WebException ex)
            {
                try
                {
                    // ex.Response is non-null only when the server sent an HTTP reply. An error
                    // status such as 401 or 404 is therefore still recorded as connected. A status
                    // of 500 or higher, or no reply at all, is recorded as an error.
                    HttpWebResponse res = (HttpWebResponse)ex.Response;
                    if (res != null && res.StatusCode < HttpStatusCode.InternalServerError)
                    {
                        result = new ConnectivityResult
                        {
                            ErrorCode = "Success",
                            Status = "Connected",
                            TestRunDateTime = DateTime.Now.ToString(),
                        };
                        NetworkConnectivityTest.UploadFileServer = result;
                    }
                    else
                    {
                        string status;
                        // TrustFailure is relabelled UnknownError. Because UnknownError is in the
                        // helper's pass-through list, the stored code is UnknownError rather than
                        // TrustFailure.
                        if (ex.Status.ToString() == "TrustFailure")
                        {
                            status = "UnknownError";
                        }
                        else
                        {
                            status = ex.Status.ToString();
                        }
                        result = new ConnectivityResult
                        {
                            ErrorCode = GetNetworkValidationErrorCode(status, "ConnectFailure"),
                            Status = "Error",
                            TestRunDateTime = DateTime.Now.ToString()
                        };
                        NetworkConnectivityTest.UploadFileServer = result;
                    }
                }
                catch (WebException innerException)
                {
                    // A WebException raised while handling the first one is mapped the same way,
                    // with ConnectFailure as the fallback.
                    result = new ConnectivityResult
                    {
                        ErrorCode = GetNetworkValidationErrorCode(innerException.Status.ToString(), "ConnectFailure"),
                        Status = "Error",
                        TestRunDateTime = DateTime.Now.ToString()
                    };
                    NetworkConnectivityTest.UploadFileServer = result;
                }
            }
            catch (Exception)
            {
                result = new ConnectivityResult
                {
                    ErrorCode = "ConnectFailure",
                    Status = "Error",
                    TestRunDateTime = DateTime.Now.ToString()
                };
                NetworkConnectivityTest.UploadFileServer = result;
            }
        }

        /// <summary>
        /// Checks the configured SMTP server without sending mail. It opens a TCP connection,
        /// expects the 220 greeting, sends HELO with this machine's host name and then expects 250.
        /// </summary>
        public void SmtpValidation()
        {
            //initiliaze in progress
            ConnectivityResult result = new ConnectivityResult
            {
                Status = "In Progress",
                TestRunDateTime = DateTime.Now.ToString()
            };
            NetworkConnectivityTest.SMTPConfiguration = result;
            try
            {
                // Both the domain and the port must be set. Otherwise SmtpNotConfigured is stored
                // and no connection is attempted.
                if (string.IsNullOrEmpty(ApplicationSettings.SmtpDomain) || string.IsNullOrEmpty(ApplicationSettings.SmtpPortNumber))
                {
                    result = new ConnectivityResult
                    {
                        ErrorCode = "SmtpNotConfigured",
                        Status = "Error",
                        TestRunDateTime = DateTime.Now.ToString(),
                    };
                    NetworkConnectivityTest.SMTPConfiguration = result;
                    return;
                }
                string domain = ApplicationSettings.SmtpDomain;
                // A non-numeric port throws FormatException here, which the outer catch records as
                // SmtpError.
                int portNumber = Convert.ToInt32(ApplicationSettings.SmtpPortNumber);
                using (Socket socket = new Socket(SocketType.Stream, ProtocolType.Tcp))
                {
                    // These timeouts bound individual send and receive calls, not Connect.
                    // CheckResponse waits by polling Available rather than by blocking on Receive.
                    socket.SendTimeout = timeout;
                    socket.ReceiveTimeout = timeout;
                    socket.Connect(domain, portNumber);
                    // 220 is the SMTP service-ready greeting sent after connection. A different
                    // code, or no data within CheckResponse's wait, gives SmtpConnectFailure.
                    if (!CheckResponse(socket, 220))
                    {
                        result = new ConnectivityResult
                        {
                            ErrorCode = "SmtpConnectFailure",
                            Status = "Error",
                            TestRunDateTime = DateTime.Now.ToString(),
                        };
                        NetworkConnectivityTest.SMTPConfiguration = result;
                        return;
                    }
                    // The command ends with CRLF as SMTP requires, and a 250 reply means the
                    // server accepted it.
                    SendData(socket, string.Format("HELO {0}\r\n", Dns.GetHostName()));
                    if (!CheckResponse(socket, 250))
                    {
                        result = new ConnectivityResult
                        {
                            ErrorCode = "SmtpNoResponse",
                            Status = "Error",
                            TestRunDateTime = DateTime.Now.ToString(),
                        };
                        NetworkConnectivityTest.SMTPConfiguration = result;
                        return;
                    }
                    result = new ConnectivityResult
                    {
                        ErrorCode = "Success",
                        Status = "Connected",
                        TestRunDateTime = DateTime.Now.ToString(),
                    };
                    NetworkConnectivityTest.SMTPConfiguration = result;
                }
            }
            catch (Exception)
            {
                // Socket errors, DNS failures and reply-parsing failures all end up here as
                // SmtpError.
                result = new ConnectivityResult
                {
                    ErrorCode = "SmtpError",
                    Status = "Error",
                    TestRunDateTime = DateTime.Now.ToString(),
                };
                NetworkConnectivityTest.SMTPConfiguration = result;
            }
        }

        /// <summary>
        /// Checks the server in one of two ways. When justPingServer is true it fetches the service
        /// URL with ?wsdl over HTTP. When it is false it runs a full communication round through
        /// TestCommunications.
        /// </summary>
        public void SupportAssistServerValidation(bool justPingServer)
        {
            //initiliaze in progress

            ConnectivityResult result = new ConnectivityResult
            {
                Status = "In Progress",
                TestRunDateTime = DateTime.Now.ToString()
            };
            NetworkConnectivityTest.SupportAssistServer = result;
            try
            {
                if (justPingServer)
                {
                    // Appending ?wsdl makes this a plain GET against the service URL; the response
                    // body is discarded.
                    string url = this.settings.PhoneHomeURL + "?wsdl";
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                    request.Timeout = timeout;
                    using (HttpWebResponse res = (HttpWebResponse)request.GetResponse()) { }
                    result = new ConnectivityResult
                        {
                            ErrorCode = "Success",
                            Status = "Connected",
                            TestRunDateTime = DateTime.Now.ToString(),
                        };
                }
                else
                {
                    // A false return from TestCommunications gives ConnectFailure. An exception
                    // thrown from it falls through to the handlers below.
                    result = TestCommunications() ? new ConnectivityResult
                    {
                        ErrorCode = "Success",
                        Status = "Connected",
                        TestRunDateTime = DateTime.Now.ToString()
                    }
                    : new ConnectivityResult
                    {
                        ErrorCode = "ConnectFailure",
                        Status = "Error",
                        TestRunDateTime = DateTime.Now.ToString()
                    };
                }                
                // This single assignment publishes the result of whichever branch ran.
                NetworkConnectivityTest.SupportAssistServer = result;
            }
            catch (WebException ex)
            {
                result = new ConnectivityResult
                {
                    ErrorCode = GetNetworkValidationErrorCode(ex.Status.ToString(), "ConnectFailure"),
                    Status = "Error",
                    TestRunDateTime = DateTime.Now.ToString()
                };
                NetworkConnectivityTest.SupportAssistServer = result;
            }
            catch (Exception)
            {
                result = new ConnectivityResult
                {
                    ErrorCode = "ConnectFailure",
                    Status = "Error",
                    TestRunDateTime = DateTime.Now.ToString()
                };
                NetworkConnectivityTest.SupportAssistServer = result;
            }
        }

        /// <summary>
        /// Delegates to the AlertManager singleton and rethrows any exception, so the caller must
        /// handle failures; the server check does this.
        /// </summary>
        public bool TestCommunications()
        {
            try
            {
                AlertManager alertManager = AlertManager.Instance;                
                return alertManager.TestCommunications();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Checks the configured user name and password through the connector and requires the
        /// admin role. Admin gives Success, and any other user type gives RestUserNonAdmin.
        /// </summary>
        public void ValidateSystemCredentials()
        {
            ConnectivityResult result = new ConnectivityResult
            {
                Status = "In Progress",
                TestRunDateTime = DateTime.Now.ToString()
            };

            NetworkConnectivityTest.CredentialCheckRESTAPI = result;
            try
            {
                IConnector phoneHomeConnector = ConsoleConnector.Connector;
                SystemCredentialUserType userType = phoneHomeConnector.GetSystemCredentialUserType(ApplicationSettings.UserName, ApplicationSettings.Password);

                result = userType == SystemCredentialUserType.Admin ?
                    new ConnectivityResult
                    {
                        ErrorCode = "Success",
                        Status = "Connected",
                        TestRunDateTime = DateTime.Now.ToString()
                    } :
                    new ConnectivityResult
                    {
                        ErrorCode = "RestUserNonAdmin",
                        Status = "Error",
                        TestRunDateTime = DateTime.Now.ToString()
                    };

                NetworkConnectivityTest.CredentialCheckRESTAPI = result;
            }
            catch(Exception ex)
            {
                // A 401 reply means the credentials were rejected and gives RestUserUnauthorised.
                // Any other web failure, including one with no reply, gives RestError, as does any
                // non-web exception. These two codes are the ones
                // UpdateRestErrorLastNotificationValue recognises.
                if (ex is WebException)
                {
                    WebException webEx = ex as WebException;
                    HttpWebResponse webResponse = webEx.Response as HttpWebResponse;
                    result = webResponse != null && webResponse.StatusCode == HttpStatusCode.Unauthorized ?
                        new ConnectivityResult
                        {
                            ErrorCode = "RestUserUnauthorised",
                            Status = "Error",
                            TestRunDateTime = DateTime.Now.ToString()
                        } :
                        new ConnectivityResult
                        {
                            ErrorCode = "RestError",
                            Status = "Error",
                            TestRunDateTime = DateTime.Now.ToString()
                        };
                }
                else 
                {
                    result = new ConnectivityResult
                    {
                        ErrorCode = "RestError",
                        Status = "Error",
                        TestRunDateTime = DateTime.Now.ToString()
                    };
                }

                NetworkConnectivityTest.CredentialCheckRESTAPI = result;
            }
        }

        /// <summary>
        /// Returns the persisted results with each TestRunDateTime re-rendered for the UI culture.
        /// DateTime.TryParse reads the stored text with the current culture, and a value that does
        /// not parse is replaced by an empty string.
        /// </summary>
        public List<ConnectivityResult> GetNetworkValidationTestResults()
        {
            List<ConnectivityResult> testResults = PersistenceManager.GetInstance().Get<ConnectivityResult>();
            DateTime time = new DateTime();
            // UILanguage is converted to an integer culture identifier for the CultureInfo
            // constructor.
            CultureInfo uiCI = new CultureInfo(Convert.ToInt32(Settings.GetInstance().UILanguage)); 
            foreach (ConnectivityResult connectivityResult in testResults)
            {                
                connectivityResult.TestRunDateTime = DateTime.TryParse(connectivityResult.TestRunDateTime, out time) ? time.ToString(uiCI.GetCultureForDateFormatting()) : string.Empty;
            }
            return testResults;
        }

        /// <summary>
        /// Returns true only when no persisted result has Status "Error". "In Progress" entries and
        /// an empty list both count as success. For example, statuses Connected, In Progress and
        /// Connected give true.
        /// </summary>
        public bool IsNetworkTestSuccessful()
        {
            List<ConnectivityResult> networkTestResults = PersistenceManager.GetInstance().Get<ConnectivityResult>();
            int errorCount = networkTestResults.FindAll(result => result.Status == "Error").Count;
            return errorCount == 0;
        }
        #endregion
        #region Private Methods
        /// <summary>
        /// Encodes the command as ASCII, which is enough for plain SMTP commands, and sends it.
        /// </summary>
        private static void SendData(Socket socket, string data)
        {
            byte[] msg = Encoding.ASCII.GetBytes(data);
            socket.Send(msg, 0, msg.Length, SocketFlags.None);
        }

        /// <summary>
        /// Polls once a second, up to 20 times (about 20 seconds), for any data to arrive. It then
        /// reads what is available and compares the first three characters, parsed as an integer,
        /// with expectedCode. For example, the reply "220 mail ready" parses to 220.
        /// </summary>
        private static bool CheckResponse(Socket socket, int expectedCode)
        {
            int i;
            for (i = 0; 20 > i && 0 == socket.Available; i++)
            {
                Thread.Sleep(1000);
            }

            // Nothing arrived within the polling window, so the reply is treated as failed.
            if (0 == socket.Available)
            {
                return false;
            }

            Byte[] receiveBytes = new Byte[1024];
            socket.Receive(receiveBytes, 0, socket.Available, SocketFlags.None);

            String strReceiveData = Encoding.ASCII.GetString(receiveBytes);
            // A non-numeric reply prefix throws FormatException, which the SMTP check catches and
            // records as SmtpError.
            int n32RetCode = Convert.ToInt32(strReceiveData.Substring(0, 3));
            if (n32RetCode == expectedCode)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Maps a WebExceptionStatus name to a stored error code. The seven listed statuses are
        /// kept as they are, and any other becomes defaultErrorCode. For example, "Timeout" stays
        /// "Timeout", while "ProtocolError" with the default gives "UnknownError".
        /// </summary>
        private static string GetNetworkValidationErrorCode(string webExStatus, string defaultErrorCode = "UnknownError")
        {
            string errorCode;
            switch (webExStatus)
            {
                case "ConnectFailure":
                case "NameResolutionFailure":
                case "ProxyNameResolutionFailure":
                case "SecureChannelFailure":
                case "Timeout":
                case "TrustFailure":
                case "UnknownError":
                    errorCode = webExStatus;
                    break;
                default:
                    errorCode = defaultErrorCode;
                    break;
            }

            return errorCode;
        }
        #endregion
    }
}
