using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Brareza.NS;
using Brareza.NS.Exceptions;
using Brareza.NS.Logging;
using Brareza.NS.Security;
using Brareza.Common.Collections.Generic;
using Brareza.NS.ContextManagement;
using Brareza.Common;
using Brareza.Database;

namespace Brareza.NS.ItemManagement
{
	/// <summary>
	/// Resolves Brareza NS queries to the GUIDs and items they return from the Brareza NS database.
	/// </summary>
	public class ItemQuery
	{
		#region Private Constructors
		/// <summary>
		/// To prevent external instantiation of this class.
		/// </summary>
		private ItemQuery()
		{
		}
		#endregion
		#region Public Static Methods - ResolveGuids
		/// <summary>
		/// Returns the list of GUIDs that result from the specified Brareza NS query.
		/// </summary>
		/// <param name="query">An Brareza NS query.</param>
		/// <returns>The list of GUIDs that result from the specified Brareza NS query.</returns>
		public static GuidCollection ResolveGuids( string query )
		{
			return (ResolveGuids( query, (ItemQueryParamCollection)null, (ItemPermissionAccessCollection)null, false ));
		}

		/// <summary>
		/// Returns the list of GUIDs that result from the specified Brareza NS query.
		/// </summary>
		/// <param name="query">An Brareza NS query.</param>
		/// <param name="permission">A permission.</param>
		/// <returns>The list of GUIDs that result from the specified Brareza NS query.</returns>
		public static GuidCollection ResolveGuids( string query, ItemPermissionAccess permission )
		{
			if( query == null )
			{
				throw new ArgumentNullException("query", "The specified query parameter is null");
			}

			ItemPermissionAccessCollection permissions = null;
			if( permission != null )
			{
				permissions = new ItemPermissionAccessCollection();
				permissions.Add( permission );
			}

			return (ItemQuery.ResolveGuids( query, null, permissions, false ));
		}

		/// <summary>
		/// Returns the list of GUIDs that result from the specified Brareza NS query.
		/// </summary>
		/// <param name="query">An Brareza NS query.</param>
		/// <param name="permissions">A collection of permissions.</param>
		/// <returns>The list of GUIDs that result from the specified Brareza NS query.</returns>
		public static GuidCollection ResolveGuids( string query, ItemPermissionAccessCollection permissions )
		{
			return (ResolveGuids( query, null, permissions, false ));
		}

		/// <summary>
		/// Returns the list of GUIDs that result from the specified Brareza NS query.
		/// </summary>
		/// <param name="query">An Brareza NS query.</param>
		/// <param name="parameters">A collection of parameters.</param>
		/// <returns>The list of GUIDs that result from the specified Brareza NS query.</returns>
		public static GuidCollection ResolveGuids( string query,
			ItemQueryParamCollection parameters )
		{
			return (ResolveGuids( query, parameters, (ItemPermissionAccessCollection)null, false ));
		}

		/// <summary>
		/// Returns the list of GUIDs that result from the specified Brareza NS query.
		/// </summary>
		/// <param name="query">An Brareza NS query.</param>
		/// <param name="parameters">A collection of parameters.</param>
		/// <param name="permission">A permission.</param>
		/// <returns>The list of GUIDs that result from the specified Brareza NS query.</returns>
		public static GuidCollection ResolveGuids( string query, ItemQueryParamCollection parameters,
			ItemPermissionAccess permission )
		{
			if( query == null )
			{
				throw new ArgumentNullException("query", "The specified query parameter is null");
			}

			ItemPermissionAccessCollection permissions = null;
			if( permission != null )
			{
				permissions = new ItemPermissionAccessCollection();
				permissions.Add( permission );
			}

			return (ResolveGuids( query, parameters, permissions, false ));
		}

		/// <summary>
		/// Returns the list of GUIDs that result from the specified Brareza NS query.
		/// </summary>
		/// <param name="query">An Brareza NS query.</param>
		/// <param name="parameters">A collection of parameters.</param>
		/// <param name="permissions">A collection of permissions.</param>
		/// <returns>The list of GUIDs that result from the specified Brareza NS query.</returns>
		public static GuidCollection ResolveGuids( string query, ItemQueryParamCollection parameters,
			ItemPermissionAccessCollection permissions )
		{
			return ResolveGuids( query, parameters, permissions, false );
		}

		/// <summary>
		/// Returns the list of GUIDs that result from the specified Brareza NS query.
		/// </summary>
		/// <param name="query">An Brareza NS query.</param>
		/// <param name="parameters">A collection of parameters.</param>
		/// <param name="permissions">A collection of permissions.</param>
		/// <param name="handled"></param>
		/// <returns>
		/// The list of GUIDs that result from the specified Brareza NS query.
		/// </returns>
		internal static GuidCollection ResolveGuids(string query,
			ItemQueryParamCollection parameters, ItemPermissionAccessCollection permissions, bool handled)
		{
			// Core overload that the public ResolveGuids overloads call. A null query raises
			// BrireRenNullReferenceException here, not the ArgumentNullException thrown by the public
			// overloads.
			if (query == null)
			{
				throw new BrireRenNullReferenceException("The specified query parameter is null");
			}

			GuidCollection guids = new GuidCollection();

			try
			{
				using (AdminDatabaseContext context = DatabaseContext<AdminDatabaseContext>.GetContext())
				{
					try
					{
						// Create the table to store the GUIDs
						SqlCommand command;
						// ResolveGuidsToTable inserts into this table by name, so the table must
						// exist before that call. Its two columns must match the (Guid, Ordinal)
						// values in that method's insert batch.
						command = (SqlCommand) context.CreateCommand(@"
							create table #resolvedguids (Guid uniqueidentifier, Ordinal int) ");
						command.ExecuteNonQuery();

						// Resolve the GUIDs to the table
						ResolveGuidsToTable(query, "#resolvedguids", parameters, permissions);

						// Get the resolved guids from the table and return them
						command = (SqlCommand) context.CreateCommand(@"
							select Guid, Ordinal from #resolvedguids order by Ordinal");
						using (SqlDataReader reader = command.ExecuteReader())
						{
							while (reader.Read())
							{
								guids.Add(reader.GetGuid(0));
							}
							reader.Close();
						}
					}
					finally
					{
						// The drop runs in the finally block so the table is removed even when
						// resolving fails.
						try
						{
							using (SqlCommand command = (SqlCommand) context.CreateCommand(@"
								drop table #resolvedguids"))
							{
								command.ExecuteNonQuery();
							}
						}
						catch
						{
							// Handle the clean up of the resolved GUIDs table silently
							// so this does not conceal any real exceptions
						}
					}
				}
			}
			catch (BrireRenException)
			{
				throw;
			}
			catch (Exception ex)
			{
				throw new BrireRenException("Unable to query the specified GUIDs from the database", ex);
			}

			return guids;
		}

		/// <summary>
		/// Resolves the specified Brareza NS query to the specified table.
		/// </summary>
		/// <param name="query">An Brareza NS query.</param>
		/// <param name="resolvedGuidTableName">The name of the table to resove the GUIDs to.</param>
		/// <param name="parameters">A collection of parameters.</param>
		/// <param name="permissions">A collection of permissions.</param>
		public static void ResolveGuidsToTable(string query,
			string resolvedGuidTableName,
			ItemQueryParamCollection parameters,
			ItemPermissionAccessCollection permissions)
		{
			if( query == null )
			{
				throw new BrireRenNullReferenceException("The specified query parameter is null");
			}

			try
			{
				using( AdminDatabaseContext context = DatabaseContext<AdminDatabaseContext>.GetContext() )
				{
					// Decode the specified query and trim its white space
					string encodedQuery = ItemQueryTransform.Decode( query );
					// Trimming comes after decoding so that leading white space in the decrypted
					// text does not make the SELECT check below fail.
					encodedQuery = encodedQuery.Trim();

					// Verify that the text of the decoded query is a select statement
					bool validQuery = false;
					// "SELECT" is 6 characters, so the text needs at least one more character to
					// pass. A bare "SELECT" is rejected, and so is anything that does not start
					// with that word in any letter case.
					if( encodedQuery.Length > 6 )
					{
						validQuery = encodedQuery.StartsWith(
							"SELECT",
							StringComparison.OrdinalIgnoreCase );
					}
					if( !validQuery )
					{
						// The decoded query text is written to the log together with the error.
						EventLog.ReportError(
							"The text of the encoded query is invalid (Query: " + encodedQuery + ")",
							"ItemQuery::ResolveGuids" );
						throw new
							BrireRenException( "The text of the encoded query is invalid" );
					}

					// Create the command based on the specified query
					SqlCommand command = (SqlCommand) context.CreateCommand( encodedQuery );

					// Setup the parameters if there are any
					if( parameters != null )
					{
						foreach( ItemQueryParam parameter in parameters )
						{
							// Each case casts Value to the CLR type that matches its SqlDbType.
							// For example, Int needs a boxed int, and a boxed long fails. A
							// mismatch, or a null Value for a value type, throws before the query
							// runs, and the outer catch turns that into an BrireRenException.
							switch( parameter.Type )
							{
								case SqlDbType.BigInt:
									command.Parameters.Add( parameter.Name, parameter.Type ).Value =
										(long)parameter.Value;
									break;
								case SqlDbType.Binary:
								case SqlDbType.Image:
								case SqlDbType.VarBinary:
									command.Parameters.Add( parameter.Name, parameter.Type ).Value =
										(byte[])parameter.Value;
									break;
								case SqlDbType.Bit:
									command.Parameters.Add( parameter.Name, parameter.Type ).Value =
										(bool)parameter.Value;
									break;
								case SqlDbType.Char:
								case SqlDbType.NChar:
								case SqlDbType.NText:
								case SqlDbType.NVarChar:
								case SqlDbType.Text:
								case SqlDbType.VarChar:
									command.Parameters.Add( parameter.Name, parameter.Type ).Value =
										(string)parameter.Value;
									break;
								case SqlDbType.DateTime:
								case SqlDbType.SmallDateTime:
								case SqlDbType.Timestamp:
									command.Parameters.Add( parameter.Name, parameter.Type ).Value =
										(DateTime)parameter.Value;
									break;
								case SqlDbType.Decimal:
								case SqlDbType.Money:
								case SqlDbType.SmallMoney:
									command.Parameters.Add( parameter.Name, parameter.Type ).Value =
										(decimal)parameter.Value;
									break;
								case SqlDbType.Float:
									command.Parameters.Add( parameter.Name, parameter.Type ).Value =
										(double)parameter.Value;
									break;
								case SqlDbType.Int:
									command.Parameters.Add( parameter.Name, parameter.Type ).Value =
										(int)parameter.Value;
									break;
								case SqlDbType.Real:
									command.Parameters.Add( parameter.Name, parameter.Type ).Value =
										(float)parameter.Value;
									break;
								case SqlDbType.SmallInt:
									command.Parameters.Add( parameter.Name, parameter.Type ).Value =
										(short)parameter.Value;
									break;
								case SqlDbType.TinyInt:
									command.Parameters.Add( parameter.Name, parameter.Type ).Value =
										(byte)parameter.Value;
									break;
								case SqlDbType.UniqueIdentifier:
									command.Parameters.Add( parameter.Name, parameter.Type ).Value =
										(Guid)parameter.Value;
									break;
								// Variant is the only type whose value is passed through uncast.
								case SqlDbType.Variant:
									command.Parameters.Add( parameter.Name, parameter.Type ).Value =
										parameter.Value;
									break;
								// Any SqlDbType not listed above is logged and rejected before the
								// query executes.
								default:
									EventLog.ReportError(
										"The specified query parameter is not supported (Parameter: " + parameter.Name + ")",
										"ItemQuery::ResolveGuids" );
									throw new
										BrireRenException( "The specified query parameter is not supported" );
							}
						}
					}

					// Execute the specified query and fill a list of GUIDs
					int ordinal = 0;
					// The list keeps row order and duplicates for the insert. The set holds each
					// GUID once for the security demand.
					List<Guid> guids = new List<Guid>();
					Set<Guid> value = new Set<Guid>();
					using( SqlDataReader reader = command.ExecuteReader() )
					{
						while( reader.Read() )
						{
							// Column 0 of the decoded query must be a uniqueidentifier, or GetGuid
							// throws.
							guids.Add( reader.GetGuid( 0 ) );
							value.Add( reader.GetGuid( 0 ) );
						}
						reader.Close();
					}

					// If specified, perform a forced security check
					Brareza.Common.Collections.Generic.ISet<Guid> demand = null;
					// The security check runs only when at least one permission is given. A null
					// or empty collection keeps every row.
					if( permissions != null && permissions.Count > 0 )
					{
						GuidCollection rights = permissions.GuidCollection;
						demand = SecurityCache.Demand( value, rights );
					}

					// Build the insert batch for the GUIDs that passed the security check
					StringBuilder builder = new StringBuilder(1024);
					foreach( Guid guid in guids )
					{
						// The ordinal is incremented before the security skip, so kept rows keep
						// their original positions. For example, with rows A, B, C and B denied, A
						// is stored as 1 and C as 3; the gap does not matter because readers sort
						// by Ordinal.
						ordinal++;
						if (demand != null && !demand.Contains(guid))
						{
							// skip this guid as it failed the security check
							continue;
						}

						// The table name goes into the SQL text exactly as given, so it must name
						// an existing table with a GUID column followed by an int column. The GUID
						// is written in its default string form inside quotes.
						string commandText = "insert into " + resolvedGuidTableName + " values('" + guid + "', " + ordinal + ")";
						builder.AppendLine(commandText);
					}

					// if builder is empty, we don't have any guids left to insert
					if (0 == builder.Length)
					{
						return;
					}

					// Building insert command...
					SqlCommand command2 = (SqlCommand) context.CreateCommand( builder.ToString() );
					try
					{
						command2.ExecuteNonQuery();
					}
					finally
					{
						command2.Dispose();
					}
				}
			}
			catch( BrireRenException )
			{
				throw;
			}
			catch( Exception ex )
			{
				throw new BrireRenException( "Unable to query the specified GUIDs from the Brareza NS database", ex );
			}
		}
		#endregion

		#region Public Static Methods - ResolveItems
		/// <summary>
		/// Returns the list of items that result from the specified Brareza NS query.
		/// </summary>
		/// <param name="query">An Brareza NS query.</param>
		/// <returns>The list of items that result from the specified Brareza NS query.</returns>
		public static ItemCollection ResolveItems( string query )
		{
			return (ResolveItems( query, null, null, false, false ));
		}

		/// <summary>
		/// Returns the list of items that result from the specified Brareza NS query.
		/// </summary>
		/// <param name="query">An Brareza NS query.</param>
		/// <param name="writeable">Specifies whether the resolved items should be resolved writeable.</param>
		/// <returns>The list of items that result from the specified Brareza NS query.</returns>
		public static ItemCollection ResolveItems( string query, bool writeable )
		{
			return (ResolveItems( query, null, null, false, writeable ));
		}

		/// <summary>
		/// Returns the list of items that result from the specified Brareza NS query.
		/// </summary>
		/// <param name="query">An Brareza NS query.</param>
		/// <param name="permission">A permission.</param>
		/// <returns>The list of items that result from the specified Brareza NS query.</returns>
		public static ItemCollection ResolveItems( string query, ItemPermissionAccess permission )
		{
			return (ResolveItems( query, permission, false ));
		}

		/// <summary>
		/// Returns the list of items that result from the specified Brareza NS query.
		/// </summary>
		/// <param name="query">An Brareza NS query.</param>
		/// <param name="permission">A permission.</param>
		/// <param name="writeable">Specifies whether the resolved items should be resolved writeable.</param>
		/// <returns>The list of items that result from the specified Brareza NS query.</returns>
		public static ItemCollection ResolveItems( string query, ItemPermissionAccess permission, bool writeable )
		{
			if( query == null )
			{
				throw new ArgumentNullException("query", "The specified query parameter is null");
			}

			ItemPermissionAccessCollection permissions = null;
			if( permission != null )
			{
				permissions = new ItemPermissionAccessCollection();
				permissions.Add( permission );
			}

			return (ResolveItems( query, null, permissions, false, writeable ));
		}

		/// <summary>
		/// Returns the list of items that result from the specified Brareza NS query.
		/// </summary>
		/// <param name="query">An Brareza NS query.</param>
		/// <param name="permissions">A collection of permissions.</param>
		/// <returns>The list of items that result from the specified Brareza NS query.</returns>
		public static ItemCollection ResolveItems( string query, ItemPermissionAccessCollection permissions )
		{
			return (ResolveItems( query, null, permissions, false, false ));
		}

		/// <summary>
		/// Returns the list of items that result from the specified Brareza NS query.
		/// </summary>
		/// <param name="query">An Brareza NS query.</param>
		/// <param name="permissions">A collection of permissions.</param>
		/// <param name="writeable">Specifies whether the resolved items should be resolved writeable.</param>
		/// <returns>The list of items that result from the specified Brareza NS query.</returns>
		public static ItemCollection ResolveItems( string query, ItemPermissionAccessCollection permissions, bool writeable )
		{
			return (ResolveItems( query, null, permissions, false, writeable ));
		}

		/// <summary>
		/// Returns the list of items that result from the specified Brareza NS query.
		/// </summary>
		/// <param name="query">An Brareza NS query.</param>
		/// <param name="parameters">A collection of parameters.</param>
		/// <returns>The list of items that result from the specified Brareza NS query.</returns>
		public static ItemCollection ResolveItems( string query, ItemQueryParamCollection parameters )
		{
			return (ResolveItems( query, parameters, null, false, false ));
		}

		/// <summary>
		/// Returns the list of items that result from the specified Brareza NS query.
		/// </summary>
		/// <param name="query">An Brareza NS query.</param>
		/// <param name="parameters">A collection of parameters.</param>
		/// <param name="writeable">Specifies whether the resolved items should be resolved writeable.</param>
		/// <returns>The list of items that result from the specified Brareza NS query.</returns>
		public static ItemCollection ResolveItems( string query, ItemQueryParamCollection parameters, bool writeable )
		{
			return (ResolveItems( query, parameters, null, false, writeable ));
		}

		/// <summary>
		/// Returns the list of items that result from the specified Brareza NS query.
		/// </summary>
		/// <param name="query">An Brareza NS query.</param>
		/// <param name="parameters">A collection of parameters.</param>
		/// <param name="permission">A permission.</param>
		/// <returns>The list of items that result from the specified Brareza NS query.</returns>
		public static ItemCollection ResolveItems( string query, ItemQueryParamCollection parameters,
			ItemPermissionAccess permission )
		{
			return ResolveItems( query, parameters, permission, false );
		}

		/// <summary>
		/// Returns the list of items that result from the specified Brareza NS query.
		/// </summary>
		/// <param name="query">An Brareza NS query.</param>
		/// <param name="parameters">A collection of parameters.</param>
		/// <param name="permission">A permission.</param>
		/// <param name="writeable">Specifies whether the resolved items should be resolved writeable.</param>
		/// <returns>The list of items that result from the specified Brareza NS query.</returns>
		public static ItemCollection ResolveItems( string query, ItemQueryParamCollection parameters,
			ItemPermissionAccess permission, bool writeable )
		{
			if( query == null )
			{
				throw new ArgumentNullException("query", "The specified query parameter is null");
			}

			ItemPermissionAccessCollection permissions = null;
			if( permission != null )
			{
				permissions = new ItemPermissionAccessCollection();
				permissions.Add( permission );
			}

			return (ResolveItems( query, parameters, permissions, false, writeable ));
		}

		/// <summary>
		/// Returns the list of items that result from the specified Brareza NS query.
		/// </summary>
		/// <param name="query">An Brareza NS query.</param>
		/// <param name="parameters">A collection of parameters.</param>
		/// <param name="permissions">A collection of permissions.</param>
		/// <returns>The list of items that result from the specified Brareza NS query.</returns>
		public static ItemCollection ResolveItems( string query, ItemQueryParamCollection parameters,
			ItemPermissionAccessCollection permissions )
		{
			return (ResolveItems( query, parameters, permissions, false, false ));
		}

		/// <summary>
		/// Returns the list of items that result from the specified Brareza NS query.
		/// </summary>
		/// <param name="query">An Brareza NS query.</param>
		/// <param name="parameters">A collection of parameters.</param>
		/// <param name="permissions">A collection of permissions.</param>
		/// <param name="writeable">Specifies whether the resolved items should be resolved writeable.</param>
		/// <returns>The list of items that result from the specified Brareza NS query.</returns>
		public static ItemCollection ResolveItems( string query, ItemQueryParamCollection parameters,
			ItemPermissionAccessCollection permissions, bool writeable )
		{
			return (ResolveItems( query, parameters, permissions, false, writeable ));
		}

		/// <summary>
		/// Returns the list of items that result from the specified Brareza NS query.
		/// </summary>
		/// <param name="query">An Brareza NS query.</param>
		/// <param name="parameters">A collection of parameters.</param>
		/// <param name="permissions">A collection of permissions.</param>
		/// <param name="handled"></param>
		/// <param name="writeable"></param>
		/// <returns>Returns the list of items that result from the specified Brareza NS query.</returns>
		internal static ItemCollection ResolveItems( string query,
			ItemQueryParamCollection parameters, ItemPermissionAccessCollection permissions, bool handled, bool writeable )
		{
			if (query == null)
			{
				EventLog.ReportError( "The specified query parameter is null", "ItemQuery::ResolveItems" );
				throw new BrireRenNullReferenceException("The specified query parameter is null");
			}

			ItemCollection items = new ItemCollection();

			try
			{
				GuidCollection guids = ResolveGuids(query, parameters, permissions, handled);

				// Items are loaded with IgnoreSecurity because any permission filtering has
				// already been applied while resolving the GUIDs.
				ItemLoadFlags flags = ItemLoadFlags.IgnoreSecurity;

				if (writeable)
				{
					// Writeable loading also sets IgnoreAttributes.
					flags |= ItemLoadFlags.Writeable | ItemLoadFlags.IgnoreAttributes;
				}

				// The items follow the order of the GUID collection.
				items = Item.GetItems(guids, flags);
			}
			catch (BrireRenException)
			{
				throw;
			}
			catch (Exception ex)
			{
				// Unexpected exceptions are logged in full before being wrapped.
				EventLog.ReportError( "An unexpected exception has occured (Exception: " + ex.ToString() + ")", "ItemQuery::ResolveItems" );
				throw new BrireRenException( "Unable to query the specified items from the Brareza NS database", ex );
			}

			return (items);
		}
		#endregion
	}
}
