/*
 * Internal package bit flags, each set to a distinct power of two.
 */
using System;
using System.Security.Permissions;


namespace Brareza.NS.StandardItems.SoftwareDelivery
{
	[Serializable]
	[Flags]
	internal enum PackageFlags
	{
		Unknown		    	    = 0,
		/// <summary>
		/// The bits start at 1&lt;&lt;1, so no flag uses the value 1; StatusEventsEnabled is 256.
		/// </summary>
		CodebaseUseIP = (1<<1),
		RemoteUrl	  = (1<<2),
		RemapUrl	  = (1<<3),
		ManagedDistPoint = (1<<4),
		NoPackage  = (1<<5),
		LocalRemap = (1<<6),
		AllPackageServers =(1<<7),
		StatusEventsEnabled = (1<<8),
	}
}
