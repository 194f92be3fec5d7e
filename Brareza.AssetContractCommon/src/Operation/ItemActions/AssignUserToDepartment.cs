/*
 * Assigns a set of users to one department and reports the outcome as localized status messages.
 * CommitChangesInternal fetches the requested items, sets the department on each UserResource and
 * saves each one separately. Per-item failures collect in a text buffer that becomes one error
 * message after the loop. CheckSecurity is a separate check that demands Write permission on the
 * users for the caller's roles. Both methods read their texts from the shared static resMgr.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.Web.UI.WebControls;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.StandardItems;
using Brareza.Parameters;

using Brareza.AssetContractCommon.ResourceTypeDefinition.General;
using Brareza.AssetContractCommon.Exceptions;

using Brareza.Common;
using Brareza.NS;
using Brareza.Resource.StandardResources;
using Brareza.Resource;

using Brareza.NS.Utilities;
using Brareza.WebControls;

using Brareza.NS.UI.DataProviders;
using Brareza.AssetContractCommon.Utilities;
using System.Resources;
using Brareza.NS.Security;

namespace Brareza.AssetContractCommon.Operation.ItemActions
{
    [Guid("ACEBDBE8-6553-4239-89F7-C5EB4AD3F820")]
    public class AssignUserToDepartment  
    {
        /// <summary>
        /// Function to Assign a user to a department
        /// </summary>
        public static bool CommitChangesInternal(
            GuidCollection Users,
            Guid Departments,
            out List<StatusMsg> Msgs)
        {
            // success and failed count individual items. sbErrorDetails gathers one detail line
            // per failure and decides whether an error message is added.
            ItemCollection users = null;
            UserResource user = null;
            bool retval = true;
            int success = 0;
            int failed = 0;
            Msgs = new List<StatusMsg>();
            Guid targetDepartmentGuid = Guid.Empty;
            StringBuilder sbErrorDetails = new StringBuilder();

            try
            {

                // With an empty department Guid no items are fetched, so users stays null. The run
                // then reports ERRORNORESOURCESELECTED, a "0 of N" success message and a zero
                // failure count, and still returns true.
                if (Departments != Guid.Empty)
                {
                    targetDepartmentGuid = Departments;
                    users = GeneralUtilities.GetItemsWithMaxAccess(Users);
                }

                // A non-null collection with no items falls to the else branch and is reported as
                // ERRORUNABLETORETRIEVEITEMS.
                if (users != null && users.GetLength() > 0)
                {
                    foreach (ResourceItem item in users)
                    {

                        user = item as UserResource;
                        if (user != null)
                        {
                            try
                            {
                                // The department is set and saved per user, so a failure on one
                                // user leaves earlier saves in place.
                                UserHelper.SetDepartment(user, targetDepartmentGuid);
                                user.Save();
                                success++;
                            }
                            catch (Exception ex)
                            {
                                failed++;
                                // An invalid resource item stops the whole run at once. Users
                                // already saved stay saved, and the summary messages are still added.
                                if (ex is InvalidResourceItem)
                                {
                                    sbErrorDetails.Append(resMgr.GetString("InvalidResourceItemStr"));
                                    EventLog.ReportError(ex.ToString(), "Assign User to department");
                                    retval = false;
                                    break;
                                }
                                // Other exceptions are recorded with the user's name and message,
                                // and the loop continues. These failures do not change the true
                                // return value.
                                sbErrorDetails.Append(string.Format(resMgr.MESSAGE_ERROR_DETAIL, user.Name, ex.Message));

                            }
                        }
                        else
                        {
                            
                            // Items that are not UserResource count as failures, get an
                            // ERRORNOOBJECTS detail line, and are not changed.
                            failed++;
                            sbErrorDetails.Append(string.Format(resMgr.MESSAGE_ERROR_DETAIL, item.Name, resMgr.ERRORNOOBJECTS));
                        }

                    }
                }
                else
                {
                    // We were unable to retrieve the resources and therefore were unable to 
                    //  determine their classes.   We will error out.
                    if (users != null)
                    {
                        sbErrorDetails.Append(string.Format(resMgr.MESSAGE_ERROR_DETAIL, users.GetType().Name,
                            resMgr.ERRORUNABLETORETRIEVEITEMS));
                    }
                    else
                    {
                        sbErrorDetails.Append(resMgr.ERRORNORESOURCESELECTED);
                    }
                }
                // The total is Users.Count, the number of requested Guids, not the number of items
                // returned. With 5 Guids, 4 items returned and 3 saved, the text reads 3 of 5.
                Msgs.Add(new StatusMsg(StatusType.Info, string.Format(resMgr.MESSAGE_SUCCESS, success.ToString(), Users.Count.ToString())));
                // A single error message carries the failure count followed by all detail lines.
                // For example, with one failed save, failed is 1 and that user's detail line
                // follows.
                if (sbErrorDetails.Length > 0)
                {
                    Msgs.Add(new StatusMsg(StatusType.Error, string.Format(resMgr.MESSAGE_ERROR, failed)+
                        sbErrorDetails.ToString()));
                }


            }
            catch (Exception ex)
            {
                // Log the error
                EventLog.ReportError(ex.ToString(), "Assign User to department");
                // Reached for exceptions outside the per-user handler, such as those from fetching
                // the items. Messages added before the exception stay in Msgs.
                Msgs.Add(new StatusMsg(StatusType.Error, resMgr.EXCEPTIONOCCURED));
                retval = false;
            }

            return retval;
        }
        /// <summary>
        /// One static instance serves all calls. It resolves each key through the resource set tied
        /// to AssignUserToDepartment.
        /// </summary>
        protected static AssignUserToDepartmentStrings resMgr = new AssignUserToDepartmentStrings();

        [Guid("614a9f61-cb46-4141-a3ae-ec8a601862c9")]
        protected class AssignUserToDepartmentStrings : BrarezaResourceManager
        {
            public string LABELACTIONPROMPTMULTIPLE
            {
                get { return GetString("labelactionpromptmultiple"); }
            }

            public string EXCEPTIONOCCURED
            {
                get { return GetString("exceptionOccured"); }
            }

            public string MESSAGE_ERROR
            {
                get { return GetString("message_error"); }
            }

            public string DSHEADINGMULTIPLE1
            {
                get { return GetString("dsheadingmultiple1"); }
            }

            public string LABELHEADINGSINGLE
            {
                get { return GetString("labelheadingsingle"); }
            }

            public string ERRORNOOBJECTS
            {
                get { return GetString("errornoobjects"); }
            }

            public string DSHEADINGSINGLE1
            {
                get { return GetString("dsheadingsingle1"); }
            }

            public string ERRORNORESOURCESELECTED
            {
                get { return GetString("errornoresourceselected"); }
            }

            public string MESSAGE_ERROR_DETAIL
            {
                get { return GetString("message_error_detail"); }
            }

            public string ERRORUNABLETORETRIEVEITEMS
            {
                get { return GetString("errorunabletoretrieveitems"); }
            }

            public string MESSAGE_SUCCESS
            {
                get { return GetString("message_success"); }
            }

            public string LABELACTIONPROMPTSINGLE
            {
                get { return GetString("labelactionpromptsingle"); }
            }

            public string TITLE
            {
                get { return GetString("title"); }
            }

            public string LABELHEADINGMULTIPLE
            {
                get { return GetString("labelheadingmultiple"); }
            }

            public AssignUserToDepartmentStrings() : base(typeof(AssignUserToDepartment)) { }
        }
        /// <summary>
        /// The department is not part of the check. The method either throws PermissionViolation
        /// with the localized Unauthorisedmsg text or returns true, so it never returns false.
        /// </summary>
        public static bool CheckSecurity(GuidCollection Users, Guid Departments, IList<string> UserRoles)
        {
            if (!SecurityHelper.CheckPermission(Users, SecurityPermissionConstant.Write, UserRoles))
            {
                throw new PermissionViolation(resMgr.GetString("Unauthorisedmsg"));
            }
            return true;
        }
    }
}
