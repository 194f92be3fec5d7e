/*
 * Recognises an installer as a setup.exe with a setup.ini in the same folder, then reads that ini
 * through the Windows profile API to build install and uninstall command lines and fill in
 * component details. GeneratePrograms and GetComponentDetails repeat the same steps: find
 * setup.ini beside the exe, copy it to a temporary file, and look for a package name under
 * Startup/PackageName or Product/msi. When that package exists, its MSI data supplies the
 * uninstall product code or the whole component details. Any file not named setup.exe is handed to
 * the base class.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Brareza.Common;
using Brareza.NS.ItemManagement;
using Brareza.NS.Utilities;
using Brareza.SoftwareManagement.Constants;
using Brareza.SoftwareManagement.DataClasses;
using Microsoft.Deployment.WindowsInstaller;

namespace Brareza.SoftwareManagement.Resources
{
	[Guid("eb54bacc-3b4e-4eb9-a209-f9bd042975d7")]
	public class ISExeInstallationFileResource : ExeSoftwareInstallationFileResource
	{
		/// <summary>
		/// Unicode profile reader. It returns the number of characters copied, without the
		/// terminator. Every call here passes an empty default, so a return of 0 means the key is
		/// missing or empty.
		/// </summary>
		[DllImport("kernel32.dll", EntryPoint = "GetPrivateProfileStringW", ExactSpelling = true, CharSet = CharSet.Unicode)]
		internal static extern int GetPrivateProfileString(
			string AppName, 
			string KeyName,                      
			string Default,                                
			System.Text.StringBuilder Result,          
			int nSize,                           
			string Filename);

		/// <summary>
		/// Fills the buffer with the ini's section names, each ending in a null, with one extra
		/// null after the last.
		/// </summary>
		[DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
		internal static extern uint GetPrivateProfileSectionNamesW(
			IntPtr lpszReturnBuffer, 
			uint nSize, 
			string lpFileName);

		/// <summary>
		/// Supplies the localized names and descriptions for the generated command lines.
		/// </summary>
		private BrarezaResourceManager rm = new BrarezaResourceManager(typeof(ISExeInstallationFileResource));

		/// <summary>
		/// The default constructor fixes the resource type to ISExeSoftwareInstallationFile; the
		/// other constructor lets callers choose the type.
		/// </summary>
		public ISExeInstallationFileResource() : base( ResourceTypes.ISExeSoftwareInstallationFile ){}

		public ISExeInstallationFileResource(System.Guid guidResourceType) : base(guidResourceType) { }

		public override bool IsSoftwareInstallationFile(string Filename)
		{
			if ( string.Compare(Path.GetExtension(Filename), ".exe", true) != 0 )
			{
				return false;
			}

			// Any .exe with another name returns false, even if a setup.ini sits beside it.
			if ( string.Compare(Path.GetFileName(Filename), "setup.exe", true) == 0 )
			{
				DirectoryInfo dir = new DirectoryInfo(Path.GetDirectoryName(Filename));
				foreach (FileSystemInfo fsi in dir.GetFileSystemInfos())
				{
					if ((!(((Object)fsi) is DirectoryInfo)) && (((Object)fsi) is FileInfo))
					{
						FileInfo myFile = (FileInfo)fsi;

						if ( string.Compare( myFile.Name, "setup.ini", true) == 0 )
						{
							return true;	
						}
					}
				}
			}

			return false;
		}

		public override SoftwareManagementCollection GeneratePrograms(string strPath)
		{
			SoftwareManagementCollection myCollection = new SoftwareManagementCollection();
			SoftwareCommandLine cmd = null;

			List<BrarezaString> list = new List<BrarezaString>();
		
			string exeName = this.Name;
			// A path inside the managed package is preferred over the bare resource name. It is
			// quoted on the command line below so paths with spaces stay whole.
			if( !string.IsNullOrEmpty(this.LocationWithinManagedPackage) )
			{
				exeName = this.LocationWithinManagedPackage;
			}

			if ( string.Compare(Path.GetFileName(strPath), "setup.exe", true) == 0 )
			{
				cmd = (SoftwareCommandLine)SoftwareCommandLine.CreateInstance(typeof(SoftwareCommandLine).GUID);
				cmd.Name = rm.GetString("cmdInstallSilent");
				cmd.RequiresPackage = true;
				cmd.PackageGuid = this.SoftwarePackage;
				cmd.CommandLine = "\"" + exeName + "\" /s";
				cmd.Description = rm.GetString("cmdInstallSilentDesc");
				cmd.CommandLineType = CommandLineTypes.Install;
				// Of the two install command lines, only the silent one (/s) is marked as the
				// default.
				cmd.IsDefault = true;
				cmd.Create(Guids.Product);
				list.Add( new BrarezaString(cmd.Guid, "installISExe.cmdInstallSilent.name") );
				list.Add( new BrarezaString(cmd.Guid, "installISExe.cmdInstallSilent.description") );

				myCollection.Add(cmd.Guid);

				cmd = (SoftwareCommandLine)SoftwareCommandLine.CreateInstance(typeof(SoftwareCommandLine).GUID);
				cmd.Name = rm.GetString("cmdInstall");
				cmd.RequiresPackage = true;
				cmd.PackageGuid = this.SoftwarePackage;
				cmd.CommandLine = "\"" + exeName + "\"";
				cmd.Description = rm.GetString("cmdInstallDesc");
				cmd.CommandLineType = CommandLineTypes.Install;
				cmd.Create(Guids.Product);
				list.Add( new BrarezaString(cmd.Guid, "installISExe.cmdInstall.name") );
				list.Add( new BrarezaString(cmd.Guid, "installISExe.cmdInstall.description") );

				myCollection.Add(cmd.Guid);

				DirectoryInfo dir = new DirectoryInfo(Path.GetDirectoryName(strPath));
				
				foreach (FileSystemInfo fsi in dir.GetFileSystemInfos())
				{
					if ((!(((Object)fsi) is DirectoryInfo)) && (((Object)fsi) is FileInfo))
					{
						FileInfo myFile = (FileInfo)fsi;

						if ( string.Compare( myFile.Name, "setup.ini", true) == 0 )
						{
							// The ini is read from a randomly named copy in the temp folder, which
							// is deleted once parsing ends.
							string tempFile = Path.GetTempPath() + Path.DirectorySeparatorChar + Path.GetRandomFileName();
							File.Copy(myFile.FullName, tempFile);

							int len = 1024;
							StringBuilder result = new StringBuilder(len);

							// The || stops at the first key that has a value, so result holds
							// PackageName when present and Product/msi only otherwise. The package
							// name is joined to the setup.exe folder.
							if ((GetPrivateProfileString("Startup", "PackageName", string.Empty, result, len, tempFile) != 0) ||
								(GetPrivateProfileString("Product", "msi", string.Empty, result, len, tempFile) != 0))
							{
								string filename = Path.GetDirectoryName(strPath) + Path.DirectorySeparatorChar + result.ToString();
								if ( File.Exists(filename) )
								{
									Microsoft.Deployment.WindowsInstaller.Database db = new Microsoft.Deployment.WindowsInstaller.Database(filename);
									cmd = (SoftwareCommandLine)SoftwareCommandLine.CreateInstance(typeof(SoftwareCommandLine).GUID);
									cmd.Name = rm.GetString("cmdUninstall");
									cmd.RequiresPackage = true;
									cmd.PackageGuid = this.SoftwarePackage;
									// The uninstall command is built from the ProductCode property
									// in the MSI's Property table, for example "msiexec.exe /x
									// {code}".
									cmd.CommandLine = "msiexec.exe /x " + db.ExecutePropertyQuery("ProductCode");
									cmd.Description = rm.GetString("cmdUninstallDesc");
									cmd.CommandLineType = CommandLineTypes.Uninstall;
									cmd.Create(Guids.Product);
									list.Add( new BrarezaString(cmd.Guid, "installISExe.cmdUninstall.name") );
									list.Add( new BrarezaString(cmd.Guid, "installISExe.cmdUninstall.description") );

									myCollection.Add(cmd.Guid);

									db.Close();
								}								
							}

							File.Delete(tempFile);
						}
					}
				}	
			}
			else
			{
				// Only setup.exe paths take this class's path. The base result is returned
				// unchanged and skips the SetNameAndDescription step below.
				return base.GeneratePrograms (strPath);
			}
			
			// Each entry pairs a created command line's guid with a string key. This lets the name
			// and description of every command be set together, using this resource's Name.
			SoftwareCommandLine.SetNameAndDescription(list, this.Name);

			return myCollection;
		}

		public override SoftwareInstallationFileResource.ComponentDetails GetComponentDetails(string sFilePath)
		{		
			//Get the Base component details
			SoftwareInstallationFileResource.ComponentDetails details = base.GetComponentDetails (sFilePath);

			//Check for setup.exe with a setup.ini beside it
			if ( string.Compare(Path.GetFileName(sFilePath), "setup.exe", true) == 0 )
			{
				DirectoryInfo dir = new DirectoryInfo(Path.GetDirectoryName(sFilePath));

				foreach (FileSystemInfo fsi in dir.GetFileSystemInfos())
				{
					if ((!(((Object)fsi) is DirectoryInfo)) && (((Object)fsi) is FileInfo))
					{
						FileInfo myFile = (FileInfo)fsi;

						if (string.Compare(myFile.Name, "setup.ini", true) == 0)
						{
							string tempFile = Path.GetTempPath() + Path.DirectorySeparatorChar + Path.GetRandomFileName();
							File.Copy(myFile.FullName, tempFile);

							int len = 1024;
							StringBuilder result = new StringBuilder(len);

							if ((ISExeInstallationFileResource.GetPrivateProfileString("Startup", "PackageName", string.Empty, result, len, tempFile) != 0) ||
								(ISExeInstallationFileResource.GetPrivateProfileString("Product", "msi", string.Empty, result, len, tempFile) != 0))
							{
								string filename = Path.GetDirectoryName(sFilePath) + Path.DirectorySeparatorChar + result.ToString();
								if (File.Exists(filename))
								{
									MsiSoftwareInstallationFileResource msiResource = new MsiSoftwareInstallationFileResource();
									// When setup.ini points to an MSI that exists, the MSI's
									// details replace the base details completely, not field by
									// field.
									details = msiResource.GetComponentDetails(filename);
								}
							}
							else if (ISExeInstallationFileResource.GetPrivateProfileString("Startup", "AppName", string.Empty, result, len, tempFile) != 0)
							{
								//Get the productname
								details.Name = result.ToString().Trim();

								// Get Section names
								uint sectionCIBufferSize = 32767;
								IntPtr sectionCIPointer = Marshal.AllocCoTaskMem((int)sectionCIBufferSize * sizeof(char));
								// The return value counts characters without the final terminator;
								// 32767 characters fit in the buffer, since it is allocated at
								// two bytes per character.
								uint sectionCIBufferContents = ISExeInstallationFileResource.GetPrivateProfileSectionNamesW(sectionCIPointer, sectionCIBufferSize, tempFile);

								// A return of 0 means no sections were read, so no company or
								// version is taken from the ini.
								if (sectionCIBufferContents > 0)
								{
									string sectionCISection = Marshal.PtrToStringUni(sectionCIPointer, (int)sectionCIBufferContents).ToString();
									Marshal.FreeCoTaskMem(sectionCIPointer);
									// The returned count leaves out the final terminator, so the
									// string still ends in one null. Dropping that null before
									// splitting avoids an empty last section. For example,
									// "Startup\0Product\0" has a count of 16; trimming to 15
									// characters gives the sections Startup and Product.
									foreach (string section in sectionCISection.Substring(0, sectionCISection.Length-1).Split('\0'))
									{
										//Get the company name
										if (ISExeInstallationFileResource.GetPrivateProfileString(section, "Manufacturer", string.Empty, result, len, tempFile) != 0)
										{
											// Every section is searched. When several sections
											// hold Manufacturer or ProductVersion, the last one
											// read wins.
											details.CompanyName = result.ToString().Trim();
										}

										//Get the version
										if (ISExeInstallationFileResource.GetPrivateProfileString(section, "ProductVersion", string.Empty, result, len, tempFile) != 0)
										{
											details.Version = result.ToString().Trim();
										}
									}
								}
							}
							else
							{
								// Get Section names
								uint sectionCIBufferSize = 32767;
								IntPtr sectionCIPointer = Marshal.AllocCoTaskMem((int)sectionCIBufferSize * sizeof(char));
								uint sectionCIBufferContents = ISExeInstallationFileResource.GetPrivateProfileSectionNamesW(sectionCIPointer, sectionCIBufferSize, tempFile);

								if (sectionCIBufferContents > 0)
								{
									string sectionCISection = Marshal.PtrToStringUni(sectionCIPointer, (int)sectionCIBufferContents).ToString();
									Marshal.FreeCoTaskMem(sectionCIPointer);
									// Same section parsing as above. Here a section gives
									// Manufacturer and ProductVersion only when it also has
									// ProductName.
									foreach (string section in sectionCISection.Substring(0, sectionCISection.Length-1).Split('\0'))
									{
										//Get the productname
										if (ISExeInstallationFileResource.GetPrivateProfileString(section, "ProductName", string.Empty, result, len, tempFile) != 0)
										{
											details.Name = result.ToString().Trim();

											//Get the company name
											if (ISExeInstallationFileResource.GetPrivateProfileString(section, "Manufacturer", string.Empty, result, len, tempFile) != 0)
											{
												details.CompanyName = result.ToString().Trim();
											}

											//Get the version
											if (ISExeInstallationFileResource.GetPrivateProfileString(section, "ProductVersion", string.Empty, result, len, tempFile) != 0)
											{
												details.Version = result.ToString().Trim();
											}
										}
									}
								}
							}

							File.Delete(tempFile);
							// The scan stops after the first file named setup.ini, whether or not
							// any fields were found.
							break;
						}
					}
				}

				//Ensure this is set to Windows
				if ( details.arrSupportedPlatforms == null )
				{
					details.arrSupportedPlatforms = new GuidCollection();
				}
				details.arrSupportedPlatforms.Add(SoftwarePlatformResource.Platform_Windows);
			}

			return details;
		}
	}
}
