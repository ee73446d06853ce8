namespace PhoneHomeCapability.DataContracts
{
    using System.Runtime.Serialization;
    using Torritix.Services.PHome.Setting;

    /// <summary>
    /// Credential Type
    /// </summary>
    [DataContract]
    public enum CredentialType
    {
        /// <summary>
        /// Windows Credential Type
        /// </summary>
        [EnumMember]
        Windows = 0,

        /// <summary>
        /// Linux Credential Type
        /// </summary>
        [EnumMember]
        Linux = 1,

        /// <summary>
        /// VM Credential Type
        /// </summary>
        [EnumMember]
        VM = 2,

        /// <summary>
        /// Networking Credential Type
        /// </summary>
        [EnumMember]
        DellNetworking = 3,

        /// <summary>
        /// iDRAC Credential Type
        /// </summary>
        [EnumMember]
        IDrac7 = 4,

        /// <summary>
        /// Equallogic Credential Type
        /// </summary>
        [EnumMember]
        EqualLogic = 5,

        /// <summary>
        /// MDSeries Credential Type
        /// </summary>
        [EnumMember]
        MDSeries = 6,

        /// <summary>
        /// CMC Credential Type
        /// </summary>
        [EnumMember]
        CMC = 7,

        /// <summary>
        /// NAS Appliance Credential Type
        /// </summary>
        [EnumMember]
        NASAppliance = 8,

        /// <summary>
        /// Compellent Credential Type
        /// </summary>
        [EnumMember]
        Compellent = 9
    }
}
