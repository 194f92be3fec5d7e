using System;
using System.Security.Permissions;
using System.Runtime.InteropServices;
using Brareza.TaskManagement.Common;

namespace Brareza.TaskManagement.Exceptions
{
	///<summary>Thrown when an item version can not be loaded.</summary>
	[GuidAttribute( "F157231D-1274-43de-A9DD-2B911D8097D5" )]
    public class ItemVersionNotFoundException :System.ApplicationException, IItemVersionNotFoundException
	{
		/// <summary>
		/// Defaults to the empty version so NotFoundVersionGuid is never unset.
		/// </summary>
		protected ItemVersionGuid m_NotFoundVersionGuid = ItemVersionGuid.EmptyVersion;
		///<summary>Gets the GUID that could not be found.</summary>
		public ItemVersionGuid NotFoundVersionGuid
		{
			get{ return m_NotFoundVersionGuid;}
		}
		/// <summary>
		/// Leaves NotFoundVersionGuid at its empty default.
		/// </summary>
		public ItemVersionNotFoundException()
		{
		}

        ///<summary>Creates an exception with the missing <see cref="ItemVersionGuid"/>.</summary>
		/// <param name="notFoundVersionGuid">The missing <see cref="ItemVersionGuid"/> not found.</param>
		public ItemVersionNotFoundException( ItemVersionGuid notFoundVersionGuid)
		{
			// The base message stays the default one, since none is passed.
			m_NotFoundVersionGuid = notFoundVersionGuid;
		}
        ///<summary>Creates an exception with the missing <see cref="ItemVersionGuid"/> and with the defined message.</summary>
        /// <param name="message">The <paramref name="message"/> the exception should have.</param>
        /// <param name="notFoundVersionGuid">The missing <see cref="ItemVersionGuid"/> not found.</param>
		public ItemVersionNotFoundException( string message, ItemVersionGuid notFoundVersionGuid)
			: this(message, notFoundVersionGuid, null)
		{
		}
        ///<summary>Creates an exception with the missing <see cref="ItemVersionGuid"/>, with the defined message and with the defined inner exception.</summary>
        /// <param name="message">The <paramref name="message"/> the exception should have.</param>
        /// <param name="notFoundVersionGuid">The missing <see cref="ItemVersionGuid"/> not found.</param>
		/// <param name="innerException">The exception that cause this exception.</param>
		public ItemVersionNotFoundException( string message, ItemVersionGuid notFoundVersionGuid, System.Exception innerException)
			: base( message, innerException )
		{
			m_NotFoundVersionGuid = notFoundVersionGuid;
		}
	}
}
