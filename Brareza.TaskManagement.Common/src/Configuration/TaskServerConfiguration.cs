/*
 * Task server configuration file that combines client task server, execution engine and remote
 * client task manager sections. It also has a "platformInfo" element with a retry count and the
 * platform provider list. The base XML configuration object calls OnLoadXml and OnSaveXml, which
 * hand each section to its own FromXml or ToXml in the same order. Merge takes the sections from
 * another configuration object, and Stop stops the client task server section before the base.
 * Static members read the install directory and version from a registry key and build paths under
 * that directory.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Xml;
using System.IO;
using System.Globalization;
using Brareza.DotNetLib;
using Brareza.DotNetLib.Configuration;
using Brareza.DotNetLib.Threading;
using Brareza.DotNetLib.Xml;
using Brareza.TaskManagement.Common.ClientTask.Configuration;
using Brareza.TaskManagement.Common.ClientTask.Platforms;
using Brareza.TaskManagement.Common.Execution.Engine;

namespace Brareza.TaskManagement.Common.Configuration
{
	public class TaskServerConfiguration
			: BaseXmlConfigurationObject,
				IEquatable<TaskServerConfiguration>
	{
		public const string FileName = "TaskServer.config";

		/// <summary>
		/// Setup registry key. Its InstallDir and Version values are read as strings.
		/// </summary>
		internal const string RegKeyInstall = "Software\\Brareza\\eXpress\\TaskServerSetup";

		internal const string RegValueNameInstallDir = "InstallDir";
		internal const string RegValueNameVersion = "Version";

		/// <summary>
		/// Not readonly, because Merge replaces these objects.
		/// </summary>
		private ClientTaskServerConfiguration _clientTaskServerConfiguration = new ClientTaskServerConfiguration();
		private TaskExecutionEngineConfiguration _taskExecutionEngineConfiguration = new TaskExecutionEngineConfiguration();
		private RemoteClientTaskManagerConfiguration _remoteClientTaskManagerConfiguration = new RemoteClientTaskManagerConfiguration();

		private ProviderInformationByTypeCollection _platformProviders = new ProviderInformationByTypeCollection();

		/// <summary>
		/// Specifies how many times endpoint will retry setting platform for agent.
		/// </summary>
		private int _maxRetriesToSetPlatform;

		public override string DefaultConfigFilePath
		{
			get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, FileName); }
		}

		internal static bool TryGetInstallDirectory(out string dir)
		{
			try
			{
				// Returns false with dir null on any exception, and also false when the registry
				// gives null or empty.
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
				// Path.Combine throws on a null install directory, which turns into false with
				// path null.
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

		internal static string TaskServerVersion
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			[System.Runtime.TargetedPatchingOptOut("Performance critical")]
			get
			{
				return RegistryHelper.ReadValue<string>(RegKeyInstall,
					RegValueNameVersion);
			}
		}

		internal static string TaskServerWebAppDirectory
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			[System.Runtime.TargetedPatchingOptOut("Performance critical")]
			get
			{
				// The "ServerWeb" folder under the install directory. This throws when the install
				// directory is null.
				return Path.Combine(InstallDirectory, "ServerWeb");
			}
		}

		public ClientTaskServerConfiguration ClientTaskServerConfiguration
		{
			get { return _clientTaskServerConfiguration; }
		}

		public BrarezaResourceGuid ResourceGuid
		{
			// The GUID lives in the client task server section, so after Merge it comes from the
			// merged section.
			get { return _clientTaskServerConfiguration.ResourceGuid; }
			set { _clientTaskServerConfiguration.ResourceGuid = value; }
		}

		public TaskExecutionEngineConfiguration TaskExecutionEngineConfiguration
		{
			get { return _taskExecutionEngineConfiguration; }
		}

		public RemoteClientTaskManagerConfiguration RemoteClientTaskManagerConfiguration
		{
			get { return _remoteClientTaskManagerConfiguration; }
		}

		public ProviderInformationByTypeCollection PlatformProviders
		{
			get { return _platformProviders; }
		}

		public int MaxRetriesToSetPlatform
		{
			get { return _maxRetriesToSetPlatform; }
		}

		public TaskServerConfiguration()
		{
		}

		public TaskServerConfiguration(string filePath)
			: base(filePath)
		{
		}

		internal TaskServerConfiguration(string filePath, bool enableFileWatcher)
			: base(filePath, enableFileWatcher)
		{
		}

		protected override void OnLoadXml(XmlNode node)
		{
			_clientTaskServerConfiguration.FromXml(node);
			_taskExecutionEngineConfiguration.FromXml(node);
			_remoteClientTaskManagerConfiguration.FromXml(node);

			// "platformInfo" is selected directly under the passed node, and its retry attribute
			// is read as an integer.
			_maxRetriesToSetPlatform =
				XmlNodeHelper.SelectSingleNode("platformInfo", node).GetAttrInt("maxRetriesToSetPlatform");

			XmlNode platformInfo = XmlNodeHelper.SelectSingleNode("platformInfo/platformManager", node);
			// The provider collection parses from an XmlTextReader. The node's outer XML is
			// wrapped in a string reader and passed with the element name "platformManager".
			var textReader = new XmlTextReader(new StringReader(platformInfo.OuterXml));
			_platformProviders.FromXml(textReader, "platformManager");
		}

		protected override void OnSaveXml(XmlTextWriter wr)
		{
			_clientTaskServerConfiguration.ToXml(wr);
			_taskExecutionEngineConfiguration.ToXml(wr);
			_remoteClientTaskManagerConfiguration.ToXml(wr);

			// Writes the same platformInfo layout that OnLoadXml reads: the retry attribute, then
			// the providers as a "platformManager" child.
			using (new ElementWriter(wr, "platformInfo"))
			{
				wr.WriteAttributeString("maxRetriesToSetPlatform", _maxRetriesToSetPlatform.ToString(CultureInfo.InvariantCulture));
				_platformProviders.ToXml(wr, "platformManager");
			}
		}

		internal void Merge(ServerConfiguration oldConfig)
		{
			// Every section, the retry count and the providers are replaced with what oldConfig's
			// properties return. Nothing is reloaded from a file.
			_clientTaskServerConfiguration = oldConfig.ClientTaskServerConfiguration;
			_taskExecutionEngineConfiguration = oldConfig.TaskExecutionEngineConfiguration;
			_remoteClientTaskManagerConfiguration = oldConfig.RemoteClientTaskManagerConfiguration;
			_maxRetriesToSetPlatform = oldConfig.MaxRetriesToSetPlatform;
			_platformProviders = oldConfig.PlatformProviders;
		}

		public bool Equals(TaskServerConfiguration other)
		{
			// Platform providers are not compared, so configurations that differ only in providers
			// are equal.
			if(other == null) return false;
			return _clientTaskServerConfiguration.Equals(other._clientTaskServerConfiguration) &&
					_remoteClientTaskManagerConfiguration.Equals(other._remoteClientTaskManagerConfiguration) &&
					_taskExecutionEngineConfiguration.Equals(other._taskExecutionEngineConfiguration) &&
					_maxRetriesToSetPlatform == other._maxRetriesToSetPlatform;
		}

		///<summary>
		///Stops configuration monitoring.
		///</summary>
		public override void Stop()
		{
			// The client task server section is stopped through ThreadUtils first, and then the
			// base class stops its own monitoring.
			ThreadUtils.StopObject( ClientTaskServerConfiguration );
			base.Stop();
		}
	}
}
