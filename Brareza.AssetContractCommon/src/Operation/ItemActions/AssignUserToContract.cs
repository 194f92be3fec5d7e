/*
 * Assigns one user resource to a set of contract items and turns the outcome into status messages,
 * with a separate permission check for the same inputs. CommitChangesInternal checks that the
 * user's resource type derives from the user type, loads the contracts, sets AssignedTo on each
 * BasicContract and saves it, and collects per-item error text in one builder that becomes a
 * single error message. CheckSecurity requires write permission on the contracts and read
 * permission on the user for the given roles. Both methods take their localized text from the
 * shared static resMgr, whose nested class maps each property to a resource key.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Collections;
using System.Globalization;
using System.Resources;
using System.Runtime.InteropServices;
using Brareza.Common;
using Brareza.Resource;
using Brareza.NS;
using Brareza.NS.ItemManagement;
using Brareza.NS.StandardItems.Policies;
using Brareza.DotNetLib;
using Brareza.NS.ContextManagement;
using Brareza.AssetContractCommon.Utilities;
using Brareza.NS.ResourceManagement;
using Brareza.NS.Utilities;
using Brareza.AssetContractCommon;
using Brareza.AssetContractCommon.ResourceTypeDefinition;
using Brareza.NS.Logging;
using Brareza.Database.DataAccessLayer;
using Brareza.NS.StandardItems;
using Brareza.AssetContractCommon.Settings;
using Brareza.AssetContractCommon.ResourceTypeDefinition.Contract;
using Brareza.NS.Security;
using Brareza.AssetContractCommon.Operation.DisplayType;
using Brareza.AssetContractCommon.Frameworks.Command;
using Brareza.WebControls;

namespace Brareza.AssetContractCommon.Operation.ItemActions
{
	/// <summary>
	/// Summary description for AssignUser.
	/// </summary>
    [Guid("c6214802-1570-4a3f-a61f-01084170eb5f")]
    public class AssignUserToContract
    {
        /// <summary>
        /// Assigns the given user to each of the given contracts and reports the outcome in status messages.
        /// </summary>
        public static bool CommitChangesInternal(GuidCollection Contracts, Guid Users, out List<StatusMsg> Msgs)
        {
            // Msgs is created before the try, so the early return and the outer catch both hand
            // back a list, never an unassigned out value.
            Msgs = new List<StatusMsg>();

            try
            {
                ItemCollection items = null;
                BasicContract contract = null;
                StringBuilder errors = new StringBuilder();
                Guid userGuid = Guid.Empty;
                int successCount = 0;
                // errorCount counts only per-item failures, so the load-failure branches below add
                // error text while this stays 0.
                int errorCount = 0;

                // With an empty user guid no items are loaded, which falls through to the "no
                // resource selected" message below.
                if (Users != Guid.Empty)
                {
                    userGuid = Users;

                    // The check passes when the user's resource type is the user type itself or
                    // one of its descendants.
                    Guid userResourceType = Brareza.NS.ResourceManagement.Resource.GetResourceType(Users);
                    if (!ResourceModelHelpers.IsBaseOf(GeneralConstants.constUserTypeGuid, userResourceType))
                    {
                        errors.Append(resMgr.GetString("InvalidResourceItemStr"));
                        // The log always gets the en-AU text, while the message appended above
                        // uses the current culture.
                        EventLog.ReportError(resMgr.GetString("InvalidResourceItemStr", new CultureInfo("en-AU")));
                        // Returns before any status message is added, so the caller gets an empty
                        // list.
                        return false;
                    }

                    // Items are loaded only for a valid user; when Users is empty, items stays
                    // null.
                    items = GeneralUtilities.GetItemsWithMaxAccess(Contracts);
                }

                // There are three outcomes: items loaded and non-empty, a loaded but empty
                // collection, or no collection at all, which only happens for an empty user guid.
                if (items != null && items.GetLength() > 0)
                {
                    // Every item must be a BasicContract; other items are counted as errors but do
                    // not stop the loop.
                    foreach (ResourceItem item in items)
                    {
                        contract = item as BasicContract;
                        if (contract != null)
                        {
                            try
                            {
                                // Each contract is saved on its own, so a failed save leaves
                                // earlier saves in place and the loop moves on to the next item.
                                contract.AssignedTo = userGuid;
                                item.Save();
                                successCount++;
                            }
                            catch (Exception ex)
                            {
                                errorCount++;
                                // Each detail pairs an item name with a reason, and the details
                                // are concatenated with no separator added here.
                                errors.Append(string.Format(resMgr.MESSAGE_ERROR_DETAIL, contract.Name, ex.Message));
                            }
                        }
                        else
                        {
                            errorCount++;
                            errors.Append(string.Format(resMgr.MESSAGE_ERROR_DETAIL, item.Name, resMgr.ERRORNOBASICCONTRACTOBJECTS));
                        }
                    }
                }
                else if (items != null)
                {
                    // The runtime type name of the loaded collection stands in for an item name,
                    // because there is no item to name.
                    errors.Append(string.Format(resMgr.MESSAGE_ERROR_DETAIL, items.GetType().Name, resMgr.ERRORUNABLETORETRIEVEITEMS));
                }
                else
                {
                    // typeof is used because items is null here and has no runtime type to ask
                    // for.
                    errors.Append(string.Format(resMgr.MESSAGE_ERROR_DETAIL, typeof(ItemCollection).Name, resMgr.ERRORNORESOURCESELECTED));
                }

                // The success message is always added, even when nothing succeeded. Its total is
                // the number of requested contracts, which can exceed the number of loaded items.
                Msgs.Add(new StatusMsg(StatusType.Success, string.Format(resMgr.MESSAGE_SUCCESS, successCount.ToString(), Contracts.Count.ToString())));
                // Any error text adds a second message. In the empty-collection case errorCount is
                // still 0, so the message reports 0 errors followed by the detail text.
                if (errors.Length > 0)
                {
                    // Example: two failed saves give MESSAGE_ERROR formatted with 2, followed by
                    // both detail strings.
                    Msgs.Add(new StatusMsg(StatusType.Error, string.Format(resMgr.MESSAGE_ERROR, errorCount) + errors.ToString()));
                }

                // Returns true even when individual contracts failed; those failures appear only
                // in the messages.
                return true;
            }
            catch (Exception ex)
            {
                // Failures outside the per-item try end up here, such as the resource type lookup
                // or the item load; the full exception goes to the log, while the caller only gets
                // the generic text.
                EventLog.ReportError(ex.ToString(), "Add To Filter");
                Msgs.Add(new StatusMsg(StatusType.Error, resMgr.EXCEPTIONOCCURED));
                return false;
            }
        }

        /// <summary>
        /// Checks write access to the contracts and read access to the user.
        /// </summary>
        public static bool CheckSecurity(GuidCollection Contracts, Guid Users, IList<string> UserRoles)
        {
            // Throws rather than returning false, so the final return is only ever true.
            if (!SecurityHelper.CheckPermission(Contracts, SecurityPermissionConstant.Write, UserRoles))
            {
                // Contracts are checked before the user, so when both checks fail, the exception
                // comes from the contracts check.
                throw new PermissionViolation(resMgr.GetString("Unauthorisedmsg"));
            }

            if (!SecurityHelper.CheckPermission(Users, SecurityPermissionConstant.Read, UserRoles))
            {
                throw new PermissionViolation(resMgr.GetString("Unauthorisedmsg"));
            }

            return true;
        }

        /// <summary>
        /// A single static instance serves every call of both methods.
        /// </summary>
        protected static AssignUserToContractStrings resMgr = new AssignUserToContractStrings();

        #region Localization
        /// <summary>
        /// Each property returns GetString for one fixed resource key, so renaming a key in the
        /// resources needs a matching change here.
        /// </summary>
        [Guid("1b551348-1a5b-463c-b1b1-6aec03ef4bc5")]
        protected class AssignUserToContractStrings : BrarezaResourceManager
        {
            public string EXCEPTIONOCCURED
            {
                get
                {
                    return GetString("exceptionOccured");
                }
            }
            public string LABELHEADINGMULTIPLE
            {
                get
                {
                    return GetString("labelheadingmultiple");
                }
            }
            public string ERRORUNABLETORETRIEVEITEMS
            {
                get
                {
                    return GetString("errorunabletoretrieveitems");
                }
            }
            public string LABELACTIONPROMPTSINGLE
            {
                get
                {
                    return GetString("labelactionpromptsingle");
                }
            }
            /// <summary>
            /// It is formatted with the success count and the number of requested contracts, for
            /// example 3 and 5.
            /// </summary>
            public string MESSAGE_SUCCESS
            {
                get
                {
                    return GetString("message_success");
                }
            }
            public string ERRORNOBASICCONTRACTOBJECTS
            {
                get
                {
                    return GetString("errornobasiccontractobjects");
                }
            }
            public string LABELACTIONPROMPTMULTIPLE
            {
                get
                {
                    return GetString("labelactionpromptmultiple");
                }
            }
            /// <summary>
            /// It is formatted with an item or type name first and a reason second.
            /// </summary>
            public string MESSAGE_ERROR_DETAIL
            {
                get
                {
                    return GetString("message_error_detail");
                }
            }
            public string ERRORNORESOURCESELECTED
            {
                get
                {
                    return GetString("errornoresourceselected");
                }
            }
            public string PAGE_TITLE
            {
                get
                {
                    return GetString("page_title");
                }
            }
            public string DSHEADINGSINGLE1
            {
                get
                {
                    return GetString("dsheadingsingle1");
                }
            }
            public string LABELHEADINGSINGLE
            {
                get
                {
                    return GetString("labelheadingsingle");
                }
            }
            public string DSHEADINGMULTIPLE1
            {
                get
                {
                    return GetString("dsheadingmultiple1");
                }
            }
            /// <summary>
            /// It is formatted with the error count alone, and the collected detail text is
            /// appended after it.
            /// </summary>
            public string MESSAGE_ERROR
            {
                get
                {
                    return GetString("message_error");
                }

            } 
            /// <summary>
            /// typeof(AssignUserToContract) ties the lookups to the outer class rather than this
            /// nested one.
            /// </summary>
            public AssignUserToContractStrings() : base(typeof(AssignUserToContract))
            {
            }
        }
        #endregion
    }
}
