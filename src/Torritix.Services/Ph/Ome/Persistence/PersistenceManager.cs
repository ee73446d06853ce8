/*
 * Holds every record in memory in one list, loaded on first use from an XML data file and written
 * back whole on each Update. The lazy singleton reads the file only once, so later outside changes
 * to the file are not seen. Get returns a new list, but the records in it are the stored objects
 * themselves, so changing one and then calling Update saves the change. The lookups filter these
 * lists and give null or an empty list when nothing matches.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Torritix.Services.PHome.Objects;
using Torritix.Services.PHome.Objects.Persistable;
using Torritix.Services.PHome.Objects.Serviceable;

namespace Torritix.Services.Ph.Ome.Persistence
{
    /// <summary>
    /// Keeps every record of the service in one XML data file
    /// </summary>
    public class PersistenceManager
    {
        private static readonly Lazy<PersistenceManager> instance = new Lazy<PersistenceManager>(() => new PersistenceManager());
        private static readonly XmlSerializer serializer = new XmlSerializer(typeof(DataStore));
        private readonly object storeLock = new object();
        private readonly string dataFile;
        private readonly DataStore store;

        private PersistenceManager()
        {
            string file = ConfigurationManager.AppSettings["PersistenceFile"];
            // A relative PersistenceFile setting is resolved against the application folder; an
            // absolute one comes out of Path.Combine unchanged.
            dataFile = string.IsNullOrEmpty(file)
                ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "SupportAssist_Data.xml")
                : Path.Combine(AppContext.BaseDirectory, file);
            if (File.Exists(dataFile))
            {
                using (FileStream stream = File.OpenRead(dataFile))
                {
                    // A file that does not hold valid data makes Deserialize throw inside the Lazy
                    // factory, and Lazy then rethrows that same exception on every later
                    // GetInstance call.
                    store = (DataStore)serializer.Deserialize(stream);
                }
            }
            else
            {
                store = new DataStore();
            }
        }

        public static PersistenceManager GetInstance()
        {
            return instance.Value;
        }

        public List<T> Get<T>()
        {
            lock (storeLock)
            {
                return store.Records.OfType<T>().ToList();
            }
        }

        /// <summary>
        /// Adds the record when the store does not hold it yet, itself or inside another record, then writes the data file
        /// </summary>
        public void Update<T>(T record)
        {
            lock (storeLock)
            {
                // A record counts as already held when it is a stored object itself or the value
                // of a public property of one, e.g. an AssetOverview reached through its Asset.
                // Only one level is searched, and the comparison is by reference, so an equal but
                // separate object is added again.
                if (!store.Records.Any(r => ReferenceEquals(r, record) || r.GetType().GetProperties().Any(p => ReferenceEquals(p.GetValue(r), record))))
                {
                    store.Records.Add(record);
                }

                // File.Create truncates the file, so the whole store is rewritten on every call,
                // even when nothing was added.
                using (FileStream stream = File.Create(dataFile))
                {
                    serializer.Serialize(stream, store);
                }
            }
        }

        public List<Asset> GetAssetsForDeviceModel(string modelName)
        {
            return Get<Asset>().FindAll(a => a.DeviceModel != null && a.DeviceModel.Name == modelName);
        }

        public Asset GetAssetForServiceTag(string serviceTag)
        {
            return Get<Asset>().Find(a => a.AssetOverview.ServiceTag == serviceTag);
        }

        public List<Asset> GetAssetsForGroup(string groupId)
        {
            // Group ids are compared as text, so "2" matches group 2 but "02" matches no group.
            return Get<Asset>().FindAll(a => a.GroupId.ToString() == groupId);
        }

        public GroupInformation GetGroupForAsset(Asset asset)
        {
            return Get<GroupInformation>().Find(g => g.GroupId == asset.GroupId);
        }

        public GroupCredentialMapper GetGroupCredentailsByDeviceModel(string groupId, string modelName)
        {
            return Get<GroupCredentialMapper>().Find(m => m.GroupId.ToString() == groupId && m.DeviceModelName == modelName);
        }

        public DeviceProperties GetAssetProperty(Asset asset, string name)
        {
            return GetProperty(asset.AssetOverview.ServiceTag, name);
        }

        public DeviceProperties GetDeviceModelProperty(DeviceModel model, string name)
        {
            return GetProperty(model.Name, name);
        }

        public CollectionToolErrorCode GetCollectionValidationStatus(string errorCode)
        {
            return Get<CollectionToolErrorCode>().Find(c => c.ErrorCode == errorCode);
        }

        public bool IsDefaultGroupContactPresent(UserType userType, long groupId)
        {
            return GetDefaultContact(userType, groupId) != null;
        }

        public Contact GetDefaultContact(UserType userType, long groupId)
        {
            return Get<Contact>().Find(c => c.UserType == userType && c.GroupId == groupId);
        }

        private DeviceProperties GetProperty(string owner, string name)
        {
            // A null name matches the owner's first property, whatever that property is called.
            return Get<DeviceProperties>().Find(p => p.Owner == owner && (name == null || p.Name == name));
        }

        /// <summary>
        /// Root of the data file
        /// </summary>
        [XmlRoot("SupportAssistData")]
        public class DataStore
        {
            /// <summary>
            /// Each listed type is written as an element named after the type, which lets one list
            /// hold records of every kind; a record of a type not listed here makes Serialize
            /// throw.
            /// </summary>
            [XmlElement(typeof(Asset))]
            [XmlElement(typeof(AssetOverview))]
            [XmlElement(typeof(DeviceModel))]
            [XmlElement(typeof(Credential))]
            [XmlElement(typeof(GroupInformation))]
            [XmlElement(typeof(GroupCredentialMapper))]
            [XmlElement(typeof(DeviceProperties))]
            [XmlElement(typeof(CollectionToolErrorCode))]
            [XmlElement(typeof(ConnectivityResult))]
            [XmlElement(typeof(Contact))]
            public List<object> Records { get; set; } = new List<object>();
        }
    }
}
