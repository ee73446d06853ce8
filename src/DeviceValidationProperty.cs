/*
 * Holds the per-device values that DeviceValidation gathers before raising a validation test.
 * These are the identity and address fields, the diagnostics tool type, which request started the
 * check, the diagnostic status before it was overwritten, and the credential chosen for the
 * device.
 */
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
    public class DeviceValidationProperty
    {
        public string DeviceId { get; set; }
        public string DeviceIp { get; set; }
        public string DeviceHostName { get; set; }
        public string ServiceTag { get; set; }
        public string DeviceType { get; set; }
        public string DeviceUserName { get; set; }
        public string DevicePassword { get; set; }
        /// <summary>
        /// Holds a single device property value, taken from the asset, the group mapping or the
        /// device model, whichever supplied the credential.
        /// </summary>
        public string EnablePwdOrCommunityString { get; set; }
        public string ToolType { get; set; }
        public RequestInitiator RequestInitiatedFrom { get; set; }
        public string PreviousDiagStatus { get; set; }
        public Credential Credential { get; set; }
    }
}
