/*
 * Holds the options for an agent install or uninstall and turns them into a flat list of
 * command-line switches and values through ParameterArray. The getter picks the executable URL by
 * action, adds host and base URL switches, an optional closest-package lookup, install-only
 * display and path switches, and then package-access credentials. Each read of ParameterArray,
 * AccUserName or AccUserPassword fetches the credentials again through GetAccCredentials, which
 * adds the domain prefix and encrypts the password to Base64. Nothing is cached, so properties can
 * be set in any order before ParameterArray is read.
 */
using System.Collections;
using System.Security.Principal;
using Brareza.NS;
using Brareza.NS.Logging;
using Brareza.NS.ItemManagement;
using Brareza.NS.Utilities;
using Brareza.NS.Security.Cryptography;
using Brareza.NS.StandardItems.SoftwareDelivery;

namespace Brareza.NS.StandardItems.AgentSettings
{
	/// <summary>
	/// This is the class that contains the parameters for the Core Agent Install task. 
	/// </summary>
	public class CoreAgentInstallParameters
	{
		public enum EInstallAction {
			INSTALL,
			UNINSTALL
		}

		bool _bUseClosestPackageServer = false;
		bool _bUseWebProxy = false;
		bool _bShowAddRemove = false;
		bool _bShowStartMenu = false;
		bool _bShowTrayIcon = true;
		bool _bRegisterDiagnostics = false;
		EInstallAction _enInstallAction = EInstallAction.INSTALL;
		string _strHostName = string.Empty;
		string _strBaseUrl = string.Empty;
		string _strInstallationPath = string.Empty;
		string _strExtraParameters = string.Empty;
		bool _bForce32bitInstall = false;

		/// <summary>
		/// Builds a new list on each read. Example: UNINSTALL with UseClosestPackageServer gives
		/// "-uninstall", "-u", BaseUrl plus the uninstaller path, "-s", host, "-w", BaseUrl,
		/// "-findClosestPackage", the GUID, "-productExecutable", "VeltaVexUninstall.exe", then the
		/// credential pairs. BaseUrl is joined to the path with no separator added.
		/// </summary>
		public ArrayList ParameterArray
		{
			get
			{ 
				ArrayList arrList = new ArrayList();
				string strExecutable = BaseUrl + @"NS/NSCap/Bin/Win32/X86/NS Client Package/AeXNSC.exe";
				// Uninstall swaps the executable URL and puts "-uninstall" ahead of every other
				// switch.
				if (InstallAction == EInstallAction.UNINSTALL)
				{
					arrList.Add("-uninstall");
					strExecutable = BaseUrl + @"NS/NSCap/Bin/Win32/X86/NS Client Package/VeltaVexUninstall.exe";
				}
				arrList.Add("-u");
				arrList.Add(strExecutable);
				arrList.Add("-s");
				arrList.Add(HostName);
				arrList.Add("-w");
				arrList.Add(BaseUrl);
				// The product executable named here follows the install action, so it matches the
				// file chosen for "-u".
				if (UseClosestPackageServer)
				{
					arrList.Add("-findClosestPackage");
					arrList.Add("47E1F709-5EF8-44EA-9A1A-955620A09ED4");
					arrList.Add("-productExecutable");
					if (InstallAction == EInstallAction.UNINSTALL)
					{
						arrList.Add("VeltaVexUninstall.exe");
					}
					else
					{
						arrList.Add("AeXNSC.exe");
					}
				}
				if (UseWebProxy)	    arrList.Add("-preconfig");
				// Display, path, diagnostics and extra-parameter switches are added only for
				// INSTALL, so these properties have no effect on an uninstall.
				if (InstallAction == EInstallAction.INSTALL)
				{
					if (!ShowStartMenu )	arrList.Add("-nostartmenu");
					if (!ShowTrayIcon )		arrList.Add("-notrayicon");
					if (ShowAddRemove )		arrList.Add("-addremove");
					// The setter maps null to string.Empty, so this one comparison covers both
					// unset and null.
					if (InstallationPath != string.Empty) 
					{
						arrList.Add("-d");
						arrList.Add(InstallationPath);
					}
					if (RegisterDiagnostics)
					{
						arrList.Add("-diagnostics");
					}
					string strExtraParameters = ExtraParameters;
					// Example: empty ExtraParameters with Force32bitInstall set gives "-e"
					// followed by " /platform=x86 ". The padding spaces keep it apart from any
					// text the caller already set.
					if (Force32bitInstall)
					{
						strExtraParameters += " /platform=x86 ";          
					}
					if (strExtraParameters != string.Empty )
					{
						arrList.Add("-e");
						arrList.Add(strExtraParameters);
					}
				}
                // Credential switches are added for both actions and always come last in the list.
                string accName, accPassword;
                GetAccCredentials(out accName, out accPassword);
                arrList.Add("-accUserName");
                arrList.Add(accName);
                arrList.Add("-accUserPassword");
                arrList.Add(accPassword);

                arrList.TrimToSize();
				return arrList;
			}
		}
		
		public EInstallAction InstallAction 
		{
			get 
			{ 
				return _enInstallAction;
			}
			set 
			{
				_enInstallAction = value;
			}
		} // end InstallAction property

		public string HostName 
		{
			get 
			{ 
				return _strHostName;
			}
			set 
			{
				_strHostName = value;
			}
		} // end HostName property
		
		public string BaseUrl 
		{
			get 
			{ 
				return _strBaseUrl;
			}
			set 
			{
				_strBaseUrl = value;
			}
		} // end BaseUrl property

		public bool UseWebProxy 
		{
			get 
			{ 
				return _bUseWebProxy;
			}
			set 
			{
				_bUseWebProxy = value;
			}
		} // end UseWebProxy property


		public bool ShowAddRemove 
		{
			get 
			{ 
				return _bShowAddRemove;
			}
			set 
			{
				_bShowAddRemove = value;
			}
		} // end ShowAddRemove property

		public bool ShowStartMenu 
		{
			get 
			{ 
				return _bShowStartMenu;
			}
			set 
			{
				_bShowStartMenu = value;
			}
		} // end ShowStartMenu property

		public bool ShowTrayIcon 
		{
			get 
			{ 
				return _bShowTrayIcon;
			}
			set 
			{
				_bShowTrayIcon = value;
			}
		} // end ShowTrayIcon property

		public bool Force32bitInstall 
		{
			get 
			{ 
				return _bForce32bitInstall;
			}
			set 
			{
				_bForce32bitInstall = value;
			}
		} // end Force32bitInstall property

		public bool RegisterDiagnostics 
		{
			get 
			{ 
				return _bRegisterDiagnostics;
			}
			set 
			{
				_bRegisterDiagnostics = value;
			}
		} // end RegisterDiagnostics property

		public string InstallationPath
		{
			get 
			{ 
				return _strInstallationPath;
			}
			set 
			{
				if (value == null)
				{
					_strInstallationPath = string.Empty;
				}
				else
				{
					_strInstallationPath = value;
				}
			}
		}

		public string ExtraParameters
		{
			get 
			{ 
				return _strExtraParameters;
			}
			set 
			{
				if (value == null)
				{
					_strExtraParameters = string.Empty;
				}
				else
				{
					_strExtraParameters = value;
				}
			}
		}

		public bool UseClosestPackageServer
		{
			get 
			{ 
				return _bUseClosestPackageServer;
			}
			set 
			{
				_bUseClosestPackageServer = value;
			}
		} // end useClosestPackageServer property

		/// <summary>
		/// Each read calls GetAccCredentials again, so reading both the name and the password
		/// fetches and encrypts twice.
		/// </summary>
		public string AccUserName
		{
			get 
			{ 
				string accName;
				string accPassword;
                GetAccCredentials(out accName, out accPassword);
				return accName;
			}
		} // end AccUserName property

		public string AccUserPassword
		{
			get 
			{ 
				string accName;
				string accPassword;
				GetAccCredentials(out accName, out accPassword);
				return accPassword;
			}
		} // end AccUserPassword property


		/// <summary>
		/// Returns the package-access account as an optionally domain-qualified name and a password
		/// already encrypted to Base64, never the plain password.
		/// </summary>
		protected void GetAccCredentials(out string strAccUserName, out string strAccUserPassword)
		{
			string strDomainName;
            bool bPubAccNeedsContext;

		    Brareza.NS.StandardItems.SoftwareDelivery.SWDSupport.GetPackageAccessCredentials(out strDomainName, out strAccUserName, out strAccUserPassword, out bPubAccNeedsContext);

			// When the flag is set, AppIdentity may overwrite the name, password and domain
			// through the ref parameters before the domain prefix is applied.
			if (bPubAccNeedsContext)
			{
				Brareza.NS.Utilities.AppIdentity.GetApplicationId(ref strAccUserName, ref strAccUserPassword, ref strDomainName);
			}

			// Example: domain "CORP" and name "svc" give "CORP\svc". A null or empty domain leaves
			// the name unchanged.
			if((strDomainName != null) && (strDomainName.Length > 0))
				strAccUserName = strDomainName + "\\" + strAccUserName;

            // The using block disposes the key after the password is encrypted in place.
            using(SymmetricKeyInfo key = SymmetricKeyManager.GetKeyWithImpersonation("NS.AgentSettings"))
			{
				strAccUserPassword = Brareza.NS.Utilities.BasicCrypto.EncryptToBase64String(strAccUserPassword, key);
			}
		}


	} // end CoreAgentInstallParameters class
} // end namespace
