using System.Runtime.Serialization;
using PhoneHomeCapability.DataContracts;


namespace PhoneHomeCapability.DataContracts
{
    /// <summary>
    /// Only fields marked DataMember are serialized. Field names form the wire contract, so
    /// renaming one breaks existing clients. With no Order set, the serializer writes the fields in
    /// alphabetical order, not declaration order.
    /// </summary>
    [DataContract]
    public class DiagnosticCredentials
    {
        /// <summary>
        /// Adding a field needs DataMember too, or it is silently dropped when the object crosses
        /// the service boundary.
        /// </summary>
        [DataMember]
        public CredentialType CredentialType;

        [DataMember]
        public string DeviceType;

        /// <summary>
        /// UserName of device
        /// </summary>
        [DataMember]
        public string UserName;

        /// <summary>
        /// Password of device
        /// </summary>
        [DataMember]
        public string Password;

        /// <summary>
        /// Flag indicate whether the password is modified
        /// </summary>
        [DataMember]
        public bool PasswordModified;

        /// <summary>
        /// Enable password which is normally applicable for powerconnect switches
        /// </summary>
        [DataMember]
        public string PowerConnectEnablePassword;

        /// <summary>
        /// Flag indicate whether the enable password of powerconnect switches is modified or not
        /// </summary>
        [DataMember]
        public bool PowerConnectEnablePasswordModified;

        /// <summary>
        /// Flag indicating whether log frequency modified or not
        /// </summary>
        [DataMember]
        public bool IsLogFrequencyModified;

        /// <summary>
        /// Cron string generated from schedule diagnostics screen.
        /// </summary>
        [DataMember]
        public string CronString;

        /// <summary>
        /// Community String of device
        /// </summary>
        [DataMember]
        public string CommunityString;

        /// <summary>
        /// Flag indicate whether the community string is modified
        /// </summary>
        [DataMember]
        public bool CommunityStringModified;

        [DataMember]
        public bool EnableScheduledDiags; 

        /// <summary>
        /// Flag indicating whether to show overwrite credential confirmation dialog while editing individual device 
        /// </summary>
        [DataMember]
        public bool ShowOverwriteConfirmation; 

        /// <summary>
        /// Flag indicating whether to remove existing overwritten device credential
        /// </summary>
        [DataMember]
        public bool RemoveCustomCredentials; 
    }
}
