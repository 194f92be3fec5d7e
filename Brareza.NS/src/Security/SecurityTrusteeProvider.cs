using System;
using System.Security.Principal;
using Brareza.NS.Exceptions;

namespace Brareza.NS.Security
{
	// Translates Windows account names and SIDs; system (a machine or domain) may be empty for the local one.
	public static class SecurityTrusteeProvider
	{
		// "DOMAIN\name" of the SID; throws BrireRenException when the SID is not valid or maps to no account.
		public static string LookupNameFromSid( string system, string sid )
		{
			try
			{
				return new SecurityIdentifier( sid ).Translate( typeof( NTAccount ) ).Value;
			}
			catch ( Exception e )
			{
				throw new BrireRenException( "The SID " + sid + " could not be resolved to an account.", e );
			}
		}

		// The SID of domain\name (name alone when domain is empty); throws BrireRenException when no account has the name.
		public static string LookupSidFromName( string domain, string name )
		{
			try
			{
				NTAccount account = string.IsNullOrEmpty( domain ) ? new NTAccount( name ) : new NTAccount( domain, name );
				return account.Translate( typeof( SecurityIdentifier ) ).Value;
			}
			catch ( Exception e )
			{
				throw new BrireRenException( "The account " + name + " could not be resolved to a SID.", e );
			}
		}
	}
}
