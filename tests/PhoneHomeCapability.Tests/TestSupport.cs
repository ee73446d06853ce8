using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Net.Sockets;
using PhoneHomeStubs;
using Torritix.Services.PHome.Common;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PhoneHomeCapability.Tests
{
    internal static class TestConfig
    {
        /// <summary>
        /// The file sits in the machine-wide application-data folder, so every test run on the
        /// machine shares it.
        /// </summary>
        public static readonly string RestErrorFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "SupportAssist_RestError.xml");

        /// <summary>
        /// Sets an app setting of the test host, as the host's App.config would hold it
        /// </summary>
        public static void Set(string key, string value)
        {
            // Opens the running test host's own config file. Removing the key before adding it
            // keeps any old value from being combined with the new one.
            Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            config.AppSettings.Settings.Remove(key);
            config.AppSettings.Settings.Add(key, value);
            config.Save();
            // Makes the next read of AppSettings use the saved file. ApplicationSettings reads its
            // values only once, so the fixture sets those directly.
            ConfigurationManager.RefreshSection("appSettings");
        }

        public static int FreePort()
        {
            // The port is released before returning, so nothing listens on it until a caller binds
            // it.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }

    /// <summary>
    /// The stand-ins of stubs/, started once for a test class
    /// </summary>
    public sealed class StubsFixture : IDisposable
    {
        /// <summary>
        /// Device 10 has only Address, 11 has both addresses and 12 has neither. The admin account
        /// has role Admin and the viewer account has role User.
        /// </summary>
        private const string ConsoleData = @"<Console>
  <Device Id=""10"" Address=""127.0.0.10"" />
  <Device Id=""11"" Address=""127.0.0.11"" GroupAddress=""127.0.0.111"" />
  <Device Id=""12"" />
  <Account Name=""admin"" Password=""admin-pw"" Role=""Admin"" />
  <Account Name=""viewer"" Password=""viewer-pw"" Role=""User"" />
</Console>";

        private readonly int httpPort = TestConfig.FreePort();
        private readonly int smtpPort = TestConfig.FreePort();
        private readonly StubServers stubs;

        public StubsFixture()
        {
            // ConsoleRestService loads this file in the StubServers constructor, so it must be
            // written first.
            string dataFile = Path.Combine(AppContext.BaseDirectory, "console.xml");
            File.WriteAllText(dataFile, ConsoleData);
            stubs = new StubServers(httpPort, smtpPort, dataFile);
        }

        public void PointSettingsAtStubs()
        {
            // All URLs share one HTTP port and differ by path. The console REST service answers
            // under /console.
            string site = "http://127.0.0.1:" + httpPort;
            TestConfig.Set("InternetUrl", site + "/web");
            TestConfig.Set("FtpUrl", site + "/ftp");
            TestConfig.Set("UploadServerUrl", site + "/upload");
            TestConfig.Set("PhoneHomeURL", site + "/SupportAssist");
            TestConfig.Set("ConsoleRestUrl", site + "/console");
            ApplicationSettings.SmtpDomain = "127.0.0.1";
            ApplicationSettings.SmtpPortNumber = smtpPort.ToString();
            ApplicationSettings.UserName = "admin";
            ApplicationSettings.Password = "admin-pw";
        }

        public void Dispose()
        {
            stubs.Dispose();
        }
    }
}
