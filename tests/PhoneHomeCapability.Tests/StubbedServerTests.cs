using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Torritix.Services.Ph.Ome.Persistence;
using Torritix.Services.PHome.Common;
using Torritix.Services.PHome.Objects.Persistable;
using Xunit;

namespace PhoneHomeCapability.Tests
{
    public class StubbedServerTests : IClassFixture<StubsFixture>
    {
        private readonly NetworkValidation validation = new NetworkValidation();

        public StubbedServerTests(StubsFixture stubs)
        {
            stubs.PointSettingsAtStubs();
        }

        private static (string, string) Stored(string testName)
        {
            // Single expects exactly one stored result per test name. Throws if the check stored
            // none or if results pile up.
            ConnectivityResult result = PersistenceManager.GetInstance().Get<ConnectivityResult>().Single(r => r.ConnectivityTestName == testName);
            return (result.ErrorCode, result.Status);
        }

        [Theory]
        [InlineData("FtpValidation", "DellFTPSite")]
        [InlineData("InternetConnectivityValidation", "InternetConnectivity")]
        [InlineData("UploadServerValidation", "UploadFileServer")]
        [InlineData("SmtpValidation", "SMTPConfiguration")]
        public void NetworkTestStoresConnected(string networkTest, string testName)
        {
            // GetMethod finds only public methods, and the null argument list means each check
            // takes no parameters.
            typeof(NetworkValidation).GetMethod(networkTest).Invoke(validation, null);

            Assert.Equal(("Success", "Connected"), Stored(testName));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void SupportAssistServerValidationReachesTheServer(bool justPingServer)
        {
            validation.SupportAssistServerValidation(justPingServer);

            Assert.Equal(("Success", "Connected"), Stored("SupportAssistServer"));
        }

        [Fact]
        public void ClosedPortStoresAnError()
        {
            // Points the FTP URL at a released port, so the connection is refused.
            TestConfig.Set("FtpUrl", "http://127.0.0.1:" + TestConfig.FreePort() + "/ftp");

            validation.FtpValidation();

            // .NET reports a refused connection as WebExceptionStatus.UnknownError, which the test stores as it is
            Assert.Equal(("UnknownError", "Error"), Stored("DellFTPSite"));
        }

        [Fact]
        public void UploadServerAnsweringServerErrorIsAnError()
        {
            // Port 0 lets the system choose the port. The task reads at least one byte of the
            // request, answers 500 and closes, yet a ConnectFailure error is expected. The accept
            // task is not awaited; the listener is stopped after the check.
            TcpListener server = new TcpListener(IPAddress.Loopback, 0);
            server.Start();
            Task.Run(() =>
            {
                using (TcpClient client = server.AcceptTcpClient())
                {
                    client.GetStream().ReadAtLeast(new byte[4096], 1);
                    client.GetStream().Write(Encoding.ASCII.GetBytes("HTTP/1.1 500 Internal Server Error\r\nContent-Length: 0\r\nConnection: close\r\n\r\n"));
                }
            });
            TestConfig.Set("UploadServerUrl", "http://127.0.0.1:" + ((IPEndPoint)server.LocalEndpoint).Port + "/upload");

            validation.UploadServerValidation();
            server.Stop();

            Assert.Equal(("ConnectFailure", "Error"), Stored("UploadFileServer"));
        }

        [Fact]
        public void SmtpWithoutPortIsNotConfigured()
        {
            // The constructor sets the port back for the next test.
            ApplicationSettings.SmtpPortNumber = null;

            validation.SmtpValidation();

            Assert.Equal(("SmtpNotConfigured", "Error"), Stored("SMTPConfiguration"));
        }

        [Theory]
        [InlineData("admin", "admin-pw", "Success")]
        [InlineData("viewer", "viewer-pw", "RestUserNonAdmin")]
        [InlineData("admin", "wrong", "RestUserUnauthorised")]
        public void ValidateSystemCredentialsTellsTheAccountsRole(string userName, string password, string errorCode)
        {
            ApplicationSettings.UserName = userName;
            ApplicationSettings.Password = password;

            validation.ValidateSystemCredentials();

            Assert.Equal(errorCode, Stored("CredentialCheckRESTAPI").Item1);
        }

        [Fact]
        public void UnauthorisedConsoleAccountIsListedAsRestError()
        {
            // Clears any earlier notification record so this error is listed.
            System.IO.File.Delete(TestConfig.RestErrorFile);
            ApplicationSettings.Password = "wrong";

            validation.ValidateSystemCredentials();

            ConnectivityResult error = Assert.Single(new RestWebServiceErrorManagaer().GetRestErrorList());
            Assert.Equal("RestUserUnauthorised", error.ErrorCode);
        }

        [Fact]
        public void GetIpAddressForDeviceAsksTheConsole()
        {
            string Address(string deviceId, string deviceType)
            {
                DeviceValidationProperty device = new DeviceValidationProperty { DeviceId = deviceId, DeviceType = deviceType, DeviceHostName = "host-" + deviceId };
                DeviceValidation.GetIpAddressForDevice(device);
                return device.DeviceIp;
            }

            Assert.Equal("127.0.0.10", Address("10", "IDrac7"));
            Assert.Equal("127.0.0.111", Address("11", "EqualLogic"));
            Assert.Equal("host-12", Address("12", "IDrac7"));
        }
    }
}
