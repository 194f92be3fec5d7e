using System;

namespace Brareza.NS.Utilities
{
	/// <summary>
	/// A thin static wrapper that passes every call straight to Network with unchanged arguments.
	/// </summary>
	[Obsolete("Please use Brareza.NS.Utilities.Network")]	
	public class WNet
	{
        /// <summary>
        /// Adds a network connection to the system.
        /// </summary>
        /// <param name="Unc">String of the form \\servername\sharename.</param>
        /// <param name="localResource">String of local driver to connect to.  Specify null for "*".</param>
        /// <param name="user">String of the user to use for this connection.  Use null to use the configured user.</param>
        /// <param name="password">String of the password for the specified <c>user</c> to use when authenticating.  This is null for existing connections.</param>
        /// <returns>The error code for the operation.  A 0 value is a success.</returns>
        [Obsolete("Please use Brareza.NS.Utilities.Network.AddConnection instead of this method", false)]
        public static long NetAddConnection(string Unc, string localResource, string user, string password)
        {
            // The return value is the operating system error code for the connection, where 0
            // means success. It is returned as a long.
            return Network.AddConnection(Unc, localResource, user, password);
        }

        /// <summary>
        /// Adds a network connection to the system.
        /// </summary>
        /// <param name="Unc">String of the form \\servername\sharename.</param>
        /// <param name="user">String of the user to use for this connection.  Use null to use the configured user.</param>
        /// <param name="password">String of the password for the specified <c>user</c> to use when authenticating.  This is null for existing connections.</param>
        /// <returns>The error code for the operation.  A 0 value is a success.</returns>
        [Obsolete("Please use Brareza.NS.Utilities.Network.AddConnection instead of this method", false)]
        public static long NetAddConnection(string Unc, string user, string password)
        {
            // This overload takes no local resource and uses Network's matching three-argument
            // overload.
            return Network.AddConnection(Unc, user, password);
        }

		/// <summary>
		/// Removes an explicit connection to the network
		/// </summary>
		/// <param name="Unc">The share to remove</param>
		/// <returns>The error code from the operating system or 0 indicating success.</returns>
		[Obsolete("Please use Brareza.NS.Utilities.RemoveConnection instead of this method", false)]
		public static long NetRemoveConnection(string Unc)
		{
            // Always calls Network.RemoveConnection with the fixed flags false and true. Callers
            // cannot pick other values through this wrapper.
            return Network.RemoveConnection(Unc, false, true);
		}
	}
}
