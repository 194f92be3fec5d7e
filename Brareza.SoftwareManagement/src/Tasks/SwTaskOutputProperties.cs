namespace Brareza.SoftwareManagement.Tasks
{
	/// <summary>
	/// Names of the output properties a software delivery task reports.
	/// </summary>
	public static class SwTaskOutputProperties
	{
		public const string FailureMessagePropertyName = "FailureMessage";
		public const string PackageDownloadStatusPropertyName = "PackageDownloadStatus";
		public const string TaskRunStatusPropertyName = "TaskRunStatus";
		public const string DownloadStartedAtPropertyName = "DownloadStartedAt";
		public const string DownloadCompletedAtPropertyName = "DownloadCompletedAt";
		public const string PackageSourceLocationPropertyName = "PackageSourceLocation";
		public const string PackageDestinationLocationPropertyName = "PackageDestinationLocation";
		public const string PackageDownloadRatePropertyName = "PackageDownloadRate";
		public const string PackageSizePropertyName = "PackageSize";
	}
}
