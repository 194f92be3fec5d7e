/*
 * Hosted-service configuration for the Sellarix host, named by the file Sellarix.Host.config.
 * TryGetInstallDirectoryCfgFilePath looks for that file in an install directory. On an NS local
 * server the directory comes from the task management settings, and otherwise from the task server
 * settings.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.Versioning;
using System.Security.Cryptography;
using System.Xml.Serialization;
using Brareza.DotNetLib.Configuration;
using Brareza.DotNetLib.Threading;
using Brareza.DotNetLib;
using System.Security.Cryptography.X509Certificates;
using Brareza.TaskManagement.Common.ClientTask.Communication;
using Microsoft.Win32;

namespace Brareza.TaskManagement.Common.Configuration
{
	/// <summary>
	/// Hosted-service settings for the Sellarix host.
	/// </summary>
	public class SellarixHostConfiguration : BaseHostedObjectServiceConfig
	{
		public const string FileName = "Sellarix.Host.config";

		public override string ConfigurationFileName
		{
			get { return FileName; }
		}

		internal static bool TryGetInstallDirectoryCfgFilePath(out string filePath)
		{
			filePath = null;
			try
			{
				// in case this is called on NS local server instance check the tasks
				// management config first.
				string installDir;
				// On an NS local instance, a missing task management directory makes the method
				// fail, with no fallback to the task server one.
				if (NsLocal.IsLocal)
				{
					if(!TaskManagementConfiguration.TryGetInstallDirectory(out installDir))
						return false;
				}
				else
				{
					if (!TaskServerConfiguration.TryGetInstallDirectory(out installDir))
						return false;
				}
				// A lookup that succeeds but gives an empty directory still returns false, and
				// filePath stays null.
				if (string.IsNullOrEmpty(installDir))
					return false;
				filePath = Path.Combine(installDir, FileName);
				return true;
			}
			catch (Exception)
			{
				// Any exception is swallowed and reported as false. filePath stays null, because
				// it is only assigned after Path.Combine succeeds.
				return false;
			}
		}

		public SellarixHostConfiguration()
		{
		}

		public SellarixHostConfiguration(string filePath) : base(filePath)
		{
		}

	}
}
