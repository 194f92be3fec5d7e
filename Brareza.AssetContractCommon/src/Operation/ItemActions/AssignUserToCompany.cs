/*
 * Assigns one company to a set of users and checks the permissions for doing so. The nested
 * resource class exposes the action's localised strings, and one static instance of it is shared
 * by both methods. CommitChangesInternal loads the users, sets and saves the company on each, and
 * reports counts and per-user errors as StatusMsg entries. CheckSecurity throws rather than
 * returning false, and CommitChangesInternal does not call it.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using Brareza.NS.ItemManagement;
using Brareza.NS.Utilities;
using Brareza.Resource;
using Brareza.Resource.StandardResources;
using Brareza.AssetContractCommon.ResourceTypeDefinition;
using Brareza.AssetContractCommon.ResourceTypeDefinition.General;
using Brareza.AssetContractCommon.Utilities;
using Brareza.NS.Security;
using Brareza.Common;

// Disable "this is initialized to null" warning
#pragma warning disable 1720
namespace Brareza.AssetContractCommon.Operation.ItemActions
{

    [Guid("61fa58cc-25f5-41eb-aade-d631170c523b")]
    public class AssignUserToCompany
    {

        /// <summary>
        /// Each property reads one key from the resources of AssignUserToCompany, because the
        /// constructor passes that type to the base manager.
        /// </summary>
        [Guid("f01d9c7e-ddfc-4e70-b524-4436849e6fd1")]
        protected class AssignUserToCompanyStrings : BrarezaResourceManager
        {
            public string LABELACTIONPROMPTMULTIPLE
            {
                get
                {
                    return this.GetString("labelactionpromptmultiple");
                }
            }
            public string MESSAGE_ERROR
            {
                get
                {
                    return this.GetString("message_error");
                }
            }
            public string DSHEADINGMULTIPLE1
            {
                get
                {
                    return this.GetString("dsheadingmultiple1");
                }
            }
            public string LABELHEADINGSINGLE
            {
                get
                {
                    return this.GetString("labelheadingsingle");
                }
            }
            public string ERRORNOOBJECTS
            {
                get
                {
                    return this.GetString("errornoobjects");
                }
            }
            public string DSHEADINGSINGLE1
            {
                get
                {
                    return this.GetString("dsheadingsingle1");
                }
            }
            public string ERRORNORESOURCESELECTED
            {
                get
                {
                    return this.GetString("errornoresourceselected");
                }
            }
            public string MESSAGE_ERROR_DETAIL
            {
                get
                {
                    return this.GetString("message_error_detail");
                }
            }
            public string ERRORUNABLETORETRIEVEITEMS
            {
                get
                {
                    return this.GetString("errorunabletoretrieveitems");
                }
            }
            public string MESSAGE_SUCCESS
            {
                get
                {
                    return this.GetString("message_success");
                }
            }
            public string LABELACTIONPROMPTSINGLE
            {
                get
                {
                    return this.GetString("labelactionpromptsingle");
                }
            }
            public string TITLE
            {
                get
                {
                    return this.GetString("title");
                }
            }
            public string LABELHEADINGMULTIPLE
            {
                get
                {
                    return this.GetString("labelheadingmultiple");
                }
            }

            public string EXCEPTIONOCCURED
            {
                get
                {
                    return this.GetString("exceptionOccured");
                }
            }
            public AssignUserToCompanyStrings() : base(typeof(AssignUserToCompany)) { }
        }

        /// <summary>
        /// Shared by all calls; keys without a property, such as "InvalidResourceItemStr" and
        /// "Unauthorisedmsg", are read through GetString directly.
        /// </summary>
        protected static AssignUserToCompany.AssignUserToCompanyStrings resMgr = new AssignUserToCompany.AssignUserToCompanyStrings();

        /// <summary>
        /// This method sets the company to a user 
        /// When passed a multiple set of users and a single company
        /// </summary>
        public static bool CommitChangesInternal(GuidCollection Users, Guid Companies, out List<StatusMsg> Msgs)
        {
            // Created first so that every return path hands back a list, though the
            // InvalidResourceItem path returns it empty.
            Msgs = new List<StatusMsg>();
            try
            {

                ItemCollection resources = null;
                UserResource userResource = null;
                StringBuilder errorDetails = new StringBuilder();
                int successrecords = 0;
                int failedrecords = 0;
                Guid companyGuid=Guid.Empty;

                // get the resources 
                if (Users.Count > 0)
                {
                    // Reached only when at least one user GUID was given; with none, resources
                    // stays null and the branch below reports ERRORNORESOURCESELECTED.
                    companyGuid = Companies;
                    GuidCollection Resources = Users;
                    resources = Item.GetItems(Resources, ItemLoadFlags.Shallow);
                }

                // A loaded but empty collection is reported as unable to retrieve items, while a
                // null one means nothing was selected.
                if (resources != null && resources.GetLength() > 0)
                {

                    foreach (ResourceItem resource in resources)
                    {
                        // Items that are not UserResource are left unchanged and counted as failed
                        // with the no-objects message.
                        userResource = resource as UserResource;
                        if (userResource != null)
                        {
                            try
                            {
                                // Each user is saved on its own, so users saved before a later
                                // failure stay changed.
                                UserHelper.SetCompany(userResource, companyGuid);
                                userResource.Save();
                                successrecords++;
                            }
                            catch (Exception ex)
                            {
                                failedrecords++;
                                // An InvalidResourceItem ends the whole run: it is logged and
                                // false is returned at once, with no StatusMsg added and the text
                                // just appended to errorDetails dropped.
                                if (ex is Exceptions.InvalidResourceItem)
                                {
                                    errorDetails.Append(resMgr.GetString("InvalidResourceItemStr"));
                                    Brareza.NS.Logging.EventLog.ReportError(ex.ToString(), "Assign User to Company");
                                    return false;
                                }

                                // Any other failure is recorded for this user and the loop moves
                                // on to the next one.
                                errorDetails.Append(string.Format(resMgr.MESSAGE_ERROR_DETAIL, userResource.Name, ex.Message));

                            }
                        }
                        else
                        {
                            failedrecords++;
                            errorDetails.Append(string.Format(resMgr.MESSAGE_ERROR_DETAIL, resource.Name, resMgr.ERRORNOOBJECTS));
                        }
                    }
                }
                else
                {
                    if (resources != null)
                    {
                        errorDetails.Append(string.Format(resMgr.MESSAGE_ERROR_DETAIL,
                            resources.GetType().Name, resMgr.ERRORUNABLETORETRIEVEITEMS));
                    }
                    else
                    {
                        errorDetails.Append(resMgr.ERRORNORESOURCESELECTED);
                    }
                }

                // Added even when nothing succeeded; for 3 users with 2 saves it is formatted with
                // "2" and "3".
                Msgs.Add(new StatusMsg(Brareza.WebControls.StatusType.Success,
                    string.Format(resMgr.MESSAGE_SUCCESS, successrecords.ToString(), Users.Count.ToString())));

                // An error message follows only when detail text was collected; it starts with the
                // failed count and has the details appended.
                if (errorDetails.Length > 0)
                {
                    Msgs.Add(new StatusMsg(Brareza.WebControls.StatusType.Error,
                            string.Format(resMgr.MESSAGE_ERROR, failedrecords) + errorDetails.ToString()));
                }
                // True means the run finished, not that every user was updated; the counts are
                // reported in Msgs.
                return true;
            }
            catch (Exception e)
            {
                // Any other exception, including a NullReferenceException when Users is null, is
                // logged and reduced to one generic error message with false returned.
                Brareza.NS.Logging.EventLog.ReportError(e.ToString(), "Add To Filter");
                Msgs.Add(new StatusMsg(Brareza.WebControls.StatusType.Error, resMgr.EXCEPTIONOCCURED));
                return false;
            }
        }

        public static bool CheckSecurity(GuidCollection Users, Guid Companies, IList<string> UserRoles)
        {
            // Write permission is needed on the users and read permission on the company; either
            // failure throws PermissionViolation with the same message.
            if (!Utilities.SecurityHelper.CheckPermission(Users, SecurityPermissionConstant.Write, UserRoles))
            {
                throw new PermissionViolation(resMgr.GetString("Unauthorisedmsg"));
            }

            if (!Utilities.SecurityHelper.CheckPermission(Companies, SecurityPermissionConstant.Read, UserRoles))
            {
                throw new PermissionViolation(resMgr.GetString("Unauthorisedmsg"));
            }

            // Only reached when both checks pass, so false is never returned.
            return true;
        }
    }
}
#pragma warning restore 1720
