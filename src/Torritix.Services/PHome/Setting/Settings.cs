using System.Collections.Concurrent;
using System.Configuration;

namespace Torritix.Services.PHome.Setting
{
    /// <summary>
    /// Service settings, read from the app settings
    /// </summary>
    public class Settings
    {
        /// <summary>
        /// Name of the key that PHomeEncryption is made with
        /// </summary>
        public const string DATA01 = "DATA01";

        private static readonly Settings instance = new Settings();

        public static Settings GetInstance()
        {
            return instance;
        }

        /// <summary>
        /// Web-service address of the SupportAssist server
        /// </summary>
        public string PhoneHomeURL => ConfigurationManager.AppSettings["PhoneHomeURL"];

        /// <summary>
        /// LCID of the UI language, such as "1033"
        /// </summary>
        public string UILanguage => ConfigurationManager.AppSettings["UILanguage"];
    }

    /// <summary>
    /// Data protection for one key
    /// </summary>
    public class PHomeEncryption
    {
        private static readonly ConcurrentDictionary<string, PHomeEncryption> instances = new ConcurrentDictionary<string, PHomeEncryption>();

        private PHomeEncryption()
        {
        }

        public static PHomeEncryption getInstance(string key, byte[] entropy)
        {
            return instances.GetOrAdd(key, k => new PHomeEncryption());
        }
    }
}
