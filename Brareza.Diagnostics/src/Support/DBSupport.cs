/*
 * Builds SQL Server connections from configuration settings and turns GUIDs into display names
 * through a small in-memory cache. CreateConnection reads the server and catalog and returns null
 * if either is missing. It uses SQL authentication when both a user name and a password are
 * available; otherwise it uses integrated security, opening through OpenImpersonated and falling
 * back to a plain Open. OpenImpersonated runs the open on a helper thread that logs on as the
 * configured application identity, then rethrows any captured exception on the caller's thread.
 * GetGuidNames queries current and deleted item names over connections from CreateConnection and
 * caches the result under a lock.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Threading;

namespace Brareza.Diagnostics.Support
{
	public sealed class DBSupport
	{
		private DBSupport()
		{
		}

		/// <summary>
		/// Returns null instead of throwing when server or catalog is not configured or when
		/// opening fails. When openConnection is false, the connection comes back unopened and no
		/// open is tried.
		/// </summary>
		public static SqlConnection CreateConnection(bool openConnection)
		{
			string server = GetDbServer ();
			if (server == null)
				return null;

			string catalog = GetDbCatalog ();
			if (catalog == null)
				return null;

			string user = GetDbUser();
			string password = GetDbPassword();

			SqlConnection connection;
			string connectionString;

			// An empty user name or a missing password selects integrated security, even if the
			// other value is set.
			if (user != null && user.Length > 0 && password != null)
			{
				connectionString = string.Format(
					@"Data Source=""{0}"";Initial Catalog=""{1}"";User ID=""{2}"";Password=""{3}"";",
					server,
					catalog,
					user,
					password );

				connection = new SqlConnection( connectionString );

				try
				{
					if ( openConnection )
						connection.Open();
				}
				catch
				{
					// Any failure to open is reported only as a null result, so the caller never
					// sees the exception.
					return null;
				}
			}
			else
			{
				connectionString = string.Format(
					@"Data Source=""{0}"";Initial Catalog=""{1}"";Integrated Security=""SSPI"";",
					server,
					catalog );

				connection = new SqlConnection( connectionString );

				try
				{
					if ( openConnection )
						OpenImpersonated( connection );
				}
				catch
				{
					// If the impersonated open throws, for example because the logon fails, a
					// plain Open under the thread's own identity is tried before returning null.
					try
					{
						connection.Open();
					}
					catch
					{
						return null;
					}
				}
			}

			return connection;
		}

		/// <summary>
		/// Returns an unopened connection, or null when server or catalog is not configured.
		/// </summary>
		public static SqlConnection CreateConnection()
		{
			return CreateConnection( false );
		}

 		/// <summary>
 		/// Blocks until the open has finished on a helper thread; an exception raised there is
 		/// rethrown here.
 		/// </summary>
 		public static void OpenImpersonated( SqlConnection connection )
		{
			OpenImpersonatedHandler	handler = new OpenImpersonatedHandler( connection );
			handler.OpenImpersonated();
		}
		
		/// <summary>
		/// Carries the connection to the worker thread and any exception back from it; one instance
		/// serves one open.
		/// </summary>
		private class OpenImpersonatedHandler
		{
			/// <summary>
			/// Win32 logon type for a network clear-text logon and the default logon provider,
			/// passed to LogonUser.
			/// </summary>
			private const int	Logon32LogonNetworkCleartext = 8;
			private const int	Logon32ProviderDefault = 0;

			[DllImport("Advapi32.dll", SetLastError=true, CharSet=CharSet.Unicode)]
			private static extern int LogonUser( 
				string username,
				string domain,
				string password,
				int logonType,
				int logonProvider,
				out IntPtr token );
	

			[DllImport("Advapi32.dll")]
			private static extern int RevertToSelf();

			[DllImport("Advapi32.dll", SetLastError=true, CharSet=CharSet.Auto)]
			private static extern bool DuplicateToken(
				IntPtr existingTokenHandle,
				int securityImpersonationLevel,
				ref IntPtr duplicateTokenHandle);

			[DllImport("Kernel32.dll", SetLastError=true, CharSet=CharSet.Auto)]
			private static extern int CloseHandle(
				IntPtr token );

			private SqlConnection connection;
			private Exception exception;

			public OpenImpersonatedHandler( SqlConnection connection )
			{
				this.connection = connection;
			}

			public void OpenImpersonated()
			{
				Thread	thread;

				// Suppressing execution-context flow keeps the caller's context, including any
				// impersonation, from carrying into the new thread. The worker therefore starts
				// under the process identity.
				using ( ExecutionContext.SuppressFlow() )
				{
					thread = new Thread( new ThreadStart(OpenImpersonatedAsync) );
					thread.IsBackground = true;
					thread.Start();

					// Join makes the call synchronous, so the exception field is read only after
					// the worker has finished writing it.
					thread.Join();
				}

				// Rethrowing here resets the stack trace to this method rather than the worker's
				// frame.
				if ( exception != null )
					throw exception;
			}

			/// <summary>
			/// Runs on the worker thread. Every failure is stored in exception rather than left
			/// unhandled, because an unhandled exception on a thread would end the process.
			/// </summary>
			private void OpenImpersonatedAsync()
			{
				try
				{
					string user;
					string password;
					ConfigurationSupport.GetAppIdentity( out user, out password );

					string domain;
					// The name splits at the first backslash: "CORP\svc" gives domain "CORP" and
					// user "svc"; without a backslash, domain is null.
					int index = user.IndexOf( '\\' );
					if ( index >= 0 )
					{
						domain = user.Substring( 0, index );
						user = user.Substring( index+1 );
					}
					else
					{
						domain = null;
					}

					string	currentUser;
					string	currentDomain;

					WindowsIdentity		currentId = WindowsIdentity.GetCurrent();

					currentUser = currentId.Name;
					index = currentUser.IndexOf( '\\' );
					if ( index >= 0 )
					{
						currentDomain = currentUser.Substring( 0, index );
						currentUser = currentUser.Substring( index+1 );
					}
					else
					{
						currentDomain = null;
					}

					// No logon is needed when the worker already runs as the configured account
					// (compared case-sensitively) or when no user name is configured. In those
					// cases the connection opens under the current identity.
					if ( ( currentUser == user && currentDomain == domain ) ||
						string.IsNullOrEmpty(user) )
					{
						connection.Open();
						return;
					}

					IntPtr token = IntPtr.Zero;

					try
					{
						if ( LogonUser( 
							user,
							domain,
							password,
							Logon32LogonNetworkCleartext,
							Logon32ProviderDefault,
							out token ) == 0 )
						{
							// LogonUser returns zero on failure; the last Win32 error is converted
							// to an HRESULT and thrown as the matching exception.
							Marshal.ThrowExceptionForHR( Marshal.GetHRForLastWin32Error() );
						}

						WindowsIdentity		id = new WindowsIdentity( token );

						WindowsImpersonationContext		context = null;
						try
						{
							// Impersonation applies only to this worker thread while Open runs.
							// Undo in the finally block restores the identity even if Open throws.
							context = id.Impersonate();

							connection.Open();
						}
						finally
						{
							if ( context != null )
								context.Undo();
						}
					}
					finally
					{
						// The token is closed on every path once LogonUser has produced a non-zero
						// handle.
						if ( token != IntPtr.Zero )
							CloseHandle( token );
					}
				}
				catch ( Exception ex )
				{
					this.exception = ex;
				}
			}
		}

		/// <summary>
		/// Maps a GUID to its resolved names. Access is guarded by SyncRoot, and the whole cache is
		/// cleared once it reaches 100 entries.
		/// </summary>
		private static Hashtable	guidMap = new Hashtable();

		/// <summary>
		/// Drops every cached entry, so the next lookup for each GUID queries the database again.
		/// </summary>
		public static void	ClearGuidCache()
		{
			lock ( guidMap.SyncRoot )
			{
				guidMap.Clear();
			}
		}

		/// <summary>
		/// Returns names from vItem, followed by names from ItemDeleted prefixed with "Deleted: ",
		/// or the GUID's string form if neither query yields any. The lock is held across both
		/// database round trips, so concurrent lookups wait for each other.
		/// </summary>
		public static string[] GetGuidNames( Guid guid )
		{
			lock ( guidMap.SyncRoot )
			{
				string[]	names = (string[]) guidMap[guid];
				if ( names != null )
					return names;

				ArrayList	nameList = new ArrayList();

				string[]	defaultValue = new string[] { guid.ToString() };

				try
				{
					using ( SqlConnection connection = DBSupport.CreateConnection(true) )
					{
						// Without a connection, the default is returned at once and is not cached,
						// so a later call tries again.
						if ( connection == null )
							return defaultValue;

						IDbTransaction	transaction = null;
						try
						{
							transaction = connection.BeginTransaction( IsolationLevel.ReadCommitted );

							using ( IDbCommand commandSql = connection.CreateCommand() )
							{
								commandSql.Transaction = transaction;
								// A one-second timeout limits how long a slow database can hold
								// the cache lock.
								commandSql.CommandTimeout = 1;
								commandSql.CommandText = "SELECT Name FROM vItem WHERE Guid=@guid";
								IDbDataParameter	guidParameter = commandSql.CreateParameter();
								guidParameter.ParameterName = "@guid";
								guidParameter.Value = guid.ToString();
								commandSql.Parameters.Add( guidParameter );

								using ( IDataReader reader = commandSql.ExecuteReader() )
								{
									while ( reader.Read() )
									{
										string	name = reader.GetString(0);
										nameList.Add( name );
									}
								}
							}

							// Clearing transaction after Commit stops the finally block from
							// rolling back; if an exception is thrown earlier, Rollback runs.
							transaction.Commit();
							transaction = null;
						}
						finally
						{
							if ( transaction != null )
								transaction.Rollback();
						}
					}
				}
				catch
				{
				}

				// Errors from the first query are swallowed so that this query still runs; its
				// names are appended after any current names.
				try
				{
					using ( SqlConnection connection = DBSupport.CreateConnection(true) )
					{
						if ( connection == null )
							return defaultValue;

						IDbTransaction	transaction = null;
						try
						{
							transaction = connection.BeginTransaction( IsolationLevel.ReadCommitted );

							using ( IDbCommand commandSql = connection.CreateCommand() )
							{
								commandSql.Transaction = transaction;
								commandSql.CommandTimeout = 1;
								commandSql.CommandText = "SELECT ItemName FROM ItemDeleted WHERE ItemGuid=@guid";
								IDbDataParameter	guidParameter = commandSql.CreateParameter();
								guidParameter.ParameterName = "@guid";
								guidParameter.Value = guid.ToString();
								commandSql.Parameters.Add( guidParameter );

								using ( IDataReader reader = commandSql.ExecuteReader() )
								{
									while ( reader.Read() )
									{
										string	name = reader.GetString(0);
										nameList.Add( "Deleted: " + name );
									}
								}
							}

							transaction.Commit();
							transaction = null;
						}
						finally
						{
							if ( transaction != null )
								transaction.Rollback();
						}
					}
				}
				catch
				{
				}

				// Example: one current name "Pump" and one deleted name "Valve" give {"Pump",
				// "Deleted: Valve"}.
				if ( nameList.Count > 0 )
				{
					names = (string[]) nameList.ToArray(typeof(string));
				}
				else
				{
					names = defaultValue;
				}

				// Limit the cache size
				if ( guidMap.Count >= 100 )
					guidMap.Clear();

				// The default result is stored too, so a GUID with no names is not looked up again
				// until the cache is cleared.
				guidMap[guid] = names;

				return names;
			}
		}

		/// <summary>
		/// A null result means not configured, which makes CreateConnection return null.
		/// </summary>
		public static string GetDbServer()
		{
			return ConfigurationSupport.GetSetting( "DbServer" );
		}

		public static string GetDbCatalog()
		{
			return ConfigurationSupport.GetSetting( "DbCatalog" );
		}

		/// <summary>
		/// A null or empty user makes CreateConnection use integrated security.
		/// </summary>
		public static string	GetDbUser()
		{
			return ConfigurationSupport.GetSetting( "DbUser" );
		}

		/// <summary>
		/// Loads the "Brareza" assembly by name and reads the public static Password property of
		/// DbConfiguration through reflection. Any failure, such as a missing assembly, type or
		/// property or a non-string value, returns null.
		/// </summary>
		public static string	GetDbPassword()
		{
			try
			{
				System.Reflection.Assembly  asm = System.Reflection.Assembly.Load( "Brareza" );
				Type	type = asm.GetType( "Brareza.NS.Installation.DbConfiguration" );

				return (string) type.InvokeMember( "Password",
					System.Reflection.BindingFlags.Static |
					System.Reflection.BindingFlags.Public |
					System.Reflection.BindingFlags.GetProperty,
					null, null, null );
			}
			catch
			{
				return null;
			}
		}
	}
}
