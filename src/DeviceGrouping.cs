/*
 * Builds a summary of every stored group with its id, name, assets and the email addresses of its
 * primary and alternate default contacts. GetAssetsListPerGroup reads all of this through the
 * persistence manager and packs it into one GroupAssetsInfo per group. The caller gets a fresh
 * list in the order the groups were returned.
 */
using System.Collections.Generic;
using Torritix.Services.Ph.Ome.Persistence;
using Torritix.Services.PHome.Objects;
using Torritix.Services.PHome.Objects.Persistable;
using Torritix.Services.PHome.Objects.Serviceable;

namespace PhoneHomeCapability
{
    /// <summary>
    /// Class to handle Device Discovery and Grouping
    /// </summary>
    public class DeviceGrouping
    {
        #region API's

        /// <summary>
        /// Get the list of groups along with the number of assets added to each group
        /// </summary>
        /// <returns>List of GroupsDetailes</returns>
        public List<GroupAssetsInfo> GetAssetsListPerGroup()
        {
            List<GroupAssetsInfo> lstGroupAssetsInfo = new List<GroupAssetsInfo>();
            // When no groups are stored, the loop is skipped and an empty list is returned, not
            // null.
            List<GroupInformation> lstGroups = PersistenceManager.GetInstance().Get<GroupInformation>();
            foreach (GroupInformation grp in lstGroups)
            {
                GroupAssetsInfo groupAssetsInfo = new GroupAssetsInfo();
                groupAssetsInfo.GroupId = grp.GroupId;
                groupAssetsInfo.GroupName = grp.Name;
                // The asset lookup takes the group id as a string, while the contact lookups below
                // take the numeric id.
                groupAssetsInfo.AssetsIntheGroup = PersistenceManager.GetInstance().GetAssetsForGroup(grp.GroupId.ToString());
                // The presence check guards the GetDefaultContact call, so a group without a
                // primary default contact gets an empty string instead of an email address.
                groupAssetsInfo.GroupPrimaryContacEmail =
                    PersistenceManager.GetInstance().IsDefaultGroupContactPresent(UserType.PRIMARY, grp.GroupId) ?
                                                PersistenceManager.GetInstance().GetDefaultContact(UserType.PRIMARY, grp.GroupId).EmailAddress :
                                                string.Empty;
                // Same pattern for UserType.ALTERNATE, which fills the secondary address.
                groupAssetsInfo.GroupSecondaryContacEmail =
                    PersistenceManager.GetInstance().IsDefaultGroupContactPresent(UserType.ALTERNATE, grp.GroupId) ?
                                                PersistenceManager.GetInstance().GetDefaultContact(UserType.ALTERNATE, grp.GroupId).EmailAddress :
                                                string.Empty;
                lstGroupAssetsInfo.Add(groupAssetsInfo);
            }

            return lstGroupAssetsInfo;
        }

        #endregion

        /// <summary>
        /// Group details along with the assets added to it
        /// </summary>
        public class GroupAssetsInfo
        {
            /// <summary>
            /// Plain carrier filled by GetAssetsListPerGroup; AssetsIntheGroup holds whatever list
            /// the persistence call returned for the group.
            /// </summary>
            public long GroupId { get; set; }
            public string GroupName { get; set; }
            public List<Asset> AssetsIntheGroup { get; set; }
            public string GroupPrimaryContacEmail { get; set; }
            public string GroupSecondaryContacEmail { get; set; }
        }
    }
}
