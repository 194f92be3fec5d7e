/*
 * Adds a set of resource GUIDs to an existing filter, which is stored as an explicit-resource
 * collection, and checks whether given roles may do so. CommitChangesInternal acts as the current
 * user: it checks the CreateFilters privilege, loads the filter with write access, appends the
 * resources, saves, and then refreshes membership. Each failure there becomes a status message and
 * a false result. CheckSecurity tests the same kind of rights for a supplied role list and reports
 * a failure by throwing PrivilegeViolation or PermissionViolation. Both methods draw their
 * user-facing text from one lazily created resource manager tied to the AddToFilter type.
 */
using System;
using System.Collections.Generic;
using System.Resources;
using System.Runtime.InteropServices;
using Brareza.NS;
using Brareza.NS.Exceptions;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.Security;
using Brareza.NS.Utilities;
using Brareza.NS.StandardItems.Collection;
using System.Data;
using System.Data.SqlClient;
using Brareza.Common;
using Brareza.WebControls;

namespace Brareza.AssetContractCommon.Operation.ItemActions
{
    [Guid("21c4f9bd-2b4c-4f1d-8ac9-45f2c344294e")]
    public class AddToFilter
    {
        /// <summary>
        /// Each property returns the localized text for a fixed lower-case key, and the base is
        /// given typeof(AddToFilter), so lookups go against that type's resources. Keys not wrapped
        /// here, such as "Unauthorisedmsg", are read through GetString directly.
        /// </summary>
        [Guid("be23c668-6afa-4103-a333-e875c6c0bde9")]
        protected class AddToFilterStrings : BrarezaResourceManager
        {
            public string ROOTFOLDERSELECTED
            {
                get { return GetString("rootfolderselected"); }
            }
            public string NOFOLDERSELECTED
            {
                get { return GetString("nofolderselected"); }
            }
            public string NOCREATECOLLECTIONPRIVILEGE
            {
                get { return GetString("nocreatecollectionprivilege"); }
            }
            public string EDIT_COLL_BTN
            {
                get { return GetString("edit_coll_btn"); }
            }
            public string CREATE_COLL_BTN
            {
                get { return GetString("create_coll_btn"); }
            }
            public string SELECT_COLLECTION_MSG
            {
                get { return GetString("select_collection_msg"); }
            }
            public string ERRORLOADINGTREE
            {
                get { return GetString("errorloadingtree"); }
            }
            public string ERRORAPPLY
            {
                get { return GetString("errorapply"); }
            }
            public string LBLPAGETITLE
            {
                get { return GetString("lblpagetitle"); }
            }
            public string CANCEL
            {
                get { return GetString("cancel"); }
            }
            public string APPLY
            {
                get { return GetString("apply"); }
            }
            public string LOADING
            {
                get { return GetString("loading"); }
            }
            public string ERRORPAGELOAD
            {
                get { return GetString("errorpageload"); }
            }
            public string LBLPAGESPIEL
            {
                get { return GetString("lblpagespiel"); }
            }
            public string MSGNORESULTS
            {
                get { return GetString("msgnoresults"); }
            }
            public string ERRORLOADINGPAGE
            {
                get { return GetString("errorloadingpage"); }
            }
            public string ERRORFOLDER
            {
                get { return GetString("errorfolder"); }
            }
            public string EXCEPTIONOCCURED
            {
                get { return GetString("exceptionoccured"); }
            }
            public AddToFilterStrings()
                : base(typeof(AddToFilter))
            {
            }
        }


        private static AddToFilterStrings m_resMgr;
        /// <summary>
        /// The manager is built on first access and then shared by all later calls through the
        /// static field.
        /// </summary>
        private static AddToFilterStrings resMgr
        {
            get
            {
                if (m_resMgr == null)
                {
                    m_resMgr = new AddToFilterStrings();
                }
                return m_resMgr;
            }
        }

        /// <summary>
        /// Msgs is replaced by a new list on every call, so callers get only this call's messages.
        /// The result is true only after the save and the membership update both finish. An empty
        /// FilterGuid, a missing privilege, an unusable filter or any exception gives false with at
        /// least one error message.
        /// </summary>
        public static bool CommitChangesInternal(GuidCollection ResourceItems, Guid FilterGuid, out List<StatusMsg> Msgs)
        {
            Msgs = new List<StatusMsg>();

            try
            {
                SecurityTrusteeManager.GetCurrentUserMemberships();
                // The privilege comes from the current user's effective privileges, not from a
                // role list as in CheckSecurity.
                PrivilegeCollection Privilege = PrivilegePermission.GetEffectivePrivileges();
                if (Privilege.Contains(SecurityPrivilegeConstant.CreateFilters))
                {
                    if (FilterGuid != Guid.Empty)
                    {
                        Guid EditGuid = FilterGuid;
                        NSDataSrcBasedWithExplicitResourceCollection EditCollection = null;
                        // If write access is denied, the error message is added and EditCollection
                        // stays null, so the null check below also adds the selection message and
                        // returns false.
                        try
                        {
                            // Write permission is demanded at load time, so a user who can only
                            // read the filter ends up in the unauthorized catch.
                            GuidCollection AccessReq = new GuidCollection();
                            AccessReq.Add(SecurityPermissionConstant.Write);
                            EditCollection = Item.GetItem(EditGuid, AccessReq, ItemLoadFlags.Default) as NSDataSrcBasedWithExplicitResourceCollection;
                        }
                        catch (BrireRenUnauthorizedAccessException ex)
                        {
                            EventLog.ReportException(ex.Message, ex);
                            Msgs.Add(new StatusMsg(StatusType.Error, resMgr.GetString("Unauthorisedmsg")));
                        }
                        // This is null too when the item exists but is not an explicit-resource
                        // collection.
                        if (EditCollection == null)
                        {
                            Msgs.Add(new StatusMsg(StatusType.Error, resMgr.SELECT_COLLECTION_MSG));
                            return false;
                        }
                        // With a null ResourceItems nothing is added, but the filter is still
                        // saved, its membership is updated, and the call returns true.
                        if (ResourceItems != null)
                        {
                            EditCollection.IncludedResources.AddRange(ResourceItems);
                        }
                        EditCollection.Save();
                        // The save comes before the membership update, so the update sees the
                        // newly included resources.
                        EditCollection.UpdateMembership(true);
                    }
                    else
                    {
                        Msgs.Add(new StatusMsg(StatusType.Error, resMgr.SELECT_COLLECTION_MSG));
                        return false;
                    }
                }
                else
                {
                    Msgs.Add(new StatusMsg(StatusType.Error, resMgr.NOCREATECOLLECTIONPRIVILEGE));
                    return false;
                }
                return true;
            }
            catch (Exception e)
            {
                // Exceptions other than the unauthorized one end here, including failures in Save
                // or UpdateMembership. The full text is logged, and the caller sees only the
                // generic message.
                EventLog.ReportError(e.ToString(), "Add To Filter");
                Msgs.Add(new StatusMsg(StatusType.Error, resMgr.EXCEPTIONOCCURED));
                return false;
            }
        }

        /// <summary>
        /// The checks run in order — privilege, then write on the filter, then write on all
        /// resources, then read on each resource — and each failure throws instead of returning
        /// false. A null ResourceItems is not guarded here.
        /// </summary>
        public static bool CheckSecurity(Brareza.Common.GuidCollection ResourceItems, System.Guid FilterGuid, IList<string> UserRoles)
        {
            // All checks use the UserRoles argument rather than the current user's session, and
            // they stop at the first failure.
            if (!Utilities.SecurityHelper.DoesRoleHavePrivilege(UserRoles, SecurityPrivilegeConstant.CreateFilters))
            {
                throw new PrivilegeViolation(resMgr.GetString("nocreatecollectionprivilege"));
            }
            if (!Utilities.SecurityHelper.CheckPermission(FilterGuid, SecurityPermissionConstant.Write, UserRoles))
            {
                throw new PermissionViolation(resMgr.GetString("Unauthorisedmsg"));
            }

            if (!Utilities.SecurityHelper.CheckPermission(ResourceItems, SecurityPermissionConstant.Write, UserRoles))
            {
                throw new PermissionViolation(resMgr.GetString("Unauthorisedmsg"));
            }

            // A read check is made per item after the collection-wide write check.
            foreach (System.Guid Id in ResourceItems)
            {
                if (!Utilities.SecurityHelper.CheckPermission(Id, SecurityPermissionConstant.Read, UserRoles))
                {
                    throw new PermissionViolation(resMgr.GetString("Unauthorisedmsg"));
                }
            }
            return true;
        }
    }

    /// <summary>
    /// CheckSecurity throws this when the roles lack the CreateFilters privilege, while
    /// PermissionViolation covers a missing item permission, so callers can tell the two cases
    /// apart by type.
    /// </summary>
    public class PrivilegeViolation : BrireRenException
    {
        public PrivilegeViolation(string message)
            : base(message)
        {
        }
    }

    public class PermissionViolation : BrireRenException
    {
        public PermissionViolation(string message)
            : base(message)
        {
        }
    }
}
