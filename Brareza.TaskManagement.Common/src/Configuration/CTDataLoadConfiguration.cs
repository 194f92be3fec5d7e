/*
 * Hosted-object service configuration whose own code only reports the file name
 * "ctdataloader.config" through ConfigurationFileName. Loading and path handling come from the
 * base class.
 */
using Brareza.DotNetLib.Configuration;
using Brareza.DotNetLib.Threading;

namespace Brareza.TaskManagement.Common.Configuration
{
	public class CTDataLoadConfiguration : BaseHostedObjectServiceConfig
	{
		public const string FileName = "ctdataloader.config";

		public override string ConfigurationFileName
		{
			get { return FileName; }
		}

		public CTDataLoadConfiguration()
		{
		}

		public CTDataLoadConfiguration(string filePath)
			: base(filePath)
		{
		}

	}
}
