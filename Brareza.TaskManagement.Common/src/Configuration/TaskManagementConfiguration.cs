/*
 * Task management configuration file with two sections, the server task manager settings and the
 * tickle service settings. The base XML configuration object calls OnLoadXml and OnSaveXml, and
 * each section reads or writes its own child element of the root. Static helpers find the
 * installed copy through an install directory stored in the registry. Their Try variants turn
 * failures into false.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Xml;
using Brareza.DotNetLib;
using Brareza.DotNetLib.Configuration;
using Brareza.DotNetLib.Threading;
using Brareza.TaskManagement.Common.ClientTask.Tickle;
using Brareza.TaskManagement.Common.ServerTask;

namespace Brareza.TaskManagement.Common.Configuration
{
	public class TaskManagementConfiguration : BaseXmlConfigurationObject
	{
		public const string FileName = "TaskManagement.config";

		/// <summary>
		/// Registry key and value name for the install directory, read as a string by
		/// RegistryHelper.
		/// </summary>
		internal const string RegKeyInstall = "Software\\Brareza\\eXpress\\TaskManagement";

		internal const string RegValueNameInstallDir = "InstallDir";

		/// <summary>
		/// Sections are created once and refilled on each load. References handed out through the
		/// properties, and subscriptions to the tickle change event, therefore stay valid across
		/// reloads.
		/// </summary>
		private readonly ServerTaskManagerConfiguration _serverTaskManagerConfiguration =
			new ServerTaskManagerConfiguration();
		private readonly TickleServiceConfiguration _tickleServiceConfiguration = new TickleServiceConfiguration();

		public override string DefaultConfigFilePath
		{
			get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, FileName); }
		}
		
		/// <summary>
		/// Returns false when the registry read throws, with dir set to null, and also when it
		/// yields null or empty.
		/// </summary>
		internal static bool TryGetInstallDirectory(out string dir)
		{
			try
			{
				dir = InstallDirectory;
				return !string.IsNullOrEmpty(dir);
			}
			catch (Exception)
			{
				dir = null;
				return false;
			}
		}

		internal static bool TryGetInstallDirectoryCfgFilePath(out string path)
		{
			try
			{
				// Path.Combine throws when InstallDirectory is null, and the catch turns that into
				// false with path null.
				path = InstallDirectoryConfigFilePath;
				return !string.IsNullOrEmpty(path);
			}
			catch (Exception)
			{
				path = null;
				return false;
			}
		}

		internal static string InstallDirectory
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			[System.Runtime.TargetedPatchingOptOut("Performance critical")]
			get
			{
				return RegistryHelper.ReadValue<string>(RegKeyInstall,
					RegValueNameInstallDir);
			}
		}

		internal static string InstallDirectoryConfigFilePath
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			[System.Runtime.TargetedPatchingOptOut("Performance critical")]
			get
			{
				return Path.Combine(InstallDirectory, FileName);
			}
		}

		public ServerTaskManagerConfiguration ServerTaskManagerConfiguration
		{
			get { return _serverTaskManagerConfiguration; }
		}

		public TickleServiceConfiguration TickleServiceConfiguration
		{
			get { return _tickleServiceConfiguration; }
		}

		public TaskManagementConfiguration()
		{
		}

		public TaskManagementConfiguration(string filePath)
			: base(filePath)
		{
		}

		internal TaskManagementConfiguration(bool enableFileWatcher)
			: base(enableFileWatcher)
		{
		}

		internal TaskManagementConfiguration(string filePath, bool enableFileWatcher)
: base(filePath, enableFileWatcher)
		{
		}

		protected override void OnLoadXml(XmlNode node)
		{
			// The tickle section raises its change event inside this call, after the server task
			// manager section has already been refreshed.
			_serverTaskManagerConfiguration.FromXml(node);
			_tickleServiceConfiguration.FromXml(node);
		}

		protected override void OnSaveXml(XmlTextWriter wr)
		{
			_serverTaskManagerConfiguration.ToXml(wr);
			_tickleServiceConfiguration.ToXml(wr);
		}
	}
}
