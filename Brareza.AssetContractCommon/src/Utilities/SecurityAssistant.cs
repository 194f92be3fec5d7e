/*
 * Static helpers that check the current user's read or write permission on items and redirect to
 * the access-denied page. The single-guid overloads wrap the guid in a one-item collection and
 * defer to the collection overloads.
 */
using System;
using System.Security.Principal;
using System.Web;
using System.Web.UI;
using Brareza.Reporting;
using Brareza.Parameters;

using Brareza.NS.Security;

using Brareza.Common;

namespace Brareza.AssetContractCommon.Utilities
{
    public class SecurityAssistant
    {
        public static bool CurrentUserHasReadAccess(Guid item)
        {
            return CurrentUserHasReadAccess(new GuidCollection() { item });
        }

        public static bool CurrentUserHasReadAccess(GuidCollection itemGuids)
        {
            ItemPermissionAccess permAccess = new ItemPermissionAccess(SecurityPermissionConstant.Read, "Item Read");
            ItemPermission itemPerm = new ItemPermission(permAccess, itemGuids);
            GuidCollection collection = itemPerm.Check();

            // Access is granted only when the check returns as many guids as were asked for. For
            // example, two guids requested and one returned gives false, and so does a null
            // result.
            if (collection != null && collection.Count == itemGuids.Count)
                return true;

            return false;
        }

        public static bool CurrentUserHasWriteAccess(Guid item)
        {
            return CurrentUserHasWriteAccess(new GuidCollection() { item });
        }

        public static bool CurrentUserHasWriteAccess(GuidCollection itemGuids)
        {
            ItemPermissionAccess permAccess = new ItemPermissionAccess(SecurityPermissionConstant.Write, "Item Write");
            ItemPermission itemPerm = new ItemPermission(permAccess, itemGuids);
            GuidCollection collection = itemPerm.Check();

            if (collection != null && collection.Count == itemGuids.Count)
                return true;

            return false;
        }

        public static void DisplayAccessDenied(Page page)
        {
            // Passing true ends the current response after the redirect, so no code after this
            // call runs in the request.
            page.Response.Redirect(StringConstants.AccessDeniedUrl, true);
        }
    }
}
