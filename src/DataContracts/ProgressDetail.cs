namespace PhoneHomeCapability.DataContracts
{
    using System.Runtime.Serialization;
    using Torritix.Services.PHome.Setting;

    /// <summary>
    /// Progress Detail
    /// </summary>
    [DataContract]
    public enum ProgressDetail
    {
        /// <summary>
        /// SA_102
        /// </summary>
        [EnumMember]
        SA_102,

        /// <summary>
        /// SA_103
        /// </summary>
        [EnumMember]
        SA_103,

        /// <summary>
        /// SA_104
        /// </summary>
        [EnumMember]
        SA_104,

        /// <summary>
        /// Troubleshooting Started
        /// </summary>
        [EnumMember]
        Troubleshooting_Started,

        /// <summary>
        /// Troubleshooting Executed
        /// </summary>
        [EnumMember]
        Troubleshooting_Executed,

        /// <summary>
        /// Uploaded bundle to upload server
        /// </summary>
        [EnumMember]
        Troubleshooting_Uploaded,

        /// <summary>
        /// Diagnostics Install Progress
        /// </summary>
        [EnumMember]
        Diagnostics_Install_Progress,

        /// <summary>
        /// SA_105
        /// </summary>
        [EnumMember]
        SA_105,

        /// <summary>
        /// SA_106
        /// </summary>
        [EnumMember]
        SA_106,

        /// <summary>
        /// Device Configured
        /// </summary>
        [EnumMember]
        DeviceConfigured,

        /// <summary>
        /// Device Validation In Progress
        /// </summary>
        [EnumMember]
        DeviceValidationInProgress,

        /// <summary>
        /// SA_107 - No match is found in the warranty database
        /// </summary>
        [EnumMember]
        SA_107,

        /// <summary>
        /// SA_101  - Enabled registration of devices only
        /// </summary>
        [EnumMember]
        SA_101,

        /// <summary>
        /// SA_108 - Requested device supports diagnostics but there is no device in the system.
        /// </summary>
        [EnumMember]
        SA_108
    }
}
