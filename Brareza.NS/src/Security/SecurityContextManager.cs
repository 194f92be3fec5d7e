using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Security.Principal;
using System.Text;
using System.Web;
using Brareza.NS.Security.DataAccessLayer;

namespace Brareza.NS.Security
{
	/// <summary>
	/// The security context of the current thread: the user a request or task runs for, its
	/// groups and the client machine, kept as raw data that can move between threads.
	/// </summary>
	public static class SecurityContextManager
	{
		private const string TokenUser = "TokenUser";
		private const string TokenGroups = "TokenGroups";
		private const string AuthenticationNameKey = "AuthenticationName";
		private const string ClientMachineName = "ClientMachineName";

		[ThreadStatic]
		private static Dictionary<string, string> t_context;

		public static string AuthenticationName
		{
			get { return GetAuthenticationNameFromContext(); }
		}

		public static bool IsRawContextDataEmpty()
		{
			return t_context == null;
		}

		/// <summary>
		/// Sets the context to the identity the thread runs as.
		/// </summary>
		public static void SetContextData()
		{
			SetContextData( WindowsIdentity.GetCurrent(), false );
		}

		/// <summary>
		/// Sets the context to the thread's identity; with <paramref name="test"/> a user with no
		/// console privilege is refused with a SecurityException.
		/// </summary>
		public static void SetContextData( bool test )
		{
			SetContextData( WindowsIdentity.GetCurrent(), test );
		}

		/// <summary>
		/// Sets the context to the thread's identity when the thread has none yet (hosts that call
		/// the server's classes from outside a request or task).
		/// </summary>
		public static void EnsureContextData( bool test )
		{
			if ( IsRawContextDataEmpty() )
				SetContextData( test );
		}

		public static void SetContextData( WindowsIdentity user )
		{
			SetContextData( user, false );
		}

		public static void SetContextData( WindowsIdentity user, bool test )
		{
			if ( user == null )
				throw new ArgumentNullException( "user" );
			Dictionary<string, string> context = new Dictionary<string, string>();
			context[TokenUser] = UserSid( user );
			context[AuthenticationNameKey] = user.Name;
			context[TokenGroups] = GroupSids( user );
			context[ClientMachineName] = Environment.MachineName;
			t_context = context;
			if ( test && GetEffectivePrivileges().Count == 0 )
			{
				t_context = null;
				throw new SecurityException( "The user " + user.Name + " has no access to the console." );
			}
		}

		/// <summary>
		/// Sets the context from a forms session cookie that carries the raw context data.
		/// </summary>
		public static void SetContextData( HttpCookie sessionKeyCookie )
		{
			try
			{
				SetRawContextData( Convert.FromBase64String( sessionKeyCookie.Value ) );
			}
			catch ( FormatException e )
			{
				throw new SecurityException( "The session cookie is not valid.", e );
			}
			if ( !t_context.ContainsKey( TokenUser ) )
			{
				t_context = null;
				throw new SecurityException( "The session cookie names no user." );
			}
		}

		/// <summary>
		/// Adds the request's client machine to the context.
		/// </summary>
		public static void SetWebContextData( HttpRequest request )
		{
			if ( t_context == null )
				SetContextData();
			t_context[ClientMachineName] = string.IsNullOrEmpty( request.UserHostName ) ? request.UserHostAddress : request.UserHostName;
		}

		public static void FreeContextData()
		{
			t_context = null;
		}

		public static byte[] GetRawContextData()
		{
			if ( t_context == null )
				return null;
			StringBuilder sb = new StringBuilder();
			foreach ( KeyValuePair<string, string> pair in t_context )
				sb.Append( pair.Key ).Append( '=' ).Append( pair.Value ).Append( '\n' );
			return Encoding.UTF8.GetBytes( sb.ToString() );
		}

		public static void SetRawContextData( byte[] rawData )
		{
			if ( rawData == null )
			{
				t_context = null;
				return;
			}
			Dictionary<string, string> context = new Dictionary<string, string>();
			foreach ( string line in Encoding.UTF8.GetString( rawData ).Split( new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries ) )
			{
				int eq = line.IndexOf( '=' );
				if ( eq > 0 )
					context[line.Substring( 0, eq )] = line.Substring( eq + 1 );
			}
			t_context = context;
		}

		/// <summary>
		/// Returns a named value of the context (TokenUser, TokenGroups, AuthenticationName,
		/// ClientMachineName), or null.
		/// </summary>
		public static string GetValueFromContext( string name )
		{
			string value;
			return t_context != null && t_context.TryGetValue( name, out value ) ? value : null;
		}

		public static string GetAuthenticationNameFromContext()
		{
			return GetValueFromContext( AuthenticationNameKey );
		}

		public static string GetTokenUserFromContext()
		{
			return GetValueFromContext( TokenUser );
		}

		public static string[] GetTokenGroupsFromContext()
		{
			string groups = GetValueFromContext( TokenGroups );
			return string.IsNullOrEmpty( groups ) ? new string[0] : groups.Split( ',' );
		}

		public static string GetClientMachineNameFromContext()
		{
			return GetValueFromContext( ClientMachineName );
		}

		/// <summary>
		/// The trustee Guid of the context user, or Guid.Empty when the user is no trustee.
		/// </summary>
		public static Guid GetGuidUserFromContext()
		{
			string sid = GetTokenUserFromContext();
			if ( sid == null )
				return Guid.Empty;
			Guid trusteeGuid;
			SecurityDataAccessLayer.Instance.spGetTrusteeGuid( sid, out trusteeGuid );
			return trusteeGuid;
		}

		/// <summary>
		/// The privileges that the roles of the context user hold.
		/// </summary>
		public static PrivilegeCollection GetEffectivePrivileges()
		{
			HashSet<string> memberships = new HashSet<string>( SecurityTrusteeManager.GetCurrentUserMemberships(), StringComparer.OrdinalIgnoreCase );
			PrivilegeCollection result = new PrivilegeCollection();
			foreach ( System.Data.DataRow row in SecurityDataAccessLayer.Instance.spGetSecurityPrivileges().Rows )
			{
				if ( row.Table.Columns.Contains( "TrusteeGuid" ) && !memberships.Contains( ((Guid)row["TrusteeGuid"]).ToString( "B" ) ) )
					continue;
				Guid identifier = (Guid)row[0];
				if ( !result.Contains( identifier ) )
					result.Add( new Privilege( identifier, row[1] as string ) );
			}
			return result;
		}

		/// <summary>
		/// True when the context already belongs to <paramref name="identity"/>;
		/// <paramref name="isUser"/> tells whether the context has a user at all.
		/// </summary>
		public static bool IsCurrentContextUser( WindowsIdentity identity, out bool isUser )
		{
			string tokenUser = GetTokenUserFromContext();
			isUser = tokenUser != null;
			return isUser && identity != null && string.Equals( tokenUser, UserSid( identity ), StringComparison.OrdinalIgnoreCase );
		}

		// Mono's WindowsIdentity has no SIDs (User and Groups throw): the account name stands for the user, with no groups.
		private static string UserSid( WindowsIdentity user )
		{
			try { return user.User == null ? user.Name : user.User.Value; }
			catch ( NotImplementedException ) { return user.Name; }
		}

		private static string GroupSids( WindowsIdentity user )
		{
			try { return user.Groups == null ? string.Empty : string.Join( ",", user.Groups.Select( g => g.Value ) ); }
			catch ( NotImplementedException ) { return string.Empty; }
		}

		/// <summary>
		/// Sets the context to <paramref name="identity"/> until disposed, then restores the one
		/// before.
		/// </summary>
		public static IDisposable Secure( ESecurityContextMode mode, WindowsIdentity identity )
		{
			byte[] previous = GetRawContextData();
			if ( ( mode & ESecurityContextMode.SecurityContext ) != 0 )
				SetContextData( identity );
			return new ContextRestorer( previous );
		}

		private sealed class ContextRestorer : IDisposable
		{
			private readonly byte[] _previous;

			public ContextRestorer( byte[] previous )
			{
				_previous = previous;
			}

			public void Dispose()
			{
				SetRawContextData( _previous );
			}
		}
	}
}
