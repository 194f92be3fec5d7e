using System;
using System.Collections.Generic;
using System.Resources;
using System.IO;
using System.Globalization;
using System.Runtime.InteropServices;
using Brareza.NS;
using System.Xml;
using Brareza.Common;
using Brareza.NS.Exceptions;
using Brareza.SoftwareManagement.Constants;
using Brareza.SoftwareManagement.DataClasses;
using Microsoft.Deployment.WindowsInstaller;
using Brareza.NS.ItemManagement;
using Brareza.NS.Utilities;
using Brareza.SoftwareManagement.Utilities;
using Brareza.NS.Logging;

namespace Brareza.SoftwareManagement.Resources
{
    /// <summary>
    /// This Resource class represents an MSI Package
    /// </summary>
    [Serializable]
    [Guid("8cf26425-451f-4231-abcc-730b1a61904f")]
    public class MsiSoftwareInstallationFileResource : SoftwareInstallationFileResource
    {
        private Guid m_gMsiProductCode = Guid.Empty;
        private Guid m_gMsiUpgradeCode = Guid.Empty;

        [NonSerialized]
        private BrarezaResourceManager rm = new BrarezaResourceManager( typeof( MsiSoftwareInstallationFileResource ) );

        /// <summary>
        /// Empty Constructor. Used by the framework to reconstitute this resource.
        /// </summary>
        public MsiSoftwareInstallationFileResource()
            : base( ResourceTypes.MsiSoftwareInstallationFile )
        {
            //Left Empty
        }

        /// <summary>
        /// Constructor used by the framework, for loading resources
		/// of different types within the same hierarchy
        /// </summary>
        /// <param name="guidResourceType"></param>
        public MsiSoftwareInstallationFileResource( Guid guidResourceType )
            : base( guidResourceType )
        {
            //Left Empty
        }

        #region Public Properties
        /// <summary>
        /// The version of this installation file.
        /// 
        /// Implementing classes should override this property.
        /// </summary>
        public override Version Version
        {
            // Looks up an installed product by MsiProductCode; when that fails, a warning is logged
            // and null is returned rather than throwing, so callers must handle a null Version.
            get
            {
                Version versionReturn = null;
                try
                {
                    ProductInstallation productInstall = new ProductInstallation(this.MsiProductCode.ToString("B").ToUpperInvariant());
                    versionReturn = productInstall.ProductVersion;
                }
                catch (Exception ex)
                {
                    EventLog.ReportWarning(String.Format("Unable to obtain MSI package for {0} : {1}", Description, ex.ToString()));
                }

                return versionReturn;
            }
        }      

        /// <summary>
        /// The url where parameters can be added via the command line builder
        /// </summary>
        public override String CommandLineBuilderUrl
        {
            get
            {
                return "/Brareza/SoftwareManagement/Dialogs/CommandLineBuilder/dlgMSICommandLineBuilder.aspx";
            }
        }

        /// <summary>
        /// Get or set the MsiProductCode
        /// </summary>
        public Guid MsiProductCode
        {
            get
            {
                return m_gMsiProductCode;
            }
            set
            {
                m_gMsiProductCode = value;
            }
        }

        /// <summary>
        /// Get or Set the MsiUpgradeCode
        /// </summary>
        public Guid MsiUpgradeCode
        {
            get
            {
                return m_gMsiUpgradeCode;
            }
            set
            {
                m_gMsiUpgradeCode = value;
            }
        }
        #endregion

        /// <summary>
        /// Create a Software Installation File procedurally.
        /// </summary>
        /// <param name="sFilePath"></param>
        /// <param name="ContainedByPackage"></param>
        /// <returns></returns>
        public new static SoftwareInstallationFileResource CreateInstallationFile( String Name, long lFileSize, string MD5Filehash, Guid ContainedByPackage )
        {
            return CreateInstallationFile( Name, lFileSize, MD5Filehash, typeof( MsiSoftwareInstallationFileResource ), ContainedByPackage );
        }

        /// <summary>
        /// Create a Software Installation File procedurally.
        /// </summary>
        /// <param name="sFilePath"></param>
        /// <param name="ContainedByPackage"></param>
        /// <returns></returns>
        public new static SoftwareInstallationFileResource CreateInstallationFile( String sFilePath, Guid ContainedByPackage )
        {
            MsiSoftwareInstallationFileResource theInstallationFile =
                (MsiSoftwareInstallationFileResource)CreateInstallationFile( sFilePath, typeof( MsiSoftwareInstallationFileResource ), ContainedByPackage );

            // The database is opened only to read the two codes; the result is saved before the
            // database is closed.
            Microsoft.Deployment.WindowsInstaller.Database database = new Microsoft.Deployment.WindowsInstaller.Database( sFilePath );

            theInstallationFile.MsiProductCode = Helpers.ConvertToGuid( database.ExecutePropertyQuery( "ProductCode" ) );
            theInstallationFile.MsiUpgradeCode = Helpers.ConvertToGuid( database.ExecutePropertyQuery( "UpgradeCode" ) );

            //Save to complete our operation.
            theInstallationFile.Save();
            database.Close();

            return theInstallationFile;
        }

        /// <summary>
        /// Called by the AddPackageWizard to determine if it should create this SoftwareInstallationFile
        /// or a different various type.
        /// </summary>
        /// <param name="Filename"></param>
        /// <returns></returns>
        public override bool IsSoftwareInstallationFile( String Filename )
        {
            // Extension check is case-insensitive, so ".MSI" also matches; any other extension, or
            // none, returns false.
            if ( String.Compare( System.IO.Path.GetExtension( Filename ), ".msi", true ) == 0 )
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Resources that supports more than one commandlinetypes should implement this.
        /// 
        /// This coniderable confusing because there are several ways that SoftwareInstallations
        /// support comandline types. See SoftwareInstallationFileResource.GenerateCommandLineItems
        /// for the gist of this method.
        /// </summary>
        public override SoftwareManagementCollection SupportedCommandlineTypes
        {
            get
            {
                // Adds Repair on top of whatever command line types the base class supports.
                SoftwareManagementCollection collection = base.SupportedCommandlineTypes;

                collection.Add( CommandLineTypes.Repair );

                return collection;
            }
        }

        /// <summary>
        /// This function is called more than once.  For every [*.msi, *.exe, etc...] included in
        /// the package.  Let's say for example that a SoftwarePackage had an the msi & 2 exe files
        /// included within the package.
        /// 
        /// SoftwarePackageResource com = pkg.Software.Commands[ "Microsoft .Net Framework [SoftwarePackageResource]" ];
        /// SoftwareInstallationFileResource fil = (SoftwareInstallationFileResource)com.Installable;
        ///	
        /// "fil" would be either an
        /// 
        /// "VCRedist_x86.exe [Product Program File]"
        /// "VCRedist_x64.exe [Product Program File]"
        /// "Microsoft .Net Framework [Product Msi File]"
        /// 
        /// </summary>
        public override SoftwareManagementCollection GeneratePrograms( string sPath )
        {
            // Collects, per created command line, the Guid and localisation key for its name and
            // description so they can be resolved together at the end.
            List<BrarezaString> resourcesList = new List<BrarezaString>();
            SoftwareManagementCollection commandlineCollection = new SoftwareManagementCollection();

            //We want to add our different commandlines we support
            SoftwareCommandLine comandLine = null;

            string strPublisherPlusFilename = Name;
            // A managed package addresses its files by the path recorded during packaging, so
            // every generated command line uses that path rather than the resource name; a plain
            // resource falls back to Name.
            if ( !string.IsNullOrEmpty(LocationWithinManagedPackage) )
            {
                /*
                 * This is a managed package.
                 * 
                 * Use the uri, relative to the package root instead of the name,
                 * that was created during the packaging operation.
                 */
                strPublisherPlusFilename = LocationWithinManagedPackage;
            }


            // Each command line is created and saved before its two resource-string keys are
            // recorded, because the keys are bound to the item Guid, which is only final after
            // CreateWithRetry.
            comandLine = (SoftwareCommandLine)Item.CreateInstance( typeof( SoftwareCommandLine ).GUID );
            comandLine.Name = rm.GetString( "cmdInstallAllUsersNoUI" );
            comandLine.RequiresPackage = true;
            // Default install: silent, and ALLUSERS=2 lets the installer choose a per-machine or
            // per-user install. Success codes 1641 and 3010 are the Windows Installer codes for a
            // completed install that started or needs a reboot, so they count as success alongside
            // 0.
            comandLine.CommandLine = "msiexec.exe /i \"" + strPublisherPlusFilename + "\" /qn ALLUSERS=2";
            comandLine.Description = String.Format( rm.GetString( "cmdInstallAllUsersNoUIDesc" ), strPublisherPlusFilename );
            comandLine.CommandLineType = CommandLineTypes.Install;
            comandLine.IsDefault = true;
            comandLine.SuccessCodes = "0,1641,3010";
            comandLine.PackageGuid = this.SoftwarePackage;
            Helpers.CreateWithRetry( comandLine, Guids.Product );
            resourcesList.Add( new BrarezaString( comandLine.Guid, "installMSI.cmdInstallAllUsersNoUI.name" ) );
            resourcesList.Add( new BrarezaString( comandLine.Guid, "installMSI.cmdInstallAllUsersNoUI.description" ) );
            commandlineCollection.Add( comandLine.Guid );

            // Interactive variant of the all-users install; not marked default so only one install
            // command line is the default.
            comandLine = (SoftwareCommandLine)Item.CreateInstance( typeof( SoftwareCommandLine ).GUID );
            comandLine.Name = rm.GetString( "cmdInstallAllUsers" );
            comandLine.RequiresPackage = true;
            comandLine.CommandLine = "msiexec.exe /i \"" + strPublisherPlusFilename + "\" ALLUSERS=2";
            comandLine.Description = String.Format( rm.GetString( "cmdInstallAllUsersDesc" ), strPublisherPlusFilename );
            comandLine.CommandLineType = CommandLineTypes.Install;
            comandLine.SuccessCodes = "0,1641,3010";
            comandLine.PackageGuid = this.SoftwarePackage;
            Helpers.CreateWithRetry( comandLine, Guids.Product );
            resourcesList.Add( new BrarezaString( comandLine.Guid, "installMSI.cmdInstallAllUsers.name" ) );
            resourcesList.Add( new BrarezaString( comandLine.Guid, "installMSI.cmdInstallAllUsers.description" ) );
            commandlineCollection.Add( comandLine.Guid );
			
            // Silent install without ALLUSERS, so the package's own per-user or per-machine choice
            // applies.
            comandLine = (SoftwareCommandLine)Item.CreateInstance( typeof( SoftwareCommandLine ).GUID );
            comandLine.Name = rm.GetString( "cmdInstallNoUI" );
            comandLine.RequiresPackage = true;
            comandLine.CommandLine = "msiexec.exe /i \"" + strPublisherPlusFilename + "\" /qn";
            comandLine.Description = String.Format( rm.GetString( "cmdInstallNoUIDesc" ), strPublisherPlusFilename );
            comandLine.CommandLineType = CommandLineTypes.Install;
            comandLine.SuccessCodes = "0,1641,3010";
            comandLine.PackageGuid = this.SoftwarePackage;
            Helpers.CreateWithRetry( comandLine, Guids.Product );
            resourcesList.Add( new BrarezaString( comandLine.Guid, "installMSI.cmdInstallNoUI.name" ) );
            resourcesList.Add( new BrarezaString( comandLine.Guid, "installMSI.cmdInstallNoUI.description" ) );
            commandlineCollection.Add( comandLine.Guid );
			
            // Plain interactive install with no switches.
            comandLine = (SoftwareCommandLine)Item.CreateInstance( typeof( SoftwareCommandLine ).GUID );
            comandLine.Name = rm.GetString( "cmdInstall" );
            comandLine.RequiresPackage = true;
            comandLine.CommandLine = "msiexec.exe /i \"" + strPublisherPlusFilename + "\"";
            comandLine.Description = String.Format( rm.GetString( "cmdInstallDesc" ), strPublisherPlusFilename );
            comandLine.CommandLineType = CommandLineTypes.Install;
            comandLine.SuccessCodes = "0,1641,3010";
            comandLine.PackageGuid = this.SoftwarePackage;
            Helpers.CreateWithRetry( comandLine, Guids.Product );
            resourcesList.Add( new BrarezaString( comandLine.Guid, "installMSI.cmdInstall.name" ) );
            resourcesList.Add( new BrarezaString( comandLine.Guid, "installMSI.cmdInstall.description" ) );
            commandlineCollection.Add( comandLine.Guid );

            //See if we can grab the productcode.  May not be preneset in all MSIs, specifically Office Pro.  In which case we should
            //not bother trying to refer to the product file and use the product code instead.
            string productCode = string.Empty;
            // The product code is read from the file at sPath, not from the stored MsiProductCode
            // field. When it is present, uninstall and repair can address the installed product
            // directly and need no copy of the package.
            using ( Microsoft.Deployment.WindowsInstaller.Database msiDatabase = new Microsoft.Deployment.WindowsInstaller.Database( sPath ) )
            {
                productCode = msiDatabase.ExecutePropertyQuery( "ProductCode" );
            }

            comandLine = (SoftwareCommandLine)Item.CreateInstance( typeof( SoftwareCommandLine ).GUID );
            comandLine.Name = rm.GetString( "cmdUninstallNoUI" );
            // With a product code the uninstall runs without the package (RequiresPackage false);
            // otherwise it must point at the package file and so needs it delivered.
            if ( !string.IsNullOrEmpty( productCode ) )
            {
                comandLine.CommandLine = "msiexec.exe /x " + productCode + " /qn";
                comandLine.RequiresPackage = false;
            }
            else
            {
                comandLine.CommandLine = "msiexec.exe /x \"" + strPublisherPlusFilename + "\" /qn";
                comandLine.RequiresPackage = true;
            }
            comandLine.PackageGuid = this.SoftwarePackage;
            // The description always names the package path even when the command line uses the
            // product code.
            comandLine.Description = String.Format( rm.GetString( "cmdUninstallNoUIDesc" ), strPublisherPlusFilename );
            comandLine.CommandLineType = CommandLineTypes.Uninstall;
            comandLine.IsDefault = true;
            comandLine.SuccessCodes = "0,1641,3010";
            Helpers.CreateWithRetry( comandLine, Guids.Product );
            resourcesList.Add( new BrarezaString( comandLine.Guid, "installMSI.cmdUninstallNoUI.name" ) );
            resourcesList.Add( new BrarezaString( comandLine.Guid, "installMSI.cmdUninstallNoUI.description" ) );
            commandlineCollection.Add( comandLine.Guid );

            // Repair uses /fomus with the same product-code-or-file choice as uninstall. Unlike
            // the other command lines, no success codes are set here.
            comandLine = (SoftwareCommandLine)Item.CreateInstance( typeof( SoftwareCommandLine ).GUID );
            comandLine.Name = rm.GetString( "cmdRepairNoUI" );
            if ( !string.IsNullOrEmpty( productCode ) )
            {
                comandLine.CommandLine = "msiexec.exe /fomus " + productCode + " /qn";
                comandLine.RequiresPackage = false;
            }
            else
            {
                comandLine.CommandLine = "msiexec.exe /fomus \"" + strPublisherPlusFilename + "\" /qn";
                comandLine.RequiresPackage = true;
            }
            comandLine.PackageGuid = this.SoftwarePackage;
            comandLine.Description = String.Format( rm.GetString( "cmdRepairNoUIDesc" ), strPublisherPlusFilename );
            comandLine.CommandLineType = CommandLineTypes.Repair;
			comandLine.IsDefault = true;
            Helpers.CreateWithRetry( comandLine, Guids.Product );
            resourcesList.Add( new BrarezaString( comandLine.Guid, "installMSI.cmdRepairNoUI.name" ) );
            resourcesList.Add( new BrarezaString( comandLine.Guid, "installMSI.cmdRepairNoUI.description" ) );
            commandlineCollection.Add( comandLine.Guid );

            // Applied once after all six command lines exist, using every Guid and key pair
            // gathered above.
            SoftwareCommandLine.SetNameAndDescription( resourcesList, strPublisherPlusFilename );
            return commandlineCollection;
        }

        /// <summary>
        /// Called when the Resource is created.
        /// </summary>
        protected override void OnCreate()
        {
            base.OnCreate();
        }

        /// <summary>
        /// For given file, an installation resource should be able to return the relevant Component Details.
        /// Component Details can be figured by performing a lookup in a database, reading header info, etc.. whatever makes
        /// sense in the situation.
        /// </summary>
        /// <param name="sFilePath"></param>
        /// <returns>The Component Details of the File</returns>
        public override ComponentDetails GetComponentDetails( string sFilePath )
        {
            ComponentDetails cdReturn = new ComponentDetails();

            using ( Microsoft.Deployment.WindowsInstaller.Database database = new Microsoft.Deployment.WindowsInstaller.Database( sFilePath ) )
            {
                cdReturn.CompanyName = database.ExecutePropertyQuery( "Manufacturer" );
                if ( !string.IsNullOrEmpty( cdReturn.CompanyName ) )
                {
                    cdReturn.CompanyName = cdReturn.CompanyName.Trim();
                }

                cdReturn.Version = database.ExecutePropertyQuery( "ProductVersion" );
                if ( !string.IsNullOrEmpty( cdReturn.Version ) )
                {
                    cdReturn.Version = cdReturn.Version.Trim();
                }

                cdReturn.Name = database.ExecutePropertyQuery( "ProductName" );
                if ( !string.IsNullOrEmpty( cdReturn.Name ) )
                {
                    cdReturn.Name = cdReturn.Name.Trim();
                }
                // An empty or whitespace-only ProductName falls back to the file name, so Name is
                // never empty.
                if ( string.IsNullOrEmpty( cdReturn.Name ) )
                {
                    cdReturn.Name = Path.GetFileName( sFilePath );
                }

                // The summary Template has the form "platforms;languages", for example
                // "Intel;1033". The first platform becomes the architecture, with "Intel" reported
                // as "x86"; the first language ID becomes the culture.
                string template = database.SummaryInfo.Template;
                if (!string.IsNullOrEmpty(template))
                {
                    string[] splitTemplate = template.Split(new char[] { ';' });
                    if (!string.IsNullOrEmpty(splitTemplate[0]))
                    {
                        string[] split = splitTemplate[0].Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                        if (split.Length > 0)
                        {
                            if (string.Compare(split[0], "Intel", true) == 0)
                            {
                                cdReturn.Architecture = "x86";
                            }
                            else
                            {
                                cdReturn.Architecture = split[0];
                            }
                        }
                    }
                    // This index assumes the Template contains a ';'; a Template with no ';' makes
                    // splitTemplate hold a single element.
                    if (!string.IsNullOrEmpty(splitTemplate[1]))
                    {
                        string[] split = splitTemplate[1].Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                        if (split.Length > 0)
                        {
                            string sLangID = split[0];
                            if (!string.IsNullOrEmpty(sLangID))
                            {
                                // int.Parse throws on a non-numeric ID; zero is treated as
                                // language-neutral and leaves Culture unset.
                                int langid = int.Parse(sLangID);
                                if (langid > 0)
                                {
                                    cdReturn.Culture = new CultureInfo(langid);
                                }
                            }
                        }
                    }
                }

                // Reading the codes here also updates this resource's own fields, which the
                // detection rule below depends on.
                MsiProductCode = Helpers.ConvertToGuid( database.ExecutePropertyQuery( "ProductCode" ) );
                MsiUpgradeCode = Helpers.ConvertToGuid( database.ExecutePropertyQuery( "UpgradeCode" ) );
            }

            // The rule tests whether the product with this code is installed, using the "B" format
            // (braced Guid). If no ProductCode was found, the rule carries whatever ConvertToGuid
            // produced.
            cdReturn.DetectionRuleXml = @"<ruleset type=""Smart""><and><rule engine=""{dc9b3e4c-7273-4e88-981a-f27826ce8aee}""><detection version=""7.0"" legacy62RuleProvider=""standard""><installed><expression><msiProductInstalled productCode=""" + MsiProductCode.ToString("B") + @""" impersonateInteractiveUser=""True"" /></expression></installed></detection></rule></and></ruleset>";
            cdReturn.DetectionRuleEngine = new Guid( "DF407668-EC52-4582-8C1D-0C4D73E9530E" );

            // Adds the Windows platform to the details, first creating the collection if it is
            // null.
            if (cdReturn.arrSupportedPlatforms == null)
            {
                cdReturn.arrSupportedPlatforms = new GuidCollection();
            }
            cdReturn.arrSupportedPlatforms.Add( SoftwarePlatformResource.Platform_Windows );
            return cdReturn;
        }

        /// <summary>
        /// This method allows for special hash generation to occur for msi's.
        /// </summary>
        /// <returns></returns>
        public override string GenerateHash( string source )
        {
            try
            {
                // On any failure the exception is logged and an empty string is returned instead
                // of a fingerprint, so callers receive no exception.
                MsiFingerprint fingerprint = new MsiFingerprint();
                return fingerprint.GetMsiFingerprint( source );
            }
            catch ( Exception ex )
            {
                EventLog.ReportException( "Exception generating MSI Fingerprint for " + source, ex );
                return string.Empty;
            }
        }

        #region Xml Serialization
        /// <summary>
        /// Called when the resource is being serialized to an xmll file.  Allows us to write out Member variables,etc...
        /// </summary>
        /// <param name="xmlBuilder"></param>
        protected override void OnToXml( XmlTextWriter xmlBuilder )
        {
            base.OnToXml( xmlBuilder );

            // Both codes are written in the default Guid format; missing elements are read back as
            // Guid.Empty.
            xmlBuilder.WriteElementString( "msiProductCode", MsiProductCode.ToString() );
            xmlBuilder.WriteElementString( "msiUpgradeCode", MsiUpgradeCode.ToString() );
        }

        /// <summary>
        /// Called when the resource is being read in from an xml file
        /// </summary>
        /// <param name="itemNode"></param>
        protected override void OnFromXml( XmlNode itemNode )
        {
            base.OnFromXml( itemNode );

            MsiProductCode = XmlUtils.GetXmlNodeGuid( itemNode, "msiProductCode", Guid.Empty );
            MsiUpgradeCode = XmlUtils.GetXmlNodeGuid( itemNode, "msiUpgradeCode", Guid.Empty );
        }
        #endregion
    }
}
