using Brareza.NS.StandardItems.SoftwareDelivery;
using Brareza.SoftwareManagement.SoftwareDelivery;

namespace Brareza.SoftwareManagement
{
	public interface ISWDAdvancedOptions
	{
		string UserDomain { get; set; }
		string UserName { get; set; }
		string UserPassword { get; set; }
		ExecutionContext ExecutionContext { get; set; }
		RunRestriction RunRestriction { get; set; }
		bool RunInteractive { get; set; }
		StartWindow StartWindow { get; set; }
		int TerminateTaskAfter { get; set; }
		bool UseClientDefaults { get; set; }
		SWDTaskBasedPolicy.ExecuteSpeedOptions MinimumSpeedForServerExecution { get; set; }
		SWDTaskBasedPolicy.DownloadSpeedOptions MinimumSpeedToStartDownloads { get; set; }
		int CleanupPackageAfter { get; set; }
		bool LocalDownload { get; set; }
		string PackageDestinationOnClient { get; set; }
	}
}
