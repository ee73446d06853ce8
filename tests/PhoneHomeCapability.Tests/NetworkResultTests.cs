/*
 * Tests how NetworkValidation reports results without reaching any server. Results are written
 * straight into the static properties of NetworkConnectivityTest and then read back through the
 * validation. For the REST-error cases, the console URL is pointed at a port with nothing
 * listening. The deleted RestErrorFile would otherwise hold a notice from an earlier run that
 * suppresses the error.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Torritix.Services.Ph.Ome.Persistence.Classes;
using Torritix.Services.PHome.Objects.Persistable;
using Xunit;

namespace PhoneHomeCapability.Tests
{
    public class NetworkResultTests
    {
        private readonly NetworkValidation validation = new NetworkValidation();

        [Fact]
        public void ResultsKeepTheLatestOfEachTestWithDatesInTheUiCulture()
        {
            DateTime runAt = new DateTime(2026, 3, 4, 17, 6, 7);
            // The same property is assigned twice, and only the later, connected result is
            // expected back.
            NetworkConnectivityTest.DellFTPSite = new ConnectivityResult { Status = "In Progress", TestRunDateTime = runAt.AddHours(-1).ToString() };
            NetworkConnectivityTest.DellFTPSite = new ConnectivityResult { ErrorCode = "Success", Status = "Connected", TestRunDateTime = runAt.ToString() };

            ConnectivityResult ftp = Assert.Single(validation.GetNetworkValidationTestResults(), r => r.ConnectivityTestName == "DellFTPSite");

            Assert.Equal("Connected", ftp.Status);
            // The stored time is text in the current culture, and the result is expected in de-DE
            // formatting. The time must therefore be parsed and reformatted on the way out.
            Assert.Equal(runAt.ToString(new CultureInfo("de-DE")), ftp.TestRunDateTime);
        }

        [Fact]
        public void NetworkTestSucceedsOnlyWhileNoStoredResultIsAnError()
        {
            // SetValue with a null target works only on static properties. Every public property
            // is expected to hold a ConnectivityResult, or the assignment throws.
            foreach (var test in typeof(NetworkConnectivityTest).GetProperties())
            {
                test.SetValue(null, new ConnectivityResult { ErrorCode = "Success", Status = "Connected" });
            }

            Assert.True(validation.IsNetworkTestSuccessful());
            NetworkConnectivityTest.SMTPConfiguration = new ConnectivityResult { ErrorCode = "SmtpError", Status = "Error" };
            Assert.False(validation.IsNetworkTestSuccessful());
        }

        private static void FailConsoleCall()
        {
            // Removes the record of the last notification so the new error is listed.
            File.Delete(TestConfig.RestErrorFile);
            // FreePort has already released the port, so the REST call finds nothing listening and
            // fails.
            TestConfig.Set("ConsoleRestUrl", "http://127.0.0.1:" + TestConfig.FreePort() + "/console");
            new NetworkValidation().ValidateSystemCredentials();
        }

        [Fact]
        public void RestErrorIsListedOnceThenNotAgainWithinADay()
        {
            FailConsoleCall();

            // The first listing is expected to return the console error, and the second is
            // expected to return nothing.
            ConnectivityResult error = Assert.Single(new RestWebServiceErrorManagaer().GetRestErrorList());
            Assert.Equal(("OpenManage_Essentials_Service", "RestError"), (error.ConnectivityTestName, error.ErrorCode));
            Assert.Empty(new RestWebServiceErrorManagaer().GetRestErrorList());
        }

        [Fact]
        public void UpdatedNotificationHoldsTheRestErrorBack()
        {
            FailConsoleCall();

            // Only ErrorCode is set on the result passed in, which is expected to be enough to
            // suppress the listing.
            new RestWebServiceErrorManagaer().UpdateRestErrorLastNotificationValue(new List<ConnectivityResult> { new ConnectivityResult { ErrorCode = "RestError" } });

            Assert.Empty(new RestWebServiceErrorManagaer().GetRestErrorList());
        }
    }
}
