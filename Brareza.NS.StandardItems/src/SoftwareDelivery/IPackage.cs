/*
 * Declares a software package's settings: version and display text, source and location, package
 * servers, type, originator, the delete-after interval, and the GUIDs of its programs.
 * CreateProgram returns a new program for the package.
 */
using System;
using System.Runtime.InteropServices;
using Brareza.Common;

namespace Brareza.NS.StandardItems.SoftwareDelivery
{
	[Guid("8192B0E0-8757-48ec-8056-BFAC40BE5B41")]
	public interface IPackage
	{
		string Version { get; set; }
		string Language { get; set; }
		string Location { get; set; }
		string Publisher { get; set; }
		int Priority { get; set; }
		string PackageServerLocation { get; set; }
		bool StatusEventsEnabled { get; set; }
		SourceType SourceType { get; set; }
		Guid SourceServer { get; set; }
		bool AllPackageServers { get; set; }
		/// <summary>
		/// Both GUID lists have only getters, so they can't be replaced through this interface.
		/// </summary>
		GuidCollection PackageServerGuids { get; }
		PackageType PackageType { get; set; }
		string OriginatingServer { get; }
		int OriginatorID { get; }
		string OriginatorType { get; set; }
		int DeleteAfterInterval { get; set; }
		string DestinationOnClient { get; set; }
		string DisplayName { get; set; }
		string DisplayDescription { get; set; }
		string PackageDirectory { get; set; }
		bool IsReplicating { get; }
		GuidCollection ProgramGuids { get; }

		IProgram CreateProgram();
	}
}
