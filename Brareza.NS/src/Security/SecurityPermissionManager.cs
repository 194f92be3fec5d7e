using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Data.SqlClient;
using System.Data;
using System.Security.Principal;
using Brareza.Database;
using Brareza.NS;
using Brareza.NS.ItemManagement;
using Brareza.NS.ItemManagement.DataAccessLayer;
using Brareza.NS.Logging;
using Brareza.NS.Security.DataAccessLayer;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.Configuration;
using Brareza.NS.ContextManagement;
using Brareza.NS.Exceptions;

namespace Brareza.NS.Security
{
	/// <summary>
	/// Summary description for SecurityPermissionManager
	/// </summary>
	public static class SecurityPermissionManager
	{
        /// <summary>
        /// Add a new permission.
        /// </summary>
        /// <param name="permission"></param>
        /// <param name="ordinal"></param>
        public static void Add(ItemPermissionAccess permission, int ordinal)
        {
            // Check parameters.
            if (permission == null)
            {
                // A null permission is logged before it is thrown, so the failure appears in the
                // event log even if the caller swallows the exception.
                EventLog.ReportError("The specified permission parameter is null", "SecurityPermissionManagerService::Add");
                throw new BrireRenNullReferenceException("The specified permission parameter is null");
            }

            // Add the permission.
            Add(
                permission.Identifier,
                permission.Name,
                permission.Description,
                permission.ItemClass,
                Configuration.Core.ProductGuid, // The PP must be aware of this.
                permission.DisplayGroupGuid,
                ordinal);
        }
		
		/// <summary>
		/// Adds the specified permission.
		/// </summary>
		/// <param name="identifier">The unique identifier for this permission.</param>
		/// <param name="name">The permission name. Example; Preview (Not localized).</param>
		/// <param name="description">The permission description. Example; able to preview item.</param>
		/// <param name="itemClassGuid">The type to which this permission applies.</param>
		/// <param name="solutionGuid">The solution registration guid to which this item is associated-with / from which this item is registered.</param>
		/// <param name="displayGroupGuid">The display group guid to which this item belongs.</param>
		/// <param name="ordinal">An integer associated for sorting this item within its register page.</param>
		public static void Add(
            Guid identifier, 
            string name, 
            string description,
            Guid itemClassGuid,
            Guid solutionGuid,
            Guid displayGroupGuid,
            int ordinal)
		{
            // The context is opened before the command and disposed at the end even when the
            // insert fails, so the connection is never left open.
            using (AdminDatabaseContext conn = DatabaseContext<AdminDatabaseContext>.GetContext())
            {
                // Exception message.
                string exceptionMessage;

                int result;

                try
                {
                    // The parameter names are passed in pairs of name and value, and the text of
                    // the EXEC statement fixes the order the stored procedure receives them in, so
                    // the order in which the pairs are listed does not matter.
                    result = DatabaseAbilities.ExecuteNonQuery(
                        CommandType.Text,
                        "EXEC [dbo].[Security_spAddPermission] @Guid, @Solution, @DisplayGroupGuid, @ItemClassGuid, @Name, @Description, @Ordinal",
                        "@Guid", identifier,
                        "@Name", name,
                        "@Description", description,
                        "@ItemClassGuid", itemClassGuid,
                        "@DisplayGroupGuid", displayGroupGuid,
                        "@Solution", solutionGuid,
                        "@Ordinal", ordinal);
                }
                catch (ThreadAbortException)
                {
                    // A thread abort is rethrown as it is, so it is not logged or wrapped as a
                    // product error; it would be raised again at the end of the catch block in any
                    // case.
                    throw;
                }
                catch (Exception e)
                {
                    // Only the identifier goes into the message, and the original exception is
                    // kept as the inner exception, both in the event log and in the exception that
                    // is thrown.
                    exceptionMessage = "Failed to add new permission to database: " + identifier;

                    // Report.
                    EventLog.ReportException(exceptionMessage, e);

                    // Throw exception.
                    throw new BrireRenException(exceptionMessage, e);
                }

                if (result > 0)
                {
                    // Only a call that reports affected rows above zero drops the cached
                    // applicable-permission entry for this item class, so a call that changes
                    // nothing leaves the cache as it is.
                    SecurityPermissionsCache.InvalidateApplicablePermissionForItemClass(identifier, itemClassGuid);
                }
            }
        }
		
		/// <summary>
		/// Adds the specified permission group.
		/// </summary>
		/// <param name="permissionGroupGuid">The permission group's guid.</param>
		/// <param name="nameref">The unique name of the permission group.</param>
		/// <param name="solutionGuid">The solution to which this permission group belong.</param>
		public static void AddDisplayGroup(Guid permissionGroupGuid, string nameref, Guid solutionGuid)
		{
			// Only the name is checked for null; empty GUIDs are passed on to the stored procedure
			// as they are.
			if(nameref == null)
			{
				throw new ArgumentNullException("nameref");
			}
			
			using (AdminDatabaseContext conn = DatabaseContext<AdminDatabaseContext>.GetContext())
			{
				// Create the database connection.
				SqlCommand cmd = (SqlCommand)conn.CreateCommand();
			
				// Specify the database command paremters.
				cmd.Parameters.Add("@Guid", SqlDbType.UniqueIdentifier);
				cmd.Parameters["@Guid"].Value = permissionGroupGuid;
				cmd.Parameters.Add("@NameRef", SqlDbType.NVarChar);
				cmd.Parameters["@NameRef"].Value = nameref;
				cmd.Parameters.Add("@Solution", SqlDbType.UniqueIdentifier);
				cmd.Parameters["@Solution"].Value = solutionGuid;
				
				// Specify that it is a sql text based command.
				cmd.CommandType = CommandType.Text;
				// This does not touch any permission cache, so cached entries that refer to this
				// display group stay as they are until something else invalidates them.
				cmd.CommandText = "EXEC [dbo].[Security_spSetPermissionDisplayGroup] @Guid, @Solution, @NameRef";
				
				try
				{
					// Execute the check.
					cmd.ExecuteNonQuery();
				}
				catch(Exception ex)
				{
					// The full text of the inner exception, including its stack trace, is put into
					// the message, and the exception is also kept as the inner exception.
					string innerEx = ex.ToString();
					string errMsg = string.Format("Unable to create the specified permission group in the database. Inner:{0}.", innerEx);
					throw new BrireRenException(errMsg, ex);
				}
            }
		}
		
		/// <summary>
		/// Removes all permission information from the database.
		/// </summary>
		public static void Clear()
		{
            using (AdminDatabaseContext conn = DatabaseContext<AdminDatabaseContext>.GetContext())
            {
                // The privilege check runs after the context is opened but before the try block,
                // so a caller without the privilege gets the check's own exception and not an
                // BrireRenException.
                SecurityUtilities.PrivilegeCheck(SecurityPrivilegeConstant.ChangeSecurity);
                
                // The cache is invalidated only after the delete succeeds; if the delete fails,
                // the cache keeps the permissions it already held.
                try
				{
					// Create the database connection.
					SqlCommand cmd =
						(SqlCommand)conn.CreateCommand("EXEC [dbo].[Security_spDelPermission] NULL, NULL");
			
					// Execute the check.
					cmd.ExecuteNonQuery();				

					// Invalidate the current cache.
                    SecurityPermissionsCache.Invalidate();
				}
				catch(Exception ex)
				{
					string innerEx = ex.ToString();
					string errMsg = string.Format("Unable to delete all permissions from the database. Inner:{0}.", innerEx);
					// Failures here are logged as warnings, not errors, and then thrown as product
					// errors.
					EventLog.ReportWarning(errMsg, "SecurityPermissionManager::Clear");
					throw new BrireRenException(errMsg, ex);
				}
            }
		}
		
		/// <summary>
		/// Gets the number of permissions in the database.
		/// </summary>
		public static int Count
		{
			get
			{
                using (AdminDatabaseContext conn = DatabaseContext<AdminDatabaseContext>.GetContext())
                {
                    // Reading the count needs the view privilege, while reading single permissions
                    // through GetPermission performs no privilege check.
                    SecurityUtilities.PrivilegeCheck(SecurityPrivilegeConstant.ViewSecurity);
                
                    // This will store the result.
                    int result;
			
                    // Create the database connection.
                    SqlCommand cmd = (SqlCommand)conn.CreateCommand();
			        
                    // Specify the database command paremters.
                    cmd.CommandType = CommandType.Text;
                    cmd.CommandText = "EXEC [dbo].[Security_spGetPermissionCount]";

                    // The cast to int assumes the procedure returns a non-null integer scalar; any
                    // other result type ends up in the catch block and is wrapped.
                    try 
                    {
                        // Run the server stored procedure.
                        result = (int)cmd.ExecuteScalar();
                    } 
                    catch(Exception ex) 
                    {
                        string innerEx = ex.ToString();
                        string errMsg = string.Format("Unable to retrieve the count of permissions in the BrireRen database. Inner:{0}", innerEx);
                        EventLog.ReportWarning(errMsg, "SecurityPermissionManager::Count");
                        throw new BrireRenException(errMsg, ex);
                    }
				
                    // Return the result.
                    return result;
                }
			}
		}
		
		/// <summary>
		/// Retrieve a specified permission by its identifier.
		/// </summary>
		/// <param name="permGuid">The guid of the permission to be retrieved.</param>
		/// <returns></returns>
        [SuppressMessage("Microsoft.Design", "CA1031", Justification = "Preserving behavior; review in the future.")]
        public static ItemPermissionAccess GetPermission(Guid permGuid)
		{
			// The results.
			ItemPermissionAccess result;
			
			try	
			{
				// Prepare the result.
				result = null;

                // Reads only from the cache and never from the database directly, so a permission
                // that is missing from the cache gives null rather than an error.
                PermissionInfoCacheEntry securityPermission = SecurityPermissionsCache.GetSecurityPermission(permGuid);

				if (securityPermission != null)
				{
					result = new ItemPermissionAccess(
                            securityPermission.PermissionGuid, securityPermission.Name, securityPermission.Description, securityPermission.ItemClassGuid, securityPermission.DisplayGroupGuid);
				}
				return result;
			}
			catch(Exception ex)
			{		
				string innerEx = ex.ToString();
				string errMsg = string.Format("Unable to retrieve the specified permission, using its identifer. Guid:{0}. Inner:{1}", permGuid, innerEx);
                EventLog.ReportError(errMsg, "SecurityPermissionManager::GetPermission");
                throw new BrireRenException(errMsg, ex);
			}
		}		

		/// <summary>
		/// Gets the specified permission, made from its name.
		/// </summary>
		/// <param name="permName">The unique name of the permission.</param>
		/// <returns></returns>
        [SuppressMessage("Microsoft.Design", "CA1031", Justification = "Preserving behavior; review in the future.")]
        public static ItemPermissionAccess GetPermission(string permName)
		{
			// The results.
			ItemPermissionAccess result;
			
			try	
			{
				// Prepare the result.
				result = null;

                // The lookup by name goes to the same cache; names that are not known give null.
                PermissionInfoCacheEntry securityPermission = SecurityPermissionsCache.GetSecurityPermission(permName);

				if (securityPermission != null)
				{
                    result = new ItemPermissionAccess(
                            securityPermission.PermissionGuid, 
                            securityPermission.Name, 
                            securityPermission.Description, 
                            securityPermission.ItemClassGuid, 
                            securityPermission.DisplayGroupGuid);
				}
								
				return result;
			}
			catch(Exception ex)
			{		
				string innerEx = ex.ToString();
				// The format labels the name as a Guid, but the value it writes is the name that
				// was passed in.
				string errMsg = string.Format("Unable to retrieve the specified permission, using its name. Guid:{0}. Inner:{1}", permName, innerEx);
                EventLog.ReportError(errMsg, "SecurityPermissionManager::GetPermission");
                throw new BrireRenException(errMsg, ex);
			}
		}		

		/// <summary>
		/// Gets the collection of all security permissions.
		/// </summary>
		public static ItemPermissionAccessCollection GetPermissions()
		{
			// The results.
			ItemPermissionAccessCollection result = new ItemPermissionAccessCollection();
			// This will hold the collection of avaialble permissions.
			List<PermissionInfoCacheEntry> securityPermissions;
			// The permission info to add to the result.
			ItemPermissionAccess permInfo;

			try	
			{
				// Retrieve the collection of permissions.
                securityPermissions = SecurityPermissionsCache.GetSecurityPermissions();
                
				// The list from the cache is copied into a new collection, so callers can change
				// the result without touching the cache.
				foreach(PermissionInfoCacheEntry securityPermission in securityPermissions)
				{
					// Create an instance of the permission info.
					permInfo = new ItemPermissionAccess(
                            securityPermission.PermissionGuid, 
                            securityPermission.Name, 
                            securityPermission.Description, 
                            securityPermission.ItemClassGuid, 
                            securityPermission.DisplayGroupGuid);
					// Add the information to the collection.
					result.Add(permInfo);
				}
			}
			catch(Exception ex)
			{
				string innerEx = ex.ToString();
				string errMsg = string.Format("Unable to retrieve the security permissions. Inner:{0}", innerEx);
                EventLog.ReportError(errMsg);
                throw new BrireRenException(errMsg, ex);
			}

			// Return the result.
			return result;
		}
		
		/// <summary>
		/// Gets the collection of permission info objects which are valid / applicable for the specified type.
		/// </summary>
		/// <param name="itemClassGuid">The guid of the security entity type.</param>
		/// <returns></returns>
		public static ItemPermissionAccessCollection GetPermissionsForItemClass(Guid itemClassGuid)
		{
            // The results.
			ItemPermissionAccessCollection result = new ItemPermissionAccessCollection();
			// This will hold the collection of avaialble permissions.
			IList<Guid> permissionsCollection;
			// The permission info to add to the result.
			ItemPermissionAccess permInfo;
			
			try	
			{
                // Retrieve the collection of permissions.
                permissionsCollection = SecurityPermissionsCache.GetApplicablePermissionsForItemClass(itemClassGuid);

				// Each GUID is resolved through a separate cache lookup, so a permission removed
				// between the two lookups is skipped instead of failing the whole call.
				foreach(Guid permGuid in permissionsCollection)
				{
					// Create an instance of the permission info.
                    permInfo = GetPermission(permGuid);

                    // If the permission has been "possibly" removed from the cache.
				    if (permInfo != null)
				    {
					    result.Add(permInfo);
				    }
				}

				// Return the result.
				return result;
			}
			catch(Exception ex)
			{	
				string innerEx = ex.ToString();
				string errMsg = string.Format("Unable to retrieve security permissions by security entity type guid. Type Guid:{0}. Inner:{1}", itemClassGuid, innerEx);
                // Any failure here is wrapped into an BrireRenException; when the call comes from
                // GetPermissionsForItem, it is wrapped again there.
                EventLog.ReportError(errMsg, "SecurityPermissionManager");
                throw new BrireRenException(errMsg, ex);
			}
		}

		/// <summary>
		/// Retrieves the availbale permissions for specified item.
		/// </summary>
		/// <param name="itemGuid"></param>
		/// <returns></returns>
		public static ItemPermissionAccessCollection GetPermissionsForItem(
			Guid itemGuid)
		{
			// The results.
			ItemPermissionAccessCollection result;

			try
			{
                // The item is first resolved to its class, and permissions apply per class, so
                // every item of the same class gets the same set.
                ItemClassGuidRow itemClassGuidRow = ItemDataAccessLayer.Instance.spItemClassGuidGet(itemGuid);
                result = GetPermissionsForItemClass(itemClassGuidRow.ClassGuid);
			}
			catch(Exception ex)
			{
				string msg = string.Format("Unable to retrieve security permissions for the specified item with GUID '{0}'.", itemGuid);
				EventLog.ReportException(msg, ex);
				throw new BrireRenException(msg, ex);
			}

			// Return the result.
			return result;
		}
		
		/// <summary>
		/// Get a hashtable containing permission groups [Key / Value] = [Guid / NameRef].
		/// </summary>
		[Obsolete("Use generic GetPermissionGroups(). Marked as obsolete in 7.7 (5/22/2015)")]
		public static Hashtable PermissionGroups
		{
			get
			{
				// Create a hashtable to store the results.
				Hashtable result = new Hashtable();
				
				// Retreive the display groups.
				List<SecurityGroupRow> securityPermissionDisplayGroups;
				
				try
				{
					securityPermissionDisplayGroups = SecurityDataAccessLayer.Instance.spGetSecurityPermissionDisplayGroups();
					
					// A null result from the data layer gives an empty table. A duplicate GUID
					// makes Hashtable.Add throw, and that is reported as a group-retrieval
					// failure.
					if (securityPermissionDisplayGroups != null)
					{
						foreach(SecurityGroupRow securityPermissionDisplayGroup in securityPermissionDisplayGroups)
						{
							// Populate the hashtable.
							result.Add(securityPermissionDisplayGroup.Guid, securityPermissionDisplayGroup.LocalisedName ?? securityPermissionDisplayGroup.NameRef);
						}
					}
				}
				catch(Exception e)
				{
					string innerException = e.ToString();
					string errorMessage = string.Format("Unable to retrieve the security privilege groups. Inner:{0}", innerException);
					throw new BrireRenException(errorMessage, e);
				}
				
				// Return the result.
				return result;
			}
		}

        /// <summary>
        /// Gets a dictionary of <see cref="Guid"/>/<see cref="string"/> of permission groups.
        /// </summary>
        /// <returns>A dictionary containing <see cref="Guid"/>/<see cref="string"/> of permission groups.</returns>
        [SuppressMessage("Microsoft.Design", "CA1031", Justification = "Preserving behavior; review in the future.")]
        public static IDictionary<Guid, string> GetPermissionGroups()
        {
            try
            {
                List<SecurityGroupRow> securityPermissionDisplayGroups = SecurityDataAccessLayer.Instance.spGetSecurityPermissionDisplayGroups();

                // A null or empty result gives a new empty dictionary, never null.
                if (securityPermissionDisplayGroups == null || securityPermissionDisplayGroups.Count <= 0)
                {
                    return new Dictionary<Guid, string>();
                }

                // The capacity is set to the row count, so filling the dictionary never has to
                // resize it.
                Dictionary<Guid, string> permissionGroups = new Dictionary<Guid, string>(securityPermissionDisplayGroups.Count);

                foreach (SecurityGroupRow securityPermissionDisplayGroup in securityPermissionDisplayGroups)
                {
                    // A duplicate group GUID makes Add throw an ArgumentException, which the catch
                    // block logs and wraps.
                    permissionGroups.Add(securityPermissionDisplayGroup.Guid, securityPermissionDisplayGroup.LocalisedName ?? securityPermissionDisplayGroup.NameRef);
                }

                return permissionGroups;
            }
            catch (Exception ex)
            {
                EventLog.ReportException("Unable to retrieve the security permission groups.", ex);
                throw new BrireRenException("Unable to retrieve the security permission groups.", ex);
            }
        }

		/// <summary>
		/// Removes the specified permission from the database.
		/// </summary>
		/// <param name="permissionGuid">The guid of the permission to be removed.</param>
		/// <param name="productGuid">The guid of the product from which the permission was added. Can be Guid.Empty.</param>
		public static void Remove(Guid permissionGuid, Guid productGuid)
		{
            // This overload always removes the assignments together with the permission.
            Remove(permissionGuid, productGuid, true);
		}

		/// <summary>
		/// Removes the specified permission from the database.
		/// </summary>
		/// <param name="permissionGuid">The guid of the permission to be removed.</param>
        /// <param name="productGuid">The guid of the product from which the permission was added. Can be Guid.Empty.</param>
		/// <param name="deleteAssignments">Flag indicating if the assigned permissions should also be removed.</param>
        [SuppressMessage("Microsoft.Design", "CA1031", Justification = "Preserving behavior; review in the future.")]
        public static void Remove(Guid permissionGuid, Guid productGuid, bool deleteAssignments)
        {
            // This one GUID is refused before any database work is done, so no cache is
            // invalidated and nothing is logged for it.
            if (permissionGuid == new Guid("ffffffff-ffff-ffff-ffff-ffffffffffff"))
            {
                throw new BrireRenException("Attempted to delete full control permission. This permission cannot be deleted.");
            }
			
            try
			{
                using (AdminDatabaseContext conn = DatabaseContext<AdminDatabaseContext>.GetContext())
                {
                    // Create the database connection.
                    SqlCommand cmd = (SqlCommand)conn.CreateCommand();
			
                    // Specify the database command paremters.
                    cmd.Parameters.Add("@Guid", SqlDbType.UniqueIdentifier).Value = permissionGuid;
                    cmd.Parameters.Add("@ProductGuid", SqlDbType.UniqueIdentifier).Value = productGuid;
				
                    // Specify that it is a sql text based command.
                    string commandSql;

                    // The flag only selects the stored procedure; both take the same two
                    // parameters.
                    if (deleteAssignments)
                    { 
                        commandSql = "EXEC [dbo].[Security_spDelPermissionAndAssignments] @Guid, @ProductGuid";
                    }
                    else
                    {
                        commandSql = "EXEC [dbo].[Security_spDelPermission] @Guid, @ProductGuid";
                    }                                        

                    cmd.CommandType = CommandType.Text;
                    cmd.CommandText = commandSql;
				
                    // Execute the check.
                    cmd.ExecuteNonQuery();
                }

                // Invalidate any cache so that it is properly rebuilt.
                SecurityCache.Invalidate();
                // Both the general security cache and the permissions cache are cleared after the
                // connection is disposed. If either invalidation throws, that is also reported as
                // a delete failure.
                SecurityPermissionsCache.Invalidate();
            }
            catch (Exception ex)
            {
                string innerEx = ex.ToString();
                string errMsg = string.Format("Unable to delete the permission to the database. Guid:{0}. Inner:{1}.", permissionGuid, innerEx);
                EventLog.ReportError(errMsg, "SecurityPermissionManager::Remove");
                throw new BrireRenException(errMsg, ex);
            }
				
		}
		
		/// <summary>
		/// Removes the specified display group, and its assigned permissions, from the database.
		/// </summary>
		/// <param name="displayGroupGuid">The guid of the specified display group.</param>
        /// <param name="productGuid">The guid of the product from which the permission was added. Can be Guid.Empty.</param>
        public static void RemoveDisplayGroup(Guid displayGroupGuid, Guid productGuid)
		{
			try
			{
                using (AdminDatabaseContext conn = DatabaseContext<AdminDatabaseContext>.GetContext())
                {
                    // Create the database connection.
                    SqlCommand cmd = (SqlCommand)conn.CreateCommand();

                    // Specify the database command paremters.
                    cmd.Parameters.Add("@Guid", SqlDbType.UniqueIdentifier).Value = displayGroupGuid;
                    cmd.Parameters.Add("@ProductGuid", SqlDbType.UniqueIdentifier).Value = productGuid;

                    // Specify that it is a sql text based command.
                    cmd.CommandType = CommandType.Text;
                    // The permissions cache is invalidated after the delete, since the summary says
                    // the group's permissions are removed as well.
                    cmd.CommandText = "EXEC [dbo].[Security_spDelPermissionDisplayGroup] @Guid, @ProductGuid";

                    // Execute the check.
                    cmd.ExecuteNonQuery();
                }

                // Invalidate the current cache.
                SecurityPermissionsCache.Invalidate();
			}
			catch(Exception ex)
			{
				string innerEx = ex.ToString();
				string errMsg = string.Format("Unable to delete the specified permission display group '{0}'. Inner:{1}", displayGroupGuid, innerEx);
				throw new BrireRenException(errMsg, ex);
			}
		}

		/// <summary>
		/// Updates the specified permission in the BrireRen database.
		/// </summary>
		/// <param name="permission"></param>
		public static void Set(ItemPermissionAccess permission)
		{
			// Check the parameter.
			if (permission == null)
			{
                throw new BrireRenNullReferenceException("The specified permission parameter is null.");
			}

			// The product GUID and the ordinal are read from the cache before the update; for a
			// permission not in the cache they fall back to Guid.Empty and 0.
			Guid productGuid = GetPermissionProductGuid(permission);
			int ordinal = GetPermissionOrdinal(permission);

			// Update the permission.
			Set(permission, productGuid, ordinal);
		}
		
		/// <summary>
		/// Updates the specified permission in the BrireRen database.
		/// </summary>
		/// <param name="permission"></param>
		/// <param name="solutionGuid">The guid of the solution from which the permission will be adopted.</param>
		/// <param name="ordinal"></param>
		public static void Set(ItemPermissionAccess permission, Guid solutionGuid, int ordinal)
		{
			// Check the parameter.
			if (permission == null)
			{
                throw new BrireRenNullReferenceException("The specified permission parameter is null.");
			}
			
			try
			{
                using (AdminDatabaseContext conn = DatabaseContext<AdminDatabaseContext>.GetContext())
                {
                    // Create the database connection.
                    SqlCommand cmd = (SqlCommand)conn.CreateCommand(" EXEC [dbo].[Security_spSetPermission] @Guid, @Solution, @DisplayGroupGuid, @ItemClassGuid, @Name, @Description, @Ordinal");
			
                    // Specify the database command paremters.
                    cmd.Parameters.Add("@Guid", SqlDbType.UniqueIdentifier);
                    cmd.Parameters["@Guid"].Value = permission.Identifier;
                    cmd.Parameters.Add("@Name", SqlDbType.NVarChar);
                    cmd.Parameters["@Name"].Value = permission.Name;
                    cmd.Parameters.Add("@Description", SqlDbType.NVarChar);
                    cmd.Parameters["@Description"].Value = permission.Description;
                    cmd.Parameters.Add("@Solution", SqlDbType.UniqueIdentifier);
                    cmd.Parameters["@Solution"].Value = solutionGuid;
                    cmd.Parameters.Add("@ItemClassGuid", SqlDbType.UniqueIdentifier);
                    cmd.Parameters["@ItemClassGuid"].Value = permission.ItemClass;
                    cmd.Parameters.Add("@DisplayGroupGuid", SqlDbType.UniqueIdentifier);
                    cmd.Parameters["@DisplayGroupGuid"].Value = permission.DisplayGroupGuid;
                    cmd.Parameters.Add("@Ordinal", SqlDbType.Int);
                    cmd.Parameters["@Ordinal"].Value = ordinal;

                    // Execute the check.
                    cmd.ExecuteNonQuery();
                }
				
				// Invalidate the current cache.
                SecurityPermissionsCache.Invalidate();

            }
			catch(Exception ex)
			{
				// The identifier is formatted in braces style, for example {xxxxxxxx-...}. The
				// exception goes only into the message text; it is not passed on as an inner
				// exception, and nothing is logged here.
				string errMsg = string.Format("Unable to updated the specified permission {0}. Inner:{1}", 
					permission.Identifier.ToString("B"), ex);
				throw new BrireRenException(errMsg);				
			}
		}
		
		/// <summary>
		/// Gets the ordinal for the specified permission object.
		/// </summary>
		/// <param name="permission"></param>
		/// <returns></returns>
		public static int GetPermissionOrdinal(ItemPermissionAccess permission)
		{
			// Check the parameter.
			if (permission == null)
			{
                throw new BrireRenNullReferenceException("The specified permission parameter is null.");
			}
		
			return GetPermissionOrdinal(permission.Identifier);
		}		
		
		/// <summary>
		/// Gets the ordinal for the specified permission guid.
		/// </summary>
		/// <param name="permissionGuid">The permission identifier.</param>
		/// <returns></returns>
		public static int GetPermissionOrdinal(Guid permissionGuid)
		{
			// Prepare the result.
			int result = 0;

            // A permission that is not in the cache gives 0, the same value as a real ordinal of
            // 0.
            PermissionInfoCacheEntry securityPermission = SecurityPermissionsCache.GetSecurityPermission(permissionGuid);

			if (securityPermission != null)
			{
                result = securityPermission.Ordinal; 
            }
			// Return the result.
			return result;		
		}		

		/// <summary>
		/// Gets the product GUID for the specified permission's guid.
		/// </summary>
		/// <param name="permissionGuid">The guid of the specified permission.</param>
		/// <returns>The guid of the specified product guid.</returns>
		public static Guid GetPermissionProductGuid(Guid permissionGuid)
		{
			// Prepare the result.
            PermissionInfoCacheEntry securityPermission = SecurityPermissionsCache.GetSecurityPermission(permissionGuid);

            // Guid.Empty is returned when the permission is not in the cache, and that matches the
            // "Can be Guid.Empty" product value that the Remove methods accept.
            Guid result = Guid.Empty;
			if (securityPermission != null)
			{
                result = securityPermission.SolutionGuid;
			}
			
			// Return the result.
			return result;		
		}
		
		/// <summary>
		/// Gets the product GUID for the specified permission.
		/// </summary>
		/// <param name="permission"></param>
		/// <returns></returns>
		public static Guid GetPermissionProductGuid(ItemPermissionAccess permission)
		{
			// Check the parameter.
			if (permission == null)
			{
                throw new BrireRenNullReferenceException("The specified permission parameter is null.");
			}
		
			return GetPermissionProductGuid(permission.Identifier);
		}

    }
}
