using System;
using System.Collections.Generic;

namespace Brareza.NS.Security
{
	// The memberships (trustee Guids) of trustees as SecurityTrusteeManager loads them, kept until a
	// role membership changes.
	internal static class TrusteeMembershipCache
	{
		private static readonly object s_lock = new object();
		private static readonly Dictionary<string, string[]> s_memberships = new Dictionary<string, string[]>();

		internal static string[] GetMemberships( Guid trustee, bool isAuthenticatedUser, Func<string[]> load )
		{
			string key = trustee.ToString( "N" ) + ( isAuthenticatedUser ? "|a" : "|u" );
			string[] memberships;
			lock( s_lock )
			{
				if( s_memberships.TryGetValue( key, out memberships ) )
					return (string[])memberships.Clone();
			}
			memberships = load();
			lock( s_lock )
				s_memberships[key] = memberships;
			return (string[])memberships.Clone();
		}

		// A change of one trustee's roles can change the memberships of every member of those
		// roles, so all entries go.
		public static void Invalidate( Guid resourceGuid )
		{
			lock( s_lock )
				s_memberships.Clear();
		}
	}
}
