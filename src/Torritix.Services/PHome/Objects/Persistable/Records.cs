namespace Torritix.Services.PHome.Objects.Persistable
{
    /// <summary>
    /// Result of one network connectivity test
    /// </summary>
    public class ConnectivityResult
    {
        public string ConnectivityTestName { get; set; }
        public string ErrorCode { get; set; }
        public string Status { get; set; }
        public string TestRunDateTime { get; set; }
    }

    /// <summary>
    /// A device of the console, with its model, own credential and group
    /// </summary>
    public class Asset
    {
        public AssetOverview AssetOverview { get; set; }
        public DeviceModel DeviceModel { get; set; }
        public Credential Credentials { get; set; }
        public long GroupId { get; set; }
    }

    public class AssetOverview
    {
        public string DeviceId { get; set; }
        public string ServiceTag { get; set; }
        public string IPAddress { get; set; }
        public string DiagsToolType { get; set; }
        public string DiagnosticStatus { get; set; }
    }

    /// <summary>
    /// Device model (a CredentialType name) with its default credential
    /// </summary>
    public class DeviceModel
    {
        public string Name { get; set; }
        public Credential Credentials { get; set; }
    }

    public class Credential
    {
        public string UserName { get; set; }
        public string Password { get; set; }
    }

    public class GroupInformation
    {
        public long GroupId { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// Credential of a group for one device model
    /// </summary>
    public class GroupCredentialMapper
    {
        public long GroupId { get; set; }
        public string DeviceModelName { get; set; }
        public Credential Credential { get; set; }
        public DeviceProperties DeviceProperty { get; set; }
    }

    /// <summary>
    /// Enable password or community string of a device (Owner: its service tag) or of a device model (Owner: the model name)
    /// </summary>
    public class DeviceProperties
    {
        public string Owner { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }
    }

    public class CollectionToolErrorCode
    {
        public string ErrorCode { get; set; }
        public string ErrorSource { get; set; }
    }
}
