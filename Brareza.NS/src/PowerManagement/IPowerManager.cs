/*
 * RunCommands applies a Commands flag set to one target Guid or to a collection of them, and
 * returns a PowerManagerThreadWorker. ResolveTargets maps one Guid or many to a GuidCollection.
 */
using System;
using Brareza.Common;

namespace Brareza.NS.PowerManagement
{
	/// <summary>
	/// Summary description for IPowerManager.
	/// </summary>
	public interface IPowerManager
	{
		PowerManagerThreadWorker RunCommands( Guid targetGuid, Commands eCommands );
		PowerManagerThreadWorker RunCommands( GuidCollection targetGuidCollection, Commands eCommands );

		GuidCollection ResolveTargets( GuidCollection targetGuidCollection );
		GuidCollection ResolveTargets( Guid targetGuid );
	}
}
