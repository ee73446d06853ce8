/*
 * Tests DeviceValidation and DeviceGrouping against the persistence store. Each test writes
 * assets, groups, credentials or error codes through pm.Update and then runs one entry point. When
 * that entry point is a validation, InvokeValidationTestListner is swapped for a lambda that
 * captures the device list instead of acting on it. The test then checks that list and the
 * DiagnosticStatus saved in PhoneHome_TestData.xml. Nothing here removes stored records, so each
 * test uses its own service tags and group ids. The listener is a static field that is left set,
 * which matters because the assembly runs its tests one at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using PhoneHomeCapability.DataContracts;
using Torritix.Services.Ph.Ome.Persistence;
using Torritix.Services.PHome.Objects;
using Torritix.Services.PHome.Objects.Persistable;
using Torritix.Services.PHome.Objects.Serviceable;
using Xunit;

namespace PhoneHomeCapability.Tests
{
    public class DeviceValidationTests
    {
        /// <summary>
        /// One static instance for the class, so every test writes into the same store and sees
        /// records left by the others.
        /// </summary>
        private static readonly PersistenceManager pm = PersistenceManager.GetInstance();

        /// <summary>
        /// Builds ids from the tag, so "DEF1" gets DeviceId "id-DEF1" and IPAddress "host-DEF1".
        /// The stored asset is returned so a test can refer to it or change it afterwards.
        /// </summary>
        private static Asset AddAsset(string serviceTag, string model, string status, long groupId = 0, Credential own = null)
        {
            Asset asset = new Asset
            {
                AssetOverview = new AssetOverview { DeviceId = "id-" + serviceTag, ServiceTag = serviceTag, IPAddress = "host-" + serviceTag, DiagnosticStatus = status },
                DeviceModel = new DeviceModel { Name = model },
                GroupId = groupId,
                Credentials = own
            };
            pm.Update(asset);
            return asset;
        }

        /// <summary>
        /// Yields null if the job never calls the listener. A test that indexes the result then
        /// fails on null rather than on an empty list.
        /// </summary>
        private static List<DeviceValidationProperty> Listen(Action job)
        {
            List<DeviceValidationProperty> handedOn = null;
            DeviceValidation.InvokeValidationTestListner = devices => handedOn = devices;
            job();
            return handedOn;
        }

        /// <summary>
        /// Rereads the file on each call, so the status checked is the persisted one. Single throws
        /// if the tag is missing or appears twice.
        /// </summary>
        private static string StatusInDataFile(string serviceTag)
        {
            return XDocument.Load(Path.Combine(AppContext.BaseDirectory, "PhoneHome_TestData.xml")).Descendants("AssetOverview")
                .Single(o => (string)o.Element("ServiceTag") == serviceTag).Element("DiagnosticStatus").Value;
        }

        [Fact]
        public void ValidateDefaultCredentialHandsOnTheModelsDevicesAndResetsTheirStatus()
        {
            // The asset with an empty service tag is expected to be left out of the list handed
            // on.
            AddAsset("DEF1", "Compellent", "SA_104");
            AddAsset("DEF2", "Compellent", "SA_102");
            AddAsset("", "Compellent", null);

            List<DeviceValidationProperty> devices = Listen(() =>
                DeviceValidation.Instance.ValidateDefaultCredential(new DiagnosticCredentials { CredentialType = CredentialType.Compellent }));

            // DEF1's SA_104 is expected to become SA_107, with the old value kept in
            // PreviousDiagStatus, while DEF2's SA_102 is expected to stay as stored.
            Assert.Equal(new[] { "DEF1", "DEF2" }, devices.Select(d => d.ServiceTag));
            Assert.Equal(RequestInitiator.Default, devices[0].RequestInitiatedFrom);
            Assert.Equal("SA_104", devices[0].PreviousDiagStatus);
            Assert.Equal("SA_107", StatusInDataFile("DEF1"));
            Assert.Equal("SA_102", StatusInDataFile("DEF2"));
        }

        [Fact]
        public void ValidateIndividualCredentialHandsOnTheDeviceAndResetsItsStatus()
        {
            AddAsset("IND1", "CMC", "Troubleshooting_Executed");

            // The first argument is null, so the device is found by service tag alone. DeviceType
            // is expected to be the model name.
            List<DeviceValidationProperty> devices = Listen(() => DeviceValidation.Instance.ValidateIndividualCredential(null, "IND1"));

            DeviceValidationProperty device = Assert.Single(devices);
            Assert.Equal(("id-IND1", "CMC", RequestInitiator.Individual), (device.DeviceId, device.DeviceType, device.RequestInitiatedFrom));
            Assert.Equal("SA_107", StatusInDataFile("IND1"));
        }

        [Fact]
        public void ValidateNewAddedDevicesHandsOnTheDevicesAndResetsTheirStatus()
        {
            // Both devices are handed on, but only the null status is expected to be reset to
            // SA_107; SA_103 is kept.
            List<Asset> assets = new List<Asset> { AddAsset("NEW1", "NASAppliance", null), AddAsset("NEW2", "NASAppliance", "SA_103") };

            List<DeviceValidationProperty> devices = Listen(() => DeviceValidation.Instance.ValidateNewAddedDevices(assets));

            Assert.Equal(new[] { "NEW1", "NEW2" }, devices.Select(d => d.ServiceTag));
            Assert.Equal(RequestInitiator.DiscoverDevice, devices[0].RequestInitiatedFrom);
            Assert.Equal("SA_107", StatusInDataFile("NEW1"));
            Assert.Equal("SA_103", StatusInDataFile("NEW2"));
        }

        /// <summary>
        /// LCT_9 and L2000_199 are both registered with source LCT, yet only LCT_9 is expected to
        /// be kept. The outcome therefore depends on more than the source. A null status and the
        /// unregistered SA_104 are expected to be overridden.
        /// </summary>
        [Theory]
        [InlineData(null, true)]
        [InlineData("Troubleshooting_Uploaded", false)]
        [InlineData("LCT_9", false)]
        [InlineData("DSA_9", true)]
        [InlineData("L2000_199", true)]
        [InlineData("SA_104", true)]
        public void StatusIsOverriddenUnlessKeptByItsCode(string status, bool overridden)
        {
            pm.Update(new CollectionToolErrorCode { ErrorCode = "LCT_9", ErrorSource = "LCT" });
            pm.Update(new CollectionToolErrorCode { ErrorCode = "DSA_9", ErrorSource = "DSA" });
            pm.Update(new CollectionToolErrorCode { ErrorCode = "L2000_199", ErrorSource = "LCT" });

            Assert.Equal(overridden, DeviceValidation.CheckStatusCodeToOverride(status));
        }

        [Fact]
        public void DetermineCredentialTakesTheDevicesThenTheGroupsThenTheModelsCredential()
        {
            pm.Update(new GroupInformation { GroupId = 71, Name = "Lab" });
            pm.Update(new GroupCredentialMapper
            {
                GroupId = 71,
                DeviceModelName = "DellNetworking",
                Credential = new Credential { UserName = "group-user", Password = "g" },
                DeviceProperty = new DeviceProperties { Value = "group-enable" }
            });
            pm.Update(new DeviceProperties { Owner = "OWN1", Value = "own-community" });
            pm.Update(new DeviceProperties { Owner = "VM", Value = "model-community" });
            Asset own = AddAsset("OWN1", "DellNetworking", null, 71, new Credential { UserName = "own-user", Password = "o" });
            Asset group = AddAsset("GRP1", "DellNetworking", null, 71);
            Asset model = AddAsset("MOD1", "VM", null, 71);
            // The model credential is set on the returned asset after pm.Update.
            // DetermineCredential is given this same object.
            model.DeviceModel.Credentials = new Credential { UserName = "model-user", Password = "m" };

            foreach ((Asset asset, string user, string enable) in new[] { (own, "own-user", "own-community"), (group, "group-user", "group-enable"), (model, "model-user", "model-community") })
            {
                DeviceValidationProperty property = new DeviceValidationProperty();
                DeviceValidation.DetermineCredential(property, asset);
                Assert.Equal((user, enable), (property.DeviceUserName, property.EnablePwdOrCommunityString));
            }
        }

        [Fact]
        public void GetAssetsListPerGroupListsEachGroupWithItsDevicesAndContacts()
        {
            pm.Update(new GroupInformation { GroupId = 81, Name = "Storage" });
            pm.Update(new GroupInformation { GroupId = 82, Name = "Spare" });
            AddAsset("GRPA1", "EqualLogic", null, 81);
            // PRIMARY is expected to fill GroupPrimaryContacEmail and ALTERNATE to fill
            // GroupSecondaryContacEmail.
            pm.Update(new Contact { GroupId = 81, UserType = UserType.PRIMARY, EmailAddress = "primary@example.com" });
            pm.Update(new Contact { GroupId = 81, UserType = UserType.ALTERNATE, EmailAddress = "alternate@example.com" });

            List<DeviceGrouping.GroupAssetsInfo> groups = new DeviceGrouping().GetAssetsListPerGroup();

            DeviceGrouping.GroupAssetsInfo storage = groups.Single(g => g.GroupId == 81);
            Assert.Equal(("Storage", "primary@example.com", "alternate@example.com"), (storage.GroupName, storage.GroupPrimaryContacEmail, storage.GroupSecondaryContacEmail));
            Assert.Equal("GRPA1", Assert.Single(storage.AssetsIntheGroup).AssetOverview.ServiceTag);
            DeviceGrouping.GroupAssetsInfo spare = groups.Single(g => g.GroupId == 82);
            // A group with no contacts or devices is expected to give empty strings, not null, and
            // an empty asset list.
            Assert.Equal((string.Empty, string.Empty), (spare.GroupPrimaryContacEmail, spare.GroupSecondaryContacEmail));
            Assert.Empty(spare.AssetsIntheGroup);
        }
    }
}
