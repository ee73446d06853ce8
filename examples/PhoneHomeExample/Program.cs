// Runs each job of PhoneHomeCapability on the data of SupportAssist_Data.xml, against the stand-ins of stubs/
// (see README), and prints what each returns.
using System;
using System.Linq;
using PhoneHomeCapability;
using PhoneHomeCapability.DataContracts;
using Torritix.Services.Ph.Ome.Persistence;
using Torritix.Services.PHome.Common;
using Torritix.Services.PHome.Objects.Persistable;

// GetInstance loads the data file on its first call and returns the same store from then on, so
// records updated through it later in this run show up in the reads below.
PersistenceManager pm = PersistenceManager.GetInstance();

// the host's part: test each device handed on with the credential and address that the library picks
DeviceValidation.InvokeValidationTestListner = devices =>
{
    foreach (DeviceValidationProperty device in devices)
    {
        // GetAssetForServiceTag gives null when no asset in the store has the device's service
        // tag, and DetermineCredential then receives that null.
        DeviceValidation.DetermineCredential(device, pm.GetAssetForServiceTag(device.ServiceTag));
        DeviceValidation.GetIpAddressForDevice(device);
        Console.WriteLine($"  {device.ServiceTag} ({device.DeviceType}, {device.RequestInitiatedFrom}): user {device.DeviceUserName}, " +
            $"enable password or community string {device.EnablePwdOrCommunityString}, address {device.DeviceIp}, status was '{device.PreviousDiagStatus}'");
    }
};

Console.WriteLine("ValidateDefaultCredential(IDrac7):");
DeviceValidation.Instance.ValidateDefaultCredential(new DiagnosticCredentials { CredentialType = CredentialType.IDrac7 });
Console.WriteLine("ValidateIndividualCredential(EQL0001):");
DeviceValidation.Instance.ValidateIndividualCredential(new DiagnosticCredentials { CredentialType = CredentialType.EqualLogic }, "EQL0001");
Console.WriteLine("ValidateNewAddedDevices(the devices of group 2):");
DeviceValidation.Instance.ValidateNewAddedDevices(pm.GetAssetsForGroup("2"));
// Reads the assets back from the store to show the diagnostic status each one holds after the
// three validations above.
Console.WriteLine("Diagnostic status now: " + string.Join(", ", pm.Get<Asset>().Select(a => a.AssetOverview.ServiceTag + " " + a.AssetOverview.DiagnosticStatus)));

Console.WriteLine("GetAssetsListPerGroup:");
foreach (DeviceGrouping.GroupAssetsInfo group in new DeviceGrouping().GetAssetsListPerGroup())
{
    Console.WriteLine($"  {group.GroupId} {group.GroupName}: {string.Join(", ", group.AssetsIntheGroup.Select(a => a.AssetOverview.ServiceTag))}; " +
        $"primary contact '{group.GroupPrimaryContacEmail}', alternate contact '{group.GroupSecondaryContacEmail}'");
}

// All the tests run on this one instance before their results are read back below, with
// SupportAssistServerValidation run once with true and once with false.
NetworkValidation validation = new NetworkValidation();
validation.FtpValidation();
validation.InternetConnectivityValidation();
validation.UploadServerValidation();
validation.SmtpValidation();
validation.SupportAssistServerValidation(true);
validation.SupportAssistServerValidation(false);
validation.ValidateSystemCredentials();
Console.WriteLine("TestCommunications: " + validation.TestCommunications());
Console.WriteLine("GetNetworkValidationTestResults:");
foreach (ConnectivityResult result in validation.GetNetworkValidationTestResults())
{
    Console.WriteLine($"  {result.ConnectivityTestName}: {result.Status} {result.ErrorCode} at {result.TestRunDateTime}");
}

Console.WriteLine("IsNetworkTestSuccessful: " + validation.IsNetworkTestSuccessful());

// RestConnector sends ApplicationSettings.Password with its device look-ups, so from here on those
// look-ups also carry the wrong password.
ApplicationSettings.Password = "not-the-password";
validation.ValidateSystemCredentials();
Console.WriteLine("ValidateSystemCredentials with a wrong password: " + pm.Get<ConnectivityResult>().Single(r => r.ConnectivityTestName == "CredentialCheckRESTAPI").ErrorCode);
Console.WriteLine("GetRestErrorList (each error once a day):");
foreach (ConnectivityResult error in new RestWebServiceErrorManagaer().GetRestErrorList())
{
    Console.WriteLine($"  {error.ConnectivityTestName}: {error.ErrorCode} at {error.TestRunDateTime}");
}
