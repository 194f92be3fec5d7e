using System;
using System.DirectoryServices;
using System.Security.Principal;

namespace Brareza.NS.Security.UserGroupManagement
{
	/// <summary>
	/// A directory account found or made by the account managers.
	/// </summary>
	public abstract class DirectoryAccount
	{
		protected DirectoryAccount( DirectoryEntry directoryEntry )
		{
			if ( directoryEntry == null )
				throw new ArgumentNullException( "directoryEntry" );
			DirectoryEntry = directoryEntry;
		}

		public DirectoryEntry DirectoryEntry { get; private set; }

		public string Name
		{
			get { return DirectoryEntry.Name; }
		}

		/// <summary>
		/// The account's SID, read from the entry's objectSid property.
		/// </summary>
		public SecurityIdentifier SID
		{
			get { return new SecurityIdentifier( (byte[])DirectoryEntry.Properties["objectSid"].Value, 0 ); }
		}
	}
}
