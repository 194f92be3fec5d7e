// Stand-in for Microsoft.Deployment.WindowsInstaller.SummaryInfo: the summary stream of an MSI database.
namespace Microsoft.Deployment.WindowsInstaller
{
	public class SummaryInfo
	{
		internal SummaryInfo()
		{
		}

		public string Template { get; internal set; }
	}
}
