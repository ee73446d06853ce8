/*
 * Turns credential changes and newly added assets into batches of DeviceValidationProperty entries
 * and passes each batch to the delegate stored in InvokeValidationTestListner. For each device it
 * records the current diagnostic status and, when CheckStatusCodeToOverride approves, replaces it
 * with SA_107 and persists that before the batch is raised. DetermineCredential picks an asset,
 * group or device-model credential for a device. GetIpAddressForDevice resolves an address through
 * the console connector, falling back to the stored host-name field. The listener has to be
 * assigned before any Validate method runs, since each one invokes it directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.Services.Ph.Ome.ConnectorManager;
using Torritix.Services.Ph.Ome.Persistence;
using Torritix.Services.PHome.Objects.Persistable;
using Torritix.Services.PHome.Objects;
using Torritix.Services.PHome.Setting;
using Torritix.Services.PHome.ETorritixAPIManager;
using PhoneHomeCapability;
using PhoneHomeCapability.DataContracts;


namespace PhoneHomeCapability
{
    public class DeviceValidation
    {
        /// <summary>
        /// Created once during type initialisation; the private constructor prevents other
        /// instances, so Instance always returns this object.
        /// </summary>
        private static readonly DeviceValidation instance = new DeviceValidation();
        /// <summary>
        /// Shared by the instance and static methods for asset, group and status reads and writes.
        /// </summary>
        private static PersistenceManager pm = PersistenceManager.GetInstance();
        private static readonly PHomeEncryption _dataProtection = PHomeEncryption.getInstance(Settings.DATA01, null);
        public delegate void InvokeValidationTest(List<DeviceValidationProperty> devices);
        /// <summary>
        /// Callers subscribe by assigning this static field; each Validate method invokes it once
        /// with the whole batch, even an empty one.
        /// </summary>
        public static InvokeValidationTest InvokeValidationTestListner;

        private DeviceValidation()
        {

        }

        public static DeviceValidation Instance
        {
            get
            {
                return instance;
            }
        }

        /// <summary>
        /// To handle credential change from Default Cedential Screen
        /// </summary>
        /// <param name="credential"></param>
        public void ValidateDefaultCredential(DiagnosticCredentials credential)
        {
            // The lookup key is the CredentialType enum name as text, matched against device
            // models.
            IList<Asset> assetsForDeviceModel = pm.GetAssetsForDeviceModel(credential.CredentialType.ToString());

            var devices = new List<DeviceValidationProperty>();
            foreach (Asset device in assetsForDeviceModel)
            {
                // Assets without a service tag are skipped and never reach the listener.
                if (!string.IsNullOrEmpty(device.AssetOverview.ServiceTag))
                {
                    // The stored IP address goes into DeviceHostName; DeviceIp is left unset here,
                    // and GetIpAddressForDevice falls back to this value when it resolves one.
                    DeviceValidationProperty devicePair = new DeviceValidationProperty
                    {
                        DeviceId = device.AssetOverview.DeviceId,
                        DeviceHostName = device.AssetOverview.IPAddress,
                        ServiceTag = device.AssetOverview.ServiceTag,
                        DeviceType = device.DeviceModel.Name,
                        ToolType = device.AssetOverview.DiagsToolType,
                        RequestInitiatedFrom = RequestInitiator.Default
                    };
                    devices.Add(devicePair);
                    // The old status is captured before the override below, so the listener sees
                    // what the device showed before this request.
                    devicePair.PreviousDiagStatus = device.AssetOverview.DiagnosticStatus;
                    // When the status qualifies, it becomes SA_107 and is written back at once,
                    // one update per device, before the listener is invoked.
                    if (CheckStatusCodeToOverride(device.AssetOverview.DiagnosticStatus))
                    {
                        device.AssetOverview.DiagnosticStatus = ProgressDetail.SA_107.ToString();
                        pm.Update<AssetOverview>(device.AssetOverview);
                    }

                }
            }
            InvokeValidationTestListner(devices);
        }

         public void ValidateIndividualCredential(DiagnosticCredentials credential, string serviceTag)
         {
             // An empty or null tag returns without building a batch or calling the listener.
             if (string.IsNullOrEmpty(serviceTag))
             {
                 return;
             }

             var device = pm.GetAssetForServiceTag(serviceTag);
             var devices = new List<DeviceValidationProperty>();
            // The service tag comes from the argument rather than the asset's stored value.
            DeviceValidationProperty devicePair = new DeviceValidationProperty()
            {
                 DeviceId = device.AssetOverview.DeviceId,
                 DeviceHostName = device.AssetOverview.IPAddress,
                 ServiceTag = serviceTag,
                 DeviceType = device.DeviceModel.Name,
                ToolType = device.AssetOverview.DiagsToolType,
                RequestInitiatedFrom = RequestInitiator.Individual
            };
            devicePair.PreviousDiagStatus = device.AssetOverview.DiagnosticStatus;
            if (CheckStatusCodeToOverride(device.AssetOverview.DiagnosticStatus))
            {
                device.AssetOverview.DiagnosticStatus = ProgressDetail.SA_107.ToString();
                pm.Update<AssetOverview>(device.AssetOverview);
            }
             // The entry is added after the status update, so the listener gets a one-element
             // list.
             devices.Add(devicePair); 
             InvokeValidationTestListner(devices);
         }

         /// <summary>
         /// To handle adding of new assets
         /// </summary>
         /// <param name="assets"></param>
         public void ValidateNewAddedDevices(List<Asset> assets)
         {
             // Same flow as ValidateDefaultCredential, but over the given asset list and marked
             // RequestInitiator.DiscoverDevice.
             var devices = new List<DeviceValidationProperty>();
             foreach (Asset device in assets)
             {
                 if (!string.IsNullOrEmpty(device.AssetOverview.ServiceTag))
                 {
                     DeviceValidationProperty devicePair = new DeviceValidationProperty()
                     {
                         DeviceId = device.AssetOverview.DeviceId,
                         DeviceHostName = device.AssetOverview.IPAddress,
                         ServiceTag = device.AssetOverview.ServiceTag,
                         DeviceType = device.DeviceModel.Name,
                         ToolType = device.AssetOverview.DiagsToolType,
                         RequestInitiatedFrom = RequestInitiator.DiscoverDevice
                     };
                     devices.Add(devicePair);
                     devicePair.PreviousDiagStatus = device.AssetOverview.DiagnosticStatus;
                     if (CheckStatusCodeToOverride(device.AssetOverview.DiagnosticStatus))
                     {
                         device.AssetOverview.DiagnosticStatus = ProgressDetail.SA_107.ToString();
                         pm.Update<AssetOverview>(device.AssetOverview);
                     }
                 }
             }
             InvokeValidationTestListner(devices);
         }

         /// <summary>
         /// Decides whether a previous diagnostic status may be replaced. Null or empty returns
         /// true; Troubleshooting_Uploaded, SA_102 or SA_103 return false. For example "L2000_499"
         /// returns true from the list, and any other code returns true when no error-code record
         /// exists or its ErrorSource is "DSA", otherwise false.
         /// </summary>
         public static bool CheckStatusCodeToOverride(string prevCode)
         {
             if (string.IsNullOrEmpty(prevCode))
             {
                 return true;
             }
             if (prevCode == ProgressDetail.Troubleshooting_Uploaded.ToString()
                 || prevCode == ProgressDetail.SA_102.ToString()
                 || prevCode == ProgressDetail.SA_103.ToString())
             {
                 return false;
             }
             List<string> lstOverridingCodes = new List<string> { "D1000_6", "D1000_5", "D1000_2", "L2000_199", "L2000_499", "L2000_805", "L2000_-1" };
             // The lookup runs even for codes already in the list, so every code that passes the
             // exclusions costs one persistence call.
             CollectionToolErrorCode errorCode = PersistenceManager.GetInstance().GetCollectionValidationStatus(prevCode);

             return lstOverridingCodes.Contains(prevCode) || errorCode == null || errorCode.ErrorSource == "DSA";
         }


         /// <summary>
         /// Fills user name, password, enable password or community string, and the credential
         /// object, trying the asset's credentials first, then the group's credentials for this
         /// device model, then the device model's own. If none applies, the fields keep their
         /// previous values.
         /// </summary>
         public static void DetermineCredential(DeviceValidationProperty deviceProperty, Asset device)
         {
             //get the credential for the group 
             GroupInformation groupInfo = pm.GetGroupForAsset(device);
             // The group credentials are fetched before the asset check, so this lookup runs even
             // when the asset credential is used.
             GroupCredentialMapper GroupCredentials = pm.GetGroupCredentailsByDeviceModel(Convert.ToString(groupInfo.GroupId), device.DeviceModel.Name);

             //use the asset credential if present
             if (device.Credentials != null)
             {
                 deviceProperty.DeviceUserName = device.Credentials.UserName;
                 deviceProperty.DevicePassword = device.Credentials.Password;
                 // The extra value comes from the asset property lookup with a null second
                 // argument; a missing property leaves it null.
                 DeviceProperties assetProperty = pm.GetAssetProperty(device, null);
                 deviceProperty.EnablePwdOrCommunityString = assetProperty != null ? assetProperty.Value : null;
                 deviceProperty.Credential = device.Credentials;
                 return;
             }

             //use group credential if asset credential is not present
             if (GroupCredentials != null && GroupCredentials.Credential != null && !string.IsNullOrEmpty(GroupCredentials.Credential.UserName))
             {
                 deviceProperty.DeviceUserName = GroupCredentials.Credential.UserName;
                 deviceProperty.DevicePassword = GroupCredentials.Credential.Password;
                 deviceProperty.EnablePwdOrCommunityString = GroupCredentials.DeviceProperty != null ? GroupCredentials.DeviceProperty.Value : null;
                 deviceProperty.Credential = GroupCredentials.Credential;
                 return;
             }

             //use default credential
             if (device.DeviceModel.Credentials != null)
             {
                 deviceProperty.DeviceUserName = device.DeviceModel.Credentials.UserName;
                 deviceProperty.DevicePassword = device.DeviceModel.Credentials.Password;
                 DeviceProperties deviceModelProperty = pm.GetDeviceModelProperty(device.DeviceModel, null);
                 deviceProperty.EnablePwdOrCommunityString = deviceModelProperty != null ? deviceModelProperty.Value : null;
                 deviceProperty.Credential = device.DeviceModel.Credentials;
             }
         }


         /// <summary>
         /// Resolves DeviceIp in order. Device types containing EQUALLOGIC in any case first try
         /// the connector's pingable EQL address, then the connector's general address if that is
         /// empty, then DeviceHostName if still empty. With no connector, an existing DeviceIp is
         /// kept and only an empty one is replaced by DeviceHostName.
         /// </summary>
         public static void GetIpAddressForDevice(DeviceValidationProperty deviceProperty)
         {
             IConnector connector = ConsoleConnector.Connector;
             if (connector != null)
             {
                 // Clearing first keeps an address from an earlier call from surviving when the
                 // connector lookups return nothing.
                 deviceProperty.DeviceIp = null;
                 if (deviceProperty.DeviceType.ToUpper().Contains("EQUALLOGIC"))
                 {
                     deviceProperty.DeviceIp = connector.GetPingableIPforEQL(deviceProperty.DeviceId);
                 }
                 if (string.IsNullOrEmpty(deviceProperty.DeviceIp))
                 {
                     deviceProperty.DeviceIp = connector.GetIpAddressForDevice(deviceProperty.DeviceId);
                 }
             }
             if (string.IsNullOrEmpty(deviceProperty.DeviceIp))
             {
                 deviceProperty.DeviceIp = deviceProperty.DeviceHostName;
             }
         }


    }
}
