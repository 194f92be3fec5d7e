/*
 * Models a software installation file as a resource that may belong to a managed software package,
 * which is stored as a singleton child resource association; the file's location inside the
 * package is kept only while that association is set. Static factories pick the concrete resource
 * type by walking the installed resource-type hierarchy downward from the installation-file type.
 * At each step they ask an instance of the type's class whether it recognises the file, then
 * create or save the item with a hash-and-size key. Archive handling is a chain of virtual hooks
 * whose base versions return neutral defaults (null, empty, false, or true for extraction), so
 * derived types can override them. Import and export add the package location, the archive entry
 * and the custom parameter as optional XML elements and carry the child associations along.
 */
#define CODE_ANALYSIS

using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Xml;
using Brareza.Common;
using Brareza.Database;
using Brareza.Database.DataAccessLayer;
using Brareza.InventoryRuleManagement;
using Brareza.NS;
using Brareza.NS.ContextManagement;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.Exceptions;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.ResourceManagement;
using Brareza.NS.StandardItems.Tasks;
using Brareza.NS.Utilities;
using Brareza.Profiling.CodeProfiling;
using Brareza.Resource;
using Brareza.SoftwareManagement.CommandLineUtility;
using Brareza.SoftwareManagement.Constants;
using ResourceAssociations = Brareza.SoftwareManagement.Constants.ResourceAssociations;
using Brareza.SoftwareManagement.SearchEngine;
using Brareza.SoftwareManagement.Utilities;

namespace Brareza.SoftwareManagement.Resources
{
    
    /// <summary>
    /// Defines a single installable program that exists within the 
    /// Client's filesystem.  It identifies an installation file that
    /// exists on the client.
    /// </summary>
    //// Attributes ////
    [Serializable]
    [Guid( "22d5a01b-a87b-4be1-a55d-d6edb182eda1" )]
    public class SoftwareInstallationFileResource : ResourceManagementItem, ISearchable
    {
        #region Statics

        /// <summary>
        /// Category name given to the code profiler when the path-based CreateInstallationFile
        /// overload runs.
        /// </summary>
        static string LogCategory = "SoftwareInstallationFileResource";

        // Returns the installed resource types that directly derive from the given resource type.
        private static readonly string SqlChildResourceTypes = @"SELECT r.Guid FROM vResourceType r
                                          JOIN dbo.ResourceTypeHierarchy rth on r.Guid = rth.ResourceTypeGuid
                                          INNER JOIN vInstalledItem i ON i.Guid = r.Guid
                                          where rth.BaseResourceTypeGuid = @resourceTypeGuid AND rth.Depth = 1";

        /// <summary>
        /// Value bag returned by GetComponentDetails; the base implementation fills only Name and
        /// SepPackageMode, so the other fields keep their defaults (null references, Guid.Empty,
        /// false) unless an override sets them.
        /// </summary>
        public struct ComponentDetails
        {
            public string Name;
            public string Version;
            public string CompanyName;
            public CultureInfo Culture;
            public string Architecture;
            public string DetectionRuleXml;
            public Guid DetectionRuleEngine;
            public string ApplicabilityRuleXml;
            public Guid ApplicabilityRuleEngine;
            public GuidCollection arrSupportedPlatforms;
            public bool GenerateLongKey;
            public SepMode SepPackageMode;
        };
        #endregion

        #region Members

        //// Members ////
        
        string m_strLocationWithinManagedPkg = string.Empty;
        
        #endregion

        #region Constructors

        //// Constructors ////
        public SoftwareInstallationFileResource()
            : base( Constants.ResourceTypes.SoftwareInstallationFile )
        { }

        /// <summary>
        /// Lets a caller or subclass register the item under a resource type other than the base
        /// installation-file type.
        /// </summary>
        public SoftwareInstallationFileResource(Guid guidResourceType)
            : base( guidResourceType )
        { }

        #endregion

        #region Properties

        /// <summary>
        /// Location of the installation file within its managed package.
        /// Empty when the file is not contained by a managed package.
        /// </summary>
        public string LocationWithinManagedPackage
        {
            // The stored value is masked by the current package association, so clearing
            // SoftwarePackage later hides an old location without erasing the field.
            get
            {
                // If the Installation File is not contained by a Managed Package, then return nothing.
                // We don't want a legacy or bogus value returned.
                if ( SoftwarePackage == Guid.Empty )
                {
                    return string.Empty;
                }

                return m_strLocationWithinManagedPkg;
            }
            set
            {
                // Null and empty both clear the field, so the backing string never becomes null,
                // and clearing works even when no package is assigned.
                if ( string.IsNullOrEmpty( value ) )
                {
                    m_strLocationWithinManagedPkg = string.Empty;
                    return;
                }

                // Validate that we are actually part of a managed package.  Otherwise, the location is
                // irrelevant and unsafe to store.
                if ( SoftwarePackage == Guid.Empty )
                {
                    // Because a non-empty value is rejected here, anything that sets this
                    // property, including OnFromXml, must assign SoftwarePackage first.
                    throw new BrireRenException( "A valid managed package has not been assigned to this Installation file." );
                }

                m_strLocationWithinManagedPkg = value;
            }
        }

        /// <summary>
        /// The Guid of the SoftwarePackageResource that contains this Resource.
        /// </summary>
        public Guid SoftwarePackage
        {
            get
            {
                // The package is not a field of this class; it is read from the child resource
                // association keyed by the package-to-installation-file association Guid, which
                // holds a single resource.
                return Data.ChildResourceAssociations[ ResourceAssociations.SoftwarePackageToSoftwareInstallationFileGuid ].SingletonResource;
            }
            set
            {
                // Whatever is written here is what LocationWithinManagedPackage compares with
                // Guid.Empty, so this value decides whether a location can be stored or read.
                Data.ChildResourceAssociations[ ResourceAssociations.SoftwarePackageToSoftwareInstallationFileGuid ].SingletonResource = value;
            }
        }

        /// <summary>
        /// ProductVersion of inner product (1).
        /// </summary>
        public virtual Version Version
        {
            // The base class knows no version, so callers must handle null.
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Url for Install Builder
        /// </summary>
        public virtual string CommandLineBuilderUrl
        {
            // No builder URL exists at this level, and an empty string is the base answer.
            get
            {
                return string.Empty;
            }
        }
        
        /// <summary>
        /// File withing package Archive, e.g. "path\file.exe". If empty the InstallationFileName is used
        /// </summary>
        public string InstallationFileWithinArchive
        {
            // Auto-property with no validation; ProcessInstallationArchiveFile overwrites it with
            // the path computed from the archive selections.
            get; set;
        }

        /// <summary>
        /// used for build .car as installation file name. if empty default arg is used
        /// </summary>
        public string InstallationFileCustomParam
        {
            // ProcessInstallationArchiveFile copies this only when the source value is non-empty,
            // so that path never clears it.
            get; set;
        }

        /// <summary>
        /// The base class lists no archive contents and returns null rather than an empty list, so
        /// callers must null-check the result.
        /// </summary>
        public virtual List<string> GetArchiveFiles( string installationFilename )
        {
            return null;
        }

        /// <summary>
        /// Builds InstallationPath\Temp\&lt;guid in hyphenated form&gt; and creates Temp and the
        /// Guid folder only when create is true; with create false, the path is returned whether or
        /// not it exists.
        /// </summary>
        public static string GetTemporaryArchiveFolder( Guid guid, bool create )
        {
            string tempBase = Path.Combine( SoftwareManagementInstallation.InstallationPath, "Temp" );
            if ( create && !Directory.Exists( tempBase ) )
            {
                Directory.CreateDirectory( tempBase );
            }
            string tempFolder = Path.Combine( tempBase, guid.ToString() );
            if ( create && !Directory.Exists( tempFolder ) )
            {
                Directory.CreateDirectory( tempFolder );
            }

            return tempFolder;
        }

        /// <summary>
        /// Each read creates the folder if it is missing, and every installation file in one
        /// package resolves to the same folder because the package Guid names it.
        /// </summary>
        public string TemporaryArchiveFolder
        {
            get
            {
                // keep using SoftwarePackage (resoruce guid) not item guid, because there are lots of clients the caceh is located on
                Guid packageGuid = SoftwarePackage;
                return GetTemporaryArchiveFolder( packageGuid, true );
            }
        }

        /// <summary>
        /// Always returns a fresh folder named by a new Guid, even when extraction fails; a failure
        /// only logs a warning, so callers should look for the file themselves, for example with
        /// GetInstallArchiveFilePath.
        /// </summary>
        public string ExtractFromArhive( string arhivePath, string fileInsideArhivePath )
        {
            string destinationFolder = GetTemporaryArchiveFolder( Guid.NewGuid(), true );
            if ( !ExtractFromArhive( arhivePath, fileInsideArhivePath, destinationFolder ) )
            {
                EventLog.ReportWarning( string.Format( "Unable to extract file {0} from archive {1}", fileInsideArhivePath, arhivePath ) );
            }
            return destinationFolder;
        }

        /// <summary>
        /// Copies archive settings from sif onto this resource and saves only when something
        /// changed. A non-empty custom parameter counts as a change even when it equals the current
        /// one, while the archive path counts only when the path computed from the selections
        /// differs from the stored one.
        /// </summary>
        public void ProcessInstallationArchiveFile( SoftwareInstallationFileResource sif, List<SoftwareComponentResource.ArchiveSelection> selections )
        {
            bool modified = ( !string.IsNullOrEmpty( sif.InstallationFileCustomParam ) );
            if ( modified )
            {
                InstallationFileCustomParam = sif.InstallationFileCustomParam;
            }

            string calculatedPath =  SoftwareComponentResource.ArchiveSelection.CalculatePath( selections );
            if (InstallationFileWithinArchive != calculatedPath)
            {
                InstallationFileWithinArchive = calculatedPath;
                modified = true;
            }

            if ( modified )
            {
                Save();
            }
        }

        /// <summary>
        /// by default (classes other that 7z )is not supported
        /// </summary>
        /// <param name="arhivePath"></param>
        /// <param name="fileInsideArhivePath"></param>
        /// <param name="destinationFolder"></param>
        /// <returns></returns>
        public virtual bool ExtractFromArhive( string arhivePath, string fileInsideArhivePath, string destinationFolder )
        {
            // The base reports success without writing anything, so for types that do not override
            // this, the two-argument overload logs no warning and returns an empty folder.
            return true;
        }

        
        /// <summary>
        /// Only command lines with RequiresPackage set are passed to ModifyProgramForArchive, and
        /// each one is saved separately when the hook reports a change; with the base hook, which
        /// returns false, nothing is saved.
        /// </summary>
        public void ModifyProgramsForArchive( IList<SoftwareCommandLine> collection )
        {
            foreach ( SoftwareCommandLine item in collection )
            {
                if ( item.RequiresPackage )
                {
                    bool mod = ModifyProgramForArchive( item );
                    if ( mod )
                    {
                        item.Save();
                    }
                }
            }
        }
        
        /// <summary>
        /// build commandline: remove cmdline.exe params, append 7z params  
        /// </summary>
        /// <param name="line"></param>
        /// <returns></returns>
        public virtual bool ModifyProgramForArchive( SoftwareCommandLine line )
        {
            return false;
        }

        /// <summary>
        /// Looks for an extracted file in two tries: first the entry path under the folder, then
        /// just its file name directly in the folder. Example: folder C:\x and entry sub\setup.exe
        /// probe C:\x\sub\setup.exe, then C:\x\setup.exe. No match, a missing folder or an empty
        /// argument gives an empty string, never null.
        /// </summary>
        public static string GetInstallArchiveFilePath( string archiveExtractFolder, string fileInsideArchive )
        {
            if ( !string.IsNullOrEmpty( archiveExtractFolder ) && !string.IsNullOrEmpty( fileInsideArchive ) )
            {
                if ( Directory.Exists( archiveExtractFolder ) )
                {
                    try
                    {
                        // try to acces it, will throw if the file does not exist or access is denied
                        string file1 = Path.Combine( archiveExtractFolder, fileInsideArchive );
                        if ( File.Exists( file1 ) )
                        {
                            return file1;
                        }
                    }
                    catch ( Exception )
                    {
                        //exceptions are thrown when there is some wrong character in the path etc.
                        // just move on and try the other combination
                    }

                    try
                    {
                        // Falling back to the bare file name finds an entry that was extracted
                        // without its inner folders.
                        string file2 = Path.Combine( archiveExtractFolder, Path.GetFileName( fileInsideArchive ) );
                        if ( File.Exists( file2 ) )
                        {
                            return file2;
                        }
                    }
                    catch ( Exception )
                    {
                        //exceptions are thrown when there is some wrong character in the path etc.
                        // just move on and try the other combination
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// The base details use only the file name from the path. A null path, or one ending in a
        /// separator, yields no file name; that case is logged and then raised as an exception.
        /// </summary>
        public virtual SoftwareInstallationFileResource.ComponentDetails GetComponentDetails( string strFilePath )
        {
            string strProductName = Path.GetFileName( strFilePath );
            if ( string.IsNullOrEmpty( strProductName ) )
            {
                EventLog.ReportException( "Unable to generate software component details from specified file path: " + strFilePath, null );
                throw new BrireRenException( "GetComponentDetails failed!" );
            }
            SoftwareInstallationFileResource.ComponentDetails details = new SoftwareInstallationFileResource.ComponentDetails();
            details.Name = strProductName;
            details.SepPackageMode = SepMode.Undefined;
            return details;
        }

        /// <summary>
        /// Returns true if the file specified is a File with a type and name
        /// that make it a valid Software Installation File.
        /// </summary>
        public virtual bool IsSoftwareInstallationFile(string filename)
        {
            // Because the base answer is false, RecursiveDetermineClassType never accepts a
            // resource type whose class does not override this check, and it never looks at that
            // type's children either.
            return false;
        }

        public virtual SoftwareManagementCollection GeneratePrograms( string strPath )
        {
            return null;
        }

        public virtual SoftwareManagementCollection SupportedCommandlineTypes
        {
            // Builds a new collection on every read, so a caller can change the result without
            // affecting others; the base class offers custom, install and uninstall command lines.
            get
            {
                SoftwareManagementCollection collection = new SoftwareManagementCollection();

                collection.Add( CommandLineTypes.Custom );
                collection.Add( CommandLineTypes.Install );
                collection.Add( CommandLineTypes.Uninstall );

                return collection;
            }
        }

        public virtual string GenerateHash( string sFilePath )
        {
            return HashedResource.GenerateHash( sFilePath );
        }
        public static SoftwareManagementReadOnlyCollection GetSoftwareInstallationFiles()
        {
            // Wraps the Guids read from the installation-file view in a read-only collection; no
            // resources are loaded here.
            List<Guid> list = DatabaseAbilities.ExecuteGuidList( "select Guid from vSoftwareInstallationFileResource", 5 );
            return new SoftwareManagementReadOnlyCollection( list );
        }

        /// <summary>
        /// Factory for a file known only by its name, size and MD5 hash: it builds the resource key
        /// from the hash and size instead of reading a file, and it always calls Create, never
        /// Save. Assembly.CreateInstance needs a public parameterless constructor, and the cast
        /// throws if sifType is not an installation-file type, whereas the path-based overload
        /// returns null in that case.
        /// </summary>
        protected static SoftwareInstallationFileResource CreateInstallationFile( string name, long lFileSize, string md5FileHash, Type sifType, Guid containedByPackage )
        {
            if ( sifType == null )
            {
                EventLog.ReportException( "Failed to create Installation File due to null SIF type.", null );
                return null;
            }
            
            SoftwareInstallationFileResource newFile = ( SoftwareInstallationFileResource ) sifType.Assembly.CreateInstance( sifType.FullName );
            if ( null == newFile )
            {
                EventLog.ReportException( EventLog.SEVERITY_WARNING, "Failed to create Installation File due to invalid Type: " + sifType.FullName, null );
                return null;
            }

            newFile.Name = name;
            newFile.Keys.Add( FileResource.BuildResourceKey( md5FileHash, lFileSize ) );

            if ( containedByPackage != Guid.Empty )
            {
                newFile.SoftwarePackage = containedByPackage;
            }

            //Create resource
            newFile.Create( Guids.Product );

            return newFile;
        }

        /// <summary>
        /// Forwards with Guid.Empty, so the full overload creates the instance without a
        /// caller-supplied item Guid.
        /// </summary>
        [ SuppressMessage( "Microsoft.ACESec.CATNet.Core.Rules", "ACESEC03", Justification = "All SIF file paths are acceptable" ) ]
        public static SoftwareInstallationFileResource CreateInstallationFile( string sFilePath, Type sifType, Guid containedByPackage )
        {
            return CreateInstallationFile( sFilePath, sifType, containedByPackage, Guid.Empty );
        }

        /// <summary>
        /// Creates or updates an installation-file item from a file on disk. A non-empty
        /// fileResourceGuid is passed to Item.CreateInstance so the instance is tied to that Guid.
        /// The name comes from the path and the key from the file's hash and size. A null sifType,
        /// or a type that does not yield an installation-file instance, is logged and returns null.
        /// </summary>
        public static SoftwareInstallationFileResource CreateInstallationFile( string sFilePath, Type sifType, Guid containedByPackage
                                                                   , Guid fileResourceGuid )
        {
            using ( CodeProfiler.StartProfiling( LogCategory, "CreateInstallationFile" ) )
            {
                if ( sifType == null )
                {
                    EventLog.ReportException( "Failed to create Installation File due to null SIF type.", null );
                    return null;
                }


                SoftwareInstallationFileResource newFile = null;

                if ( fileResourceGuid != Guid.Empty )
                {
                    newFile = Item.CreateInstance( sifType.Assembly.FullName, sifType.FullName, fileResourceGuid ) as SoftwareInstallationFileResource;
                }
                else
                {
                    newFile = Item.CreateInstance( sifType.Assembly.FullName, sifType.FullName ) as SoftwareInstallationFileResource;
                }

                // The 'as' cast makes a type that is not an installation file show up here as null
                // rather than as an exception.
                if ( null == newFile )
                {
                    EventLog.ReportException( EventLog.SEVERITY_WARNING, "Failed to create Installation File due to invalid Type: " + sifType.FullName, null );
                    return null;
                }

                // get the actual file name from the path
                FileInfo fi = new FileInfo( sFilePath );
                // FileInfo.Name drops the folders, so C:\pkgs\setup.msi becomes setup.msi; the
                // file does not have to exist for this step.
                newFile.Name = fi.Name;

                if ( containedByPackage != Guid.Empty )
                {
                    newFile.SoftwarePackage = containedByPackage;
                }

                // add the file hash/size key so the file can be identified uniquely
                string hash = FileResource.ComputeFileResourceKey( sFilePath );
                // When no key can be computed, the item is still stored, just without the
                // filehash.size key; upper-casing gives the key text a single letter case.
                if ( hash != null )
                {
                    ResourceKey file = new ResourceKey( "filehash.size", hash.ToUpper() );
                    newFile.Keys.Add( file );
                }

                //Create / Save
                if ( newFile.IsCreated )
                {
                    // An instance that already reports IsCreated is saved; a new one is created
                    // under the product Guid, so Create is never called twice for the same item.
                    newFile.Save();
                }
                else
                {
                    newFile.Create( Guids.Product );
                }

                return newFile;
            }
        }

        /// <summary>
        /// Forwards with Guid.Empty, leaving the item Guid to Item.CreateInstance, and infers the
        /// class from the file.
        /// </summary>
        public static SoftwareInstallationFileResource CreateInstallationFile( string sFilePath, Guid containedByPackage )
        {
            return CreateInstallationFile( sFilePath, containedByPackage, Guid.Empty );
        }

        /// <summary>
        /// Infers the resource type from the file, maps it to its class Guid and then to a Type,
        /// and passes that to the typed overload together with the package and item Guids.
        /// </summary>
        public static SoftwareInstallationFileResource CreateInstallationFile( string sFilePath, Guid containedByPackage, Guid fileResourceGuid )
        {
            string fileName = Path.GetFileName( sFilePath );
            // Only a null path yields null here; a path ending in a separator yields an empty name
            // and still continues.
            if ( fileName == null )
            {
                throw new BrireRenException( "File path did not contain a valid file name" );
            }


            Guid fileClassType = DetermineSoftwareInstallationFileClassType( sFilePath );
            if ( fileClassType == Guid.Empty )
            {
                throw new BrireRenException( "Failed to determine software installation file type" );
            }

            return CreateInstallationFile( sFilePath, Item.GetClassType( Brareza.NS.ResourceManagement.Resource.GetResourceTypeClassGuid( fileClassType ) ), containedByPackage, fileResourceGuid );
        }

        /// <summary>
        /// Gets a list of all <see cref="ResourceTypes.SoftwareInstallationFile"/> derived types, excludes those that are uninstalled.
        /// </summary>
        public static GuidCollection GetSoftwareInstallationFileTypes()
        {
            // Unlike SqlChildResourceTypes, this query has no Depth filter, so derived types at
            // every level below the installation-file type are returned, with DISTINCT removing
            // repeats. Items whose lowest Attributes bit is set are left out.
            GuidCollection gc = new GuidCollection();

            string sql = @"SELECT distinct r.Guid FROM  vResourceType r
                                            JOIN dbo.ResourceTypeHierarchy rth on r.Guid = rth.ResourceTypeGuid
                                            JOIN dbo.vItem i on r.Guid = i.Guid
                                            WHERE rth.BaseResourceTypeGuid = @baseResourceTypeGuid
                                            AND (i.Attributes & 1) = 0";

            // The context is disposed when the block ends, after the reader has been read to the
            // end and closed.
            using ( AdminDatabaseContext conn = AdminDatabaseContext.GetContext() )
            {
                // The cast assumes the context yields a SQL Server command; AddWithValue infers
                // the parameter type from the Guid value.
                System.Data.SqlClient.SqlCommand cmd = ( System.Data.SqlClient.SqlCommand ) conn.CreateCommand( sql );
                cmd.CommandType = System.Data.CommandType.Text;
                cmd.Parameters.AddWithValue( "@baseResourceTypeGuid", ResourceTypes.SoftwareInstallationFile );

                using ( System.Data.SqlClient.SqlDataReader dr = cmd.ExecuteReader() )
                {
                    while ( dr.Read() )
                    {
                        gc.Add( dr.GetGuid( 0 ) );
                    }
                }
            }

            return gc;
        }

        /// <summary>
        /// Gets a DataTable containing all available SoftwareInstallationFile types
        /// </summary>
        internal static DataTable GetSoftwareInstallationFilesData()
        {
 
            // columns: ResourceType.Guid, ResourceType.ClassGuid
            string sql = @"SELECT distinct r.Guid,  r.ClassGuid  FROM  vResourceType r
                                            JOIN dbo.ResourceTypeHierarchy rth on r.Guid = rth.ResourceTypeGuid
                                            JOIN dbo.vItem i on r.Guid = i.Guid
                                            WHERE rth.BaseResourceTypeGuid = '" + ResourceTypes.SoftwareInstallationFile + @"'
                                            AND (i.Attributes & 1) = 0";

            // Uses the same filter as GetSoftwareInstallationFileTypes, but the base type Guid is
            // written into the SQL text rather than bound as a parameter, and each row also
            // carries the class Guid.
            return DatabaseAbilities.ExecuteDataTable( CommandType.Text,  sql );
           
        }

        public virtual CommandLineUtility.ICommandLineBuilder GetCommandLineBuilder()
        {
            // The base class has no command-line builder, and null tells callers that none is
            // available.
            return null;
        }

        /// <summary>
        /// Depth-first search over the installed resource-type tree below the installation-file
        /// type. Each direct child is tried in the order the query returns it, and the first child
        /// whose subtree accepts the file wins; otherwise the base installation-file type is
        /// returned. Example: if child A accepts the file and its child A1 rejects it, A is
        /// returned; if A rejects it, A1 is never asked.
        /// </summary>
        public static Guid DetermineSoftwareInstallationFileClassType( string sFilePath )
        {
                foreach ( Guid childGuid in DatabaseAbilities.ExecuteGuidCollection( SqlChildResourceTypes
                    , 30, "@resourceTypeGuid", ResourceTypes.SoftwareInstallationFile ) )
                {
                    Guid retval = RecursiveDetermineClassType( childGuid, sFilePath );
                    if ( retval != Guid.Empty )
                    {
                        return retval;
                    }
                }


                // fall back to SoftwareInstallationFileResource type
                return ResourceTypes.SoftwareInstallationFile;
        }

        /// <summary>
        /// Returns Guid.Empty when the type's class cannot be loaded or instantiated, or when its
        /// instance rejects the file; otherwise it returns the deepest accepting descendant, or
        /// this type itself when no child accepts.
        /// </summary>
        private static Guid RecursiveDetermineClassType( Guid resourceTypeGuid, string sFilePath )
        {
            // Obtain the ClassGuid of the recursed ResourceType
            Guid classTypeGuid = Brareza.NS.ResourceManagement.Resource.GetResourceTypeClassGuid( resourceTypeGuid );

            Type classType;
            SoftwareInstallationFileResource classInstance;
            // 1. Fetch the Assembly and Class Name of the ResourceType
            try
            {
                classType = Item.GetClassType( classTypeGuid );
                if ( null == classType )
                {
                    EventLog.ReportVerbose( "Failed to determine class type for type: " + resourceTypeGuid + " path: " + sFilePath );
                    return Guid.Empty;
                }
            }
            // some of the SIF file types (e.g Apple Installer) do not support data miner, thus the instance with throw, skip and continue processing 
            catch ( FileNotFoundException x )
            {
                EventLog.ReportException( EventLog.SEVERITY_TRACE, "Failed to determine class type for type: " + resourceTypeGuid + " path: " + sFilePath, x );
                return Guid.Empty;
            }

            // 2. Create an instance of the objec
            classInstance = ( SoftwareInstallationFileResource )classType.Assembly.CreateInstance( classType.FullName );
            // Assembly.CreateInstance gives null when the type name is not found in the assembly,
            // while a class that is not an installation-file resource makes the cast throw.
            // Exceptions other than FileNotFoundException leave the whole search.
            if ( null == classInstance )
            {
                EventLog.ReportVerbose( "Failed to determine class type for type: " + resourceTypeGuid + " path: " + sFilePath );
                return Guid.Empty;
            }
            
            //Let the instance determine if the file is what it is supposed to represent
            if (!classInstance.IsSoftwareInstallationFile(sFilePath)) return Guid.Empty;

            // Now try to recurse
            foreach ( Guid childGuid in DatabaseAbilities.ExecuteGuidCollection( SqlChildResourceTypes, 5,
                "@resourceTypeGuid", resourceTypeGuid ) )
            {
                // A type that rejects the file returns before its children are queried, so a child
                // can win only when every ancestor on its path accepted the file.
                Guid retval = RecursiveDetermineClassType( childGuid, sFilePath );
                if ( retval != Guid.Empty )
                {
                    return retval;
                }
            }

            // No child accepted the file, so this type is the most specific match.
            return resourceTypeGuid;
        }
        #endregion

        public Guid SearchEngineClassGuid
        {
            // Parses the same constant on every read, so the value never changes between calls.
            get { return new Guid( "ddcc7041-f784-4e75-a956-d0c7ef5f47b5" ); }
        }

        #region Import / Export

        /// <summary>
        /// Writes each of the three optional elements only when its value is non-empty; because the
        /// location getter is masked by the package association, a file outside a package never
        /// exports a location, whatever the field holds.
        /// </summary>
        protected override void OnToXml( XmlTextWriter xmlBuilder )
        {
            base.OnToXml( xmlBuilder );

            if ( false == string.IsNullOrEmpty( LocationWithinManagedPackage ) )
            {
                xmlBuilder.WriteElementString( "LocInManagedPkg", LocationWithinManagedPackage );
            }
            if (!string.IsNullOrEmpty(InstallationFileWithinArchive))
            {
                xmlBuilder.WriteElementString("InstallationFileWithinArchive", InstallationFileWithinArchive);
            }
            if (!string.IsNullOrEmpty(InstallationFileCustomParam))
            {
                xmlBuilder.WriteElementString("IFCustomParam", InstallationFileCustomParam);
            }
        }

        /// <summary>
        /// Reads the same three elements and uses empty when one is missing. A non-empty location
        /// makes the setter throw while SoftwarePackage is still Guid.Empty, so the package
        /// association must already be loaded when this runs.
        /// </summary>
        protected override void OnFromXml( XmlNode itemNode )
        {
            base.OnFromXml( itemNode );
            
            LocationWithinManagedPackage = XmlUtils.GetXmlNodeText( itemNode, "LocInManagedPkg", string.Empty );
            InstallationFileWithinArchive = XmlUtils.GetXmlNodeText(itemNode, "InstallationFileWithinArchive", string.Empty);
            InstallationFileCustomParam = XmlUtils.GetXmlNodeText(itemNode, "IFCustomParam", string.Empty);
        }

        /// <summary>
        /// Loads the resource data straight from the item node before import, but only when Data is
        /// a concrete ResourceData; other implementations are left unchanged.
        /// </summary>
        protected override void OnPreImport( XmlNode itemNode )
        {
            base.OnPreImport( itemNode );

            IResourceData resourceData = Data;
            if ( resourceData is ResourceData )
            {
                ResourceData softwareInstallationFileData = resourceData as ResourceData;
                softwareInstallationFileData.Import( itemNode );
            }
        }

        /// <summary>
        /// Appends the child resource associations after the base export, so the package link held
        /// by SoftwarePackage travels with the item.
        /// </summary>
        protected override void OnExport( XmlTextWriter xmlBuilder )
        {
            base.OnExport( xmlBuilder );

            // write out the Child Resource Associations
            Helpers.ExportChildResourceAssociations(this, xmlBuilder);
        }

        #endregion
    }
}
