/*
 * Keeps a type whose only operation, UpgradeSubnetMapping, always throws NotSupportedException, so
 * callers get an Obsolete warning when compiling and a failure when running.
 */
using System;
using System.Data.OleDb;
using System.Runtime.InteropServices;
using Brareza.NS.ContextManagement;
using Brareza.NS.Logging;
using Brareza.NS.Utilities;

namespace Brareza.NS.StandardItems.Legacy
{
	/// <summary>
	/// Summary description for LegacySubnetConstrainTable.
	/// </summary>
	[ Guid( "379A838E-95A9-48cf-B9F3-9890A026E2E7" ) ]
	[ Obsolete ("5_5 support is being removed.") ]
	public class LegacySubnetConstrainTable
	{
		public LegacySubnetConstrainTable()
		{
		}

		[ Obsolete( "5_5 upgrade scenarios are not supported." ) ]
		public void UpgradeSubnetMapping()
		{
			// Thrown on every call, with no work done first.
			throw new NotSupportedException( "5_5 upgrade is not supported." );
		}
	}
}
