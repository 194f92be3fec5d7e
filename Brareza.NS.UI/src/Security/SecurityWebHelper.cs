using System;
using System.Collections.Generic;
using System.Web;

using Brareza.NS.ItemManagement;
using Brareza.NS.Security;

namespace Brareza.NS.UI.Security
{
	/// <summary>
	/// <para>Security helper methods and constants associated with ASP.net part of Security.</para>
	/// </summary>
	public static class SecurityWebHelper
	{
		#region Redirection Helpers

		#region Access Denied Redirection Helpers

		/// <summary>
		/// Redirects to the appropriate Access Denied page in the context of the current request.
		/// </summary>
		public static void AccessDeniedRedirect()
		{
			// Every overload ends in the two-argument form. Guid.Empty means no item is named on
			// the access denied page.
			AccessDeniedRedirect(Guid.Empty, AccessDeniedErrorType.Instruction);
		}

		/// <summary>
		/// Redirects to the appropriate Access Denied page in the context of the current request.
		/// Uses the provided itemGuid as the item for any security-related error message.
		/// </summary>
		/// <param name="itemGuid">Guid.Empty if the Access Denied error is not a result of an item read permission.  <c>itemGuid</c> of the item on which access was denied otherwise.</param>
		public static void AccessDeniedRedirect(Guid itemGuid)
		{
			AccessDeniedRedirect(itemGuid, AccessDeniedErrorType.Instruction);
		}

		/// <summary>
		/// Redirects to the Access Denied page in the context of the current request.
		/// Uses the provided <see cref="AccessDeniedErrorType"/> to determine which message should be presented in 
		/// the case where item information is not available from which to conclude.
		/// </summary>
		/// <param name="accessErrorType">Defines which Access Denied scenario the method is addressing.</param>
		public static void AccessDeniedRedirect(AccessDeniedErrorType accessErrorType)
		{
			AccessDeniedRedirect(Guid.Empty, accessErrorType);
		}

		/// <summary>
		/// Redirects to the appropriate Access Denied page in the context of the current request.
		/// Uses the provided <paramref name="itemGuid"/> as the item for any security-related error message 
		/// and uses <paramref name="accessErrorType"/> to determine which message should be presented 
		/// in the case where item information is not available from which to conclude.
		/// </summary>
		/// <param name="itemGuid">Guid.Empty if the Access Denied error is not a result of an item read permission.  <c>itemGuid</c> of the item on which access was denied otherwise.</param>
		/// <param name="accessErrorType">Defines which Access Denied scenario the method is addressing.</param>
		public static void AccessDeniedRedirect(Guid itemGuid, AccessDeniedErrorType accessErrorType)
		{
			List<string> urlParams = new List<string>();

			// A non-empty item guid takes precedence. The error type is then left out of the query
			// string whatever accessErrorType says.
			if(Guid.Empty != itemGuid)
			{
				urlParams.Add(string.Format("ItemGuid={0}", HttpUtility.UrlEncode(itemGuid.ToString())));
			}
			else if (AccessDeniedErrorType.Instruction != accessErrorType) // AccessDeniedErrorType.Instruction is the default value for ItemGuid
			{
				// Only DataClassRead gets here, since Instruction is the page default and adds
				// nothing.
				urlParams.Add(string.Format("Error={0}", HttpUtility.UrlEncode(GetAccessDeniedErrorTypeString(accessErrorType)))); 
			}

			// Example: an item guid gives "/Brareza/NS/access_denied.aspx?ItemGuid=<guid>".
			// Guid.Empty with DataClassRead gives "...access_denied.aspx?Error=DataClassRead".
			// Guid.Empty with Instruction gives the bare page.
			string parameters = string.Join("&", urlParams.ToArray());
			string target = "/Brareza/NS/access_denied.aspx" + (string.IsNullOrEmpty(parameters) ? string.Empty : "?" + parameters);
			// This needs a live request, because HttpContext.Current is null outside one. Redirect
			// with only a URL ends the current response, so a caller's code after this point
			// usually does not run.
			HttpContext.Current.Response.Redirect(target);
		}

		/// <summary>
		/// Gets the string version of an <see cref="AccessDeniedErrorType"/> to use as a query string parameter in the access denied redirect.
		/// </summary>
		/// <param name="accessErrorType">The enumeration that defines the access denied scenario.</param>
		/// <returns>An string to use as a query string parameter for the access denied redirect.</returns>
		static private string GetAccessDeniedErrorTypeString(AccessDeniedErrorType accessErrorType)
		{
			// Default equals Instruction, so it maps too. Any other integer cast to the enum
			// throws.
			switch (accessErrorType)
			{
				case AccessDeniedErrorType.DataClassRead:
					return "DataClassRead";

				case AccessDeniedErrorType.Instruction:
					return "Instruction";

				default:
					throw new ArgumentException("Unexpected access denied error type.", "type");
			}
		}

		/// <summary>
		/// <para>A enumeration of commonly used Access Denied error types.</para>
		/// <para>Default: <see cref="AccessDeniedErrorType.Instruction"/> which indicates that the access denied 
		/// is due to item security.</para>
		/// </summary>
		public enum AccessDeniedErrorType
		{
			/// <summary>
			/// The access denied scenario is due to item-level security.
			/// </summary>
			Instruction = 0,

			/// <summary>
			/// The access denied is based on data-class security.
			/// </summary>
			DataClassRead = 1,

			/// <summary>
			/// The access denied scenario is due to item-level security.
			/// </summary>
			Default = Instruction
		}

		#endregion
		#endregion

		#region EnsureItemAccess Methods
		/// <summary>
		/// <para>Checks against read permission for the given item, and redirects to the access denied page (<seealso cref="AccessDeniedRedirect()"/>) if demand fails.</para>
		/// </summary>
		/// <param name="itemGuid"><c>itemGuid</c> of the item asked for permissions on.</param>
		/// <returns>Boolean indicating demand success: <c>true</c> is redirect is not taking place (which means that <paramref name="itemGuid"/> read permissions are presend), <c>false</c> if redirect is in progress.</returns>
		public static bool EnsureItemAccess(Guid itemGuid)
		{
			return EnsureItemAccess(itemGuid, AccessDeniedErrorType.Instruction);
		}

		/// <summary>
		/// <para>Checks against read permission for the given item, and redirects to the access denied page (<seealso cref="AccessDeniedRedirect()"/>) if demand fails.</para>
		/// </summary>
		/// <param name="itemGuid"><c>itemGuid</c> of the item asked for permissions on.</param>
		/// <param name="accessErrorType">Defines which Access Denied scenario the method is addressing.</param>
		/// <returns>Boolean indicating demand success: <c>true</c> is redirect is not taking place (which means that <paramref name="itemGuid"/> read permissions are presend), <c>false</c> if redirect is in progress.</returns>
		public static bool EnsureItemAccess(Guid itemGuid, AccessDeniedErrorType accessErrorType)
		{
			// The overloads without a permissions argument demand Read only.
			List<Guid> permissions = new List<Guid>();
			permissions.Add(SecurityPermissionConstant.Read);

			return EnsureItemAccess(itemGuid, permissions, accessErrorType);
		}

		/// <summary>
		/// Checks against given permissions to an item, and redirects to the access denied page (<see cref="SecurityWebHelper.AccessDeniedRedirect()"/>) if demand fails.  The method uses the default <see cref="AccessDeniedErrorType"/>, <see cref="AccessDeniedErrorType.Instruction"/>.
		/// </summary>
		/// <param name="itemGuid">The <c>itemGuid</c> of the item asked for permissions on.</param>
		/// <param name="permissions">Permissions to be checked.</param>
		/// <returns>Boolean indicating demand success: <c>true</c> if permissions are present, <c>false</c> if redirect is in progress.</returns>
		public static bool EnsureItemAccess(Guid itemGuid, IEnumerable<Guid> permissions)
		{
			return EnsureItemAccess(itemGuid, permissions, AccessDeniedErrorType.Instruction);
		}

		/// <summary>
		/// Checks against given permissions to an item, and redirects to the access denied page (<see cref="SecurityWebHelper.AccessDeniedRedirect()"/>) if demand fails.
		/// </summary>
		/// <param name="itemGuid">The <c>itemGuid</c> of the item asked for permissions on.</param>
		/// <param name="permissions">Permissions to be checked.</param>
		/// <param name="accessErrorType">Defines which Access Denied scenario the method is addressing.</param>
		/// <returns>Boolean indicating demand success: <c>true</c> if permissions are present, <c>false</c> if redirect is in progress.</returns>
		public static bool EnsureItemAccess(Guid itemGuid, IEnumerable<Guid> permissions, AccessDeniedErrorType accessErrorType)
		{
			// Null permissions throw before any demand or redirect takes place.
			if (null == permissions) throw new ArgumentNullException("permissions");

			// Demand works on sets, so the single guid is wrapped in one. Its result can then be
			// tested with Contains on that same guid.
			Common.Collections.Generic.Set<Guid> itemGuids = new Brareza.Common.Collections.Generic.Set<Guid>();
			itemGuids.Add(itemGuid);

			Common.Collections.Generic.Set<Guid> demands = new Brareza.Common.Collections.Generic.Set<Guid>(permissions);

			// Access counts as granted only when the result holds itemGuid. Any other result,
			// including an empty one, redirects.
			if (SecurityCache.Demand(itemGuids, demands).Contains(itemGuid))
			{
				return true;
			}

			AccessDeniedRedirect(itemGuid, accessErrorType);
			return false;
		}

		/// <summary>
		/// Checks instanceof for item against a class or implementation, check against read permission for the given item, and redirects to the access denied page (<seealso cref="AccessDeniedRedirect()"/>) if demand fails.
		/// </summary>
		/// <typeparam name="T">Type to be inspected for item compliance via instanceof.</typeparam>
		/// <param name="itemGuid"><c>itemGuid</c> of the item asked for permissions on and tested for instanceof.</param>
		/// <returns>Boolean indicating demand success: <c>true</c> is redirect is not taking place (which means that <paramref name="itemGuid"/> item is valid), <c>false</c> if redirect is in progress.</returns>
		public static bool EnsureItemAccess<T>(Guid itemGuid)
		{
			return EnsureItemAccess<T>(itemGuid, AccessDeniedErrorType.Instruction);
		}

		/// <summary>
		/// Checks instanceof for item against a class or implementation, check against read permission for the given item, and redirects to the access denied page (<seealso cref="AccessDeniedRedirect()"/>) if demand fails.
		/// </summary>
		/// <typeparam name="T">Type to be inspected for item compliance via instanceof.</typeparam>
		/// <param name="itemGuid"><c>itemGuid</c> of the item asked for permissions on and tested for instanceof.</param>
		/// <param name="accessErrorType">An <see cref="AccessDeniedErrorType"/> value that describes the access denied scenario for redirection.</param>
		/// <returns>Boolean indicating demand success: <c>true</c> is redirect is not taking place (which means that <paramref name="itemGuid"/> item is valid), <c>false</c> if redirect is in progress.</returns>
		public static bool EnsureItemAccess<T>(Guid itemGuid, AccessDeniedErrorType accessErrorType)
		{
			List<Guid> permissions = new List<Guid>();
			permissions.Add(SecurityPermissionConstant.Read);

			return EnsureItemAccess<T>(itemGuid, permissions, accessErrorType);
		}

		/// <summary>
		/// <para>Checks instanceof for item against a class or implementation, check against read permission for the given item, and redirects to the access denied page (<seealso cref="AccessDeniedRedirect()"/>) if demand fails.</para>
		/// <para>The method uses the default <see cref="AccessDeniedErrorType"/>, <see cref="AccessDeniedErrorType.Instruction"/>.</para>
		/// </summary>
		/// <typeparam name="T">Type to be inspected for item compliance via instanceof.</typeparam>
		/// <param name="itemGuid">The <c>itemGuid</c> of the item asked for permissions on and tested for instanceof.</param>
		/// <param name="permissions">Permissions to be checked.</param>
		/// <returns>Boolean indicating demand success: <c>true</c> if permissions are present, <c>false</c> if redirect is in progress.</returns>
		public static bool EnsureItemAccess<T>(Guid itemGuid, IEnumerable<Guid> permissions)
		{
			return EnsureItemAccess<T>(itemGuid, permissions, AccessDeniedErrorType.Instruction);
		}

		/// <summary>
		/// Checks instanceof for item against a class or implementation, check against read permission for the given item, and redirects to the access denied page (<seealso cref="AccessDeniedRedirect()"/>) if demand fails.
		/// </summary>
		/// <typeparam name="T">Type to be inspected for item compliance via instanceof.</typeparam>
		/// <param name="itemGuid">The <c>itemGuid</c> of the item asked for permissions on and tested for instanceof.</param>
		/// <param name="permissions">Permissions to be checked.</param>
		/// <param name="accessErrorType">An <see cref="AccessDeniedErrorType"/> value that describes the access denied scenario for redirection.</param>
		/// <returns>Boolean indicating demand success: <c>true</c> if permissions are present, <c>false</c> if redirect is in progress.</returns>
		public static bool EnsureItemAccess<T>(Guid itemGuid, IEnumerable<Guid> permissions, AccessDeniedErrorType accessErrorType)
		{
			if (null == permissions) throw new ArgumentNullException("permissions");
			
			// The permission demand runs before the type check. If it fails, the redirect has
			// already happened inside, so this returns without redirecting a second time.
			if (!EnsureItemAccess(itemGuid, permissions, accessErrorType))
			{
				return false;
			}

			// The check uses typeof(T).GUID, so T's GUID must match the one the item store
			// records. For an interface it asks whether the item implements it; for a class,
			// whether the item is an instance of it.
			if (typeof(T).IsInterface)
			{
				if (Brareza.NS.ItemManagement.ItemHelper.ItemGuidImplementsInterfaceGuid(itemGuid, typeof (T).GUID)) return true;
			}
			else if (typeof(T).IsClass)
			{
				if (Brareza.NS.ItemManagement.ItemHelper.IsItemInstanceOfClass(itemGuid, typeof (T).GUID)) return true;
			}

			// This is reached when the item fails the type check, or when T is neither interface
			// nor class, such as a struct or enum. Both cases redirect with the caller's error
			// type.
			AccessDeniedRedirect(itemGuid, accessErrorType);
			return false;
		}
		#endregion
	}
}
