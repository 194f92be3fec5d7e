using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Brareza.Diagnostics.Support;
using Brareza.NS.Configuration;
using Brareza.NS.Utilities;
using Microsoft.Win32;

namespace Brareza.NS.Installation
{
	/// <summary>
	/// The account the server's Windows services log on with: the services registered under the server's
	/// Services key (005's RegisterSmpServiceMetadata) to run as the application identity.
	/// </summary>
	public static class ServiceConfiguration
	{
		private const string ServicesKey = @"Software\Brareza\eXpress\Notification Server\Services";
		private const int ServiceChangeConfig = 0x0002;

		/// <summary>
		/// Makes the account the application identity: each service registered to run as it logs on with the
		/// account from its next start (through the service control manager), then the account is stored and the
		/// server's processes are told of the change.
		/// </summary>
		public static void ConfigureServices(string user, string password)
		{
			// The service control manager takes a local account as ".\user".
			string account = user.IndexOf('\\') < 0 && user.IndexOf('@') < 0 ? @".\" + user : user;
			IntPtr manager = ServiceApiWrapper.OpenSCManager(null, null, ServiceApiWrapper.ServiceControlAccessRights.Connect);
			if (manager == IntPtr.Zero)
				throw new Win32Exception(Marshal.GetLastWin32Error(), "Cannot open the service control manager.");
			try
			{
				foreach (string name in GetAppIdentityServices())
				{
					IntPtr service = ServiceApiWrapper.OpenService(manager, name, (ServiceApiWrapper.ServiceControlAccessRights)ServiceChangeConfig);
					if (service == IntPtr.Zero)
						throw new Win32Exception(Marshal.GetLastWin32Error(), "Cannot open the service " + name + ".");
					try
					{
						if (!ServiceApiWrapper.ChangeServiceConfig(service, ServiceApiWrapper.ServiceNoChange, ServiceApiWrapper.ServiceNoChange,
								ServiceApiWrapper.ServiceNoChange, null, null, IntPtr.Zero, null, account, password, null))
							throw new Win32Exception(Marshal.GetLastWin32Error(), "Cannot set the account of the service " + name + ".");
					}
					finally
					{
						ServiceApiWrapper.CloseServiceHandle(service);
					}
				}
			}
			finally
			{
				ServiceApiWrapper.CloseServiceHandle(manager);
			}
			ConfigurationSupport.SetAppIdentity(user, password);
			AppIdentityChangedMessage.RaiseAppIdentityChangeNotification(user, password);
		}

		/// <summary>
		/// The registered services marked to run as the application identity.
		/// </summary>
		private static List<string> GetAppIdentityServices()
		{
			var result = new List<string>();
			using (RegistryKey services = Registry.LocalMachine.OpenSubKey(ServicesKey))
			{
				foreach (string name in services == null ? new string[0] : services.GetSubKeyNames())
				{
					using (RegistryKey service = services.OpenSubKey(name))
					{
						if (Convert.ToInt32(service.GetValue("AppIdentity", 0)) == 1)
							result.Add(name);
					}
				}
			}
			return result;
		}
	}
}
