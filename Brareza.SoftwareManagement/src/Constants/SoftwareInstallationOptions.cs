using System;
using Brareza.SoftwareManagement.Utilities;
using Brareza.Common;

namespace Brareza.SoftwareManagement.Constants
{	
	/// <summary>
	/// This is a tool that helps put in shortnames for our default install options.
	/// </summary>
	public static class SoftwareInstallationOptions
	{
		/// <summary>
		/// Gets a guid for the setting Install
		/// </summary>
		public static Guid Install
		{
			get { return new Guid("e5f5db98-a2b0-4977-a5a6-a74eb48e13c0"); }
		}

		/// <summary>
		/// Gets a guid for the setting Uninstall
		/// </summary>
		public static Guid Uninstall
		{
			get { return new Guid("f10fabaa-1a89-4286-b7eb-148453d5cb18"); }
		}

		/// <summary>
		/// Gets a guid for the setting Upgrade
		/// </summary>
		public static Guid Upgrade
		{
			get { return new Guid("0f1c147d-0b2e-4240-9521-306de6d07db4"); }
		}

		/// <summary>
		/// Gets a guid for the setting Silent
		/// </summary>
		public static Guid Silent
		{
			get { return new Guid("8FAD962B-2D8B-4361-94A5-69039BD255BD"); }
		}

		/// <summary>
		/// Gets a guid for the setting No UI
		/// </summary>
		public static Guid NoUI
		{
			get { return new Guid("EED3B923-AF18-4823-A7F0-4FB52DB30AA6"); }
		}

		/// <summary>
		/// Gets a guid for the setting No Reboot
		/// </summary>
		public static Guid NoReboot
		{
			get { return new Guid("64D325BD-4C52-4b7a-B6CC-C9ECC2F955F5"); }
		}

		/// <summary>
		/// Gets a guid for the setting Unattended
		/// </summary>
		public static Guid Unattended
		{
			get { return new Guid("E3D24CF3-F844-4a3b-B47A-ED6216B41EE0"); }
		}

		/// <summary>
		/// Gets a guid for the setting Default Install
		/// </summary>
		public static Guid DefaultInstall
		{
			get { return new Guid("824BABBA-49DC-43d5-B51B-9A59FBDE0B21"); }
		}

		/// <summary>
		/// Gets a guid for the setting Brareza Recommended
		/// </summary>
		public static Guid BrarezaRecommended
		{
			get { return new Guid("D27B86B9-101A-4f44-98A2-35A15EEE7223"); }
		}

		/// <summary>
		/// Gets a guid for the setting Allow Downgrade
		/// </summary>
		public static Guid AllowDowngrade
		{
			get { return new Guid("00C5BD1D-8FA4-4343-8864-CB660DC2B4C8"); }
		}

		/// <summary>
		/// Gets a guid for the setting Customer Defined
		/// </summary>
		public static Guid CustomerDefined
		{
			get { return new Guid("66E4D89A-ACF5-4deb-9DFC-CB95DD00A73A"); }
		}

		/// <summary>
		/// Each read calls Helpers.Guid2Coll again to wrap the single DefaultInstall option.
		/// </summary>
		public static GuidCollection DefaultInstallGuidCollection
		{
			get { return Helpers.Guid2Coll(SoftwareInstallationOptions.DefaultInstall); }
		}

		public static GuidCollection UnattendedInstallGuidCollection
		{
			get { return Helpers.Guid2Coll(SoftwareInstallationOptions.Unattended); }
		}

		/// <summary>
		/// Wraps only Install. Silent, NoReboot and the other options are not included.
		/// </summary>
		public static GuidCollection InstallGuidCollection
		{
			get { return Helpers.Guid2Coll(SoftwareInstallationOptions.Install); }
		}
	}
}
