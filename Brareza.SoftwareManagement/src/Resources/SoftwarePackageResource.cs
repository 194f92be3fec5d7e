/*
 * Represents a software delivery package item. It checks and records where the package's source
 * files live, copies them into the Software Library when the source is Library, and links the
 * package to command lines, installation files and a software component through resource
 * associations. Static factory methods fill in and persist new packages. PostCreatePackage and
 * GenerateCommandLines then create command lines, attach the package to its component and schedule
 * distribution point updates. The local SourceTypes value is mirrored into the base class source
 * type on each change and reconciled again before XML is written. PackageGroupRoot is recomputed
 * by the setters only after OnLoad has set _mIsLoadComplete.
 */
using System;

#region Usings

using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Text;
using System.Xml;
using Brareza.Common;
using Brareza.NS.ContextManagement;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.Exceptions;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.ResourceManagement;
using Brareza.NS.StandardItems.SoftwareDelivery;
using Brareza.NS.UI;
using Brareza.NS.Utilities;
using Brareza.Resource;
using Brareza.Profiling.CodeProfiling;
using Brareza.SoftwareManagement.Constants;
using ResourceAssociations = Brareza.SoftwareManagement.Constants.ResourceAssociations;
using Brareza.SoftwareManagement.Messaging;
using Brareza.SoftwareManagement.Utilities;
using Brareza.TaskManagement;
using Brareza.TaskManagement.Common;
using StandardItems=Brareza.NS.StandardItems;
using System.Linq;
#endregion

namespace Brareza.SoftwareManagement.Resources
{
    /// <summary>
    /// This is the SoftwarePackageResource resource
    /// </summary>
    /// <resourcetypeclassguid>687c817a-500f-4b78-8b5d-1a6b4e7b511f</resourcetypeclassguid>
    [Serializable]
    [System.Runtime.InteropServices.Guid("687c817a-500f-4b78-8b5d-1a6b4e7b511f")]
    public class SoftwarePackageResource :
        PackageItem, ISoftwarePackage, IPackage
    {
        /// <summary>
        /// Raw SQL for the static lookups. The two library queries read packageSource from each
        /// item's stored State XML and keep the value 5, which is the integer OnToXml writes for
        /// SourceTypes.Library.
        /// </summary>
        private static class Queries
        {
            public const string GetSoftwarePackagesGuids = "select Guid from vSoftwarePackageResource";
            public const string AllSoftwareLibraryPackages = "select [Guid] from vRM_Software_Package_Item where CAST([State] AS XML).value('data(item/packageSource)[1]','int') = 5";
            public const string AnySoftwareLibraryPackage = "select top 1 1 from vRM_Software_Package_Item where CAST([State] AS XML).value('data(item/packageSource)[1]','int') = 5";
        }

        public static ICollection<Guid> GetSoftwarePackagesGuids()
        {
            // Returns the Guid of each row in vSoftwarePackageResource as a set.
            return DatabaseAbilities.ExecuteGuidSet(Queries.GetSoftwarePackagesGuids, 127);
        }

        public static SoftwareManagementReadOnlyCollection GetSoftwarePackages()
        {
            // Runs the same query as GetSoftwarePackagesGuids but keeps the Guids as a list
            // wrapped in a read-only collection.
            List<Guid> result = DatabaseAbilities.ExecuteGuidList(Queries.GetSoftwarePackagesGuids, 127);
            return new SoftwareManagementReadOnlyCollection(result);
        }

        internal static ICollection<Guid> AllSoftwareLibraryPackages()
        {
            // Finds packages whose saved source type is Library through the packageSource element
            // of their State XML, without loading the items.
            return DatabaseAbilities.ExecuteGuidSet(Queries.AllSoftwareLibraryPackages, 15);
        }

        internal static bool AnySoftwareLibraryPackage()
        {
            // The query yields the single value 1 when at least one Library package exists, so a
            // non-zero result means true.
            return DatabaseAbilities.ExecuteScalarInt(Queries.AnySoftwareLibraryPackage, 0) != 0;
        }

        public bool IsUnconfigured()
        {
            // True while the name still equals UnconfiguredPackageName, as set by
            // CreateUnconfiguredPackage. FinalizeUnconfiguredPackageCreation renames the package,
            // which ends this state.
            return Name == UnconfiguredPackageName;
        }

        // Set package details - return true if successful
        public bool SetPackageDetails(string sName, string sDesc, SourceTypes? sourceType, string sPackLoc, string sPackDir, bool bCopyFiles)
        {
            return SetPackageDetails(sName, sDesc, sourceType, sPackLoc, sPackDir, bCopyFiles, true);    //default is to continue to do the save like we did before
        }


        /// <summary>
        /// Checks the new source first, then applies each non-null argument, so a null argument
        /// leaves that value unchanged. With autoSave false the caller must call Save. Check
        /// failures are thrown before the try block and keep their own message, while anything
        /// failing inside the try is rewrapped.
        /// </summary>
        public bool SetPackageDetails(string sName, string sDesc, SourceTypes? sourceType, string sPackLoc, string sPackDir, bool bCopyFiles, bool autoSave)
        {
            if (sourceType != null)
            {
                // The file system checks below run while impersonating the agent connectivity
                // identity, so Directory.Exists and File.Exists see what that account can reach.
                using (Impersonate.AsAgentConnectivity())
                {
                    if (sourceType == SourceTypes.Library)
                    {
                        if (!SoftwareManagementHelper.IsSoftwareLibraryConfigured())
                        {
                            throw new BrireRenException("You must first configure the Software Library before using 'Library' as a package source.");
                        }

                        //note: don't reset package group, it is always set in Create Method from Software Library UI
                        //package group needs to be set before create operation
                        // this temporary repository manager allows us to get the package path

                        PackageRepositoryManager tempPackageRepositoryMgr = new PackageRepositoryManager(Guid);
                        // With bCopyFiles set, the source is copied into this package's library
                        // folder and the manifest is rebuilt from the copied files. Otherwise the
                        // existing library contents and manifest are kept.
                        if (bCopyFiles && sPackLoc != null)
                        {
                            //Copy the source files
                            tempPackageRepositoryMgr.AddPath(sPackLoc);
                            Manifest = tempPackageRepositoryMgr.GeneratePackageManifest(true);
                        }
                        // For Library the caller's location is always replaced by the package's
                        // repository folder, even when sPackLoc was null. Location then points
                        // into the Software Library, and that folder is what gets checked below.
                        sPackLoc = tempPackageRepositoryMgr.PackageDirectory;
                    }
                    
                    // Check if we are dealing with a url source
                    if (sourceType == SourceTypes.Url)
                    {
                        // Url packages keep their files in sPackDir, so only that path is checked;
                        // a null sPackDir skips the check.
                        if (sPackDir != null && !Directory.Exists(sPackDir) && !File.Exists(sPackDir))
                        {
                            // Pointing to an invalid directory
                            throw new BrireRenException("Invalid source file or directory specified!");
                        }
                    }
                    else
                    {
                        // For Local, Unc, Library and Empty the location must name an existing
                        // file or directory; a null location skips the check.
                        if (sPackLoc != null && !Directory.Exists(sPackLoc) && !File.Exists(sPackLoc))
                        {
                            // Pointing to an invalid directory
                            throw new BrireRenException("Invalid source file or directory specified!");
                        }
                    }
                }
            }


            try
            {
                if (sName != null)
                {
                    Name = sName;
                }
                if (sDesc != null)
                {
                    Description = sDesc;
                }
                // SourceType is assigned before Location because the Location setter reads
                // SourceType to decide whether to refill PackageGroupRoot after clearing it.
                if (sourceType != null)
                {
                    SourceType = sourceType.Value;
                }
                if (sPackDir != null)
                {
                    PackageDirectory = sPackDir;
                }
                if (sPackLoc != null)
                {
                    Location = sPackLoc;
                }
                if (autoSave)
                {
                    Save();
                }
               
                // The method returns true or throws; it never returns false.
                return true;
            }
            catch (Exception ex)
            {
                // Every failure, including one from Save, is rethrown as BrireRenException carrying
                // only the message.
                throw new BrireRenException("Unable to edit the softwarepackage resource! - " + ex.Message);
            }
        }

        /// <summary>
        /// Generates a list of command lines for the files contained within the software package.
        /// </summary>
        public bool GenerateCommandLines(bool appendPackageName)
        {
            // Stays false unless every step, including both saves, completes; any exception is
            // logged and reported as false instead of thrown.
            bool bSuccess = false;

            try
            {
                SoftwareComponentResource sc;
                // A missing or unreadable component leaves sc null, and then only the package's
                // own associations are updated.
                Item.TryGetItem(SoftwareComponent, ItemLoadFlags.Writeable, out sc);

                bool bChangedSelf = false;
                bool bChangedSc = false;

                //Get the correct path to use
                string path = Location;
                // Url packages hold their files in PackageDirectory; all other source types
                // resolve installation files under Location.
                if (this.SourceType == SourceTypes.Url)
                {
                    path = PackageDirectory;
                }

                //Loop through all of the installation files
                foreach (SoftwareInstallationFileResource sif in InstallationFiles.EnumItems<SoftwareInstallationFileResource>(default(ItemLoadFlags), false))
                {
                    // Each installation file builds its programs from its full path, for example
                    // C:\Pkg and setup.msi give C:\Pkg\setup.msi. A null result means the file
                    // yields no command lines.
                    var commandLines = sif.GeneratePrograms(Path.Combine(path, sif.Name));
                    if (commandLines == null)
                        continue;

                    foreach (SoftwareCommandLine sCommandLine in commandLines.EnumItems<SoftwareCommandLine>(ItemLoadFlags.Writeable, false))
                    {
                        Guid gGuid = sCommandLine.Guid;

                        // Only command lines not yet linked to this package are renamed and added,
                        // so running this again does not append the package name twice to lines
                        // already associated.
                        if (!this.CommandLines.Contains(gGuid))
                        {
                            if (appendPackageName)
                            {
                                // Example: a command line named Install in package Foo becomes
                                // "Install (Foo)" and is saved right away, separately from the
                                // package save.
                                sCommandLine.Name += string.Format(" ({0})", this.Name);
                                sCommandLine.Save(); //Save
                            }

                            this.CommandLines.Add(gGuid);
                            bChangedSelf = true;
                        }

                        // Add the new commandline to the component too
                        if (sc != null && !sc.CommandLines.Contains(gGuid))
                        {
                            sc.CommandLines.Add(gGuid);
                            bChangedSc = true;
                        }
                    }
                }

                // The component is saved, and its cached item and hash strings invalidated, only
                // when a new command line was linked to it, so later reads do not get the old
                // cached copy.
                if (bChangedSc)
                {
                    sc.Save();
                    Item.InvalidateCachedItem(sc.Guid);
                    Item.InvalidateCachedHashStrings(sc.Guid);
                }
                // The package itself is saved only when its CommandLines association gained an
                // entry.
                if (bChangedSelf)
                {
                    Save();
                }
                bSuccess = true;
            }
            catch (Exception ex)
            {
                EventLog.ReportException("Error while generation command lines to the software package resource " + this.Guid + ": ", ex);
            }
            return bSuccess;
        }

        public static SoftwarePackageResource CreateSoftwarePackage(
            string sName,
            string sPath,
            SourceTypes sourceType)
        {
            // Uses the name as the description and the single path as both location and package
            // folder.
            return CreateSoftwarePackage(sName, sName, sourceType, sPath, sPath);
        }

        public static SoftwarePackageResource CreateSoftwarePackage(
            string sName,
            string sDescription,
            SourceTypes sourceType,
            string sPackageLocation,
            string sPackageFolder)
        {
            var sp = new SoftwarePackageResource();
            // InternalCreatePackage fills in the new instance and then creates or saves it.
            InternalCreatePackage(sp, sName, sDescription, sourceType, sPackageLocation, sPackageFolder);
            return sp;
        }

        public static SoftwarePackageResource CreateSoftwarePackage(
            string sName,
            string sPath,
            SourceTypes sourceType,
            Guid gPackageGuid ,
            Guid gProductGuid)
        {
            // Same defaults as the three-argument overload, but the item is created with the given
            // package and product Guids.
            return CreateSoftwarePackage(sName,sName, sourceType, sPath,sPath, gPackageGuid ,gProductGuid);
        }

        public static SoftwarePackageResource CreateSoftwarePackage(
            string sName,
            string sDescription,
            SourceTypes sourceType,
            string sPackageLocation,
            string sPackageFolder,
            Guid gPackageGuid,
            Guid gProductGuid)
        {
            // An empty version tells InternalCreatePackage to leave Version unset.
            return CreateSoftwarePackage(sName, sDescription, sourceType, sPackageLocation, sPackageFolder, gPackageGuid, gProductGuid, string.Empty);
        }

        public static SoftwarePackageResource CreateSoftwarePackage(
            string sName,
            string sDescription,
            SourceTypes sourceType,
            string sPackageLocation,
            string sPackageFolder,
            Guid gPackageGuid,
            Guid gProductGuid,
            string sPkgVersion)
        {
            // Creates the item for the given product, using the class Guid from this type's Guid
            // attribute and the caller's package Guid. The cast requires the created item to be a
            // SoftwarePackageResource.
            var sp = (SoftwarePackageResource)Item.CreateItem(gProductGuid, new Guid("687c817a-500f-4b78-8b5d-1a6b4e7b511f"), gPackageGuid);
            InternalCreatePackage(sp, sName, sDescription, sourceType, sPackageLocation, sPackageFolder, sPkgVersion);

            return sp;
        }

        // Set basic information, create package, swInstallFile and pkg resource associations
        protected static void InternalCreatePackage(SoftwarePackageResource pkg,
            string sName,
            string sDescription,
            SourceTypes sourceType,
            string sPackageLocation,
            string sPackageFolder)
        {
            InternalCreatePackage(pkg, sName, sDescription, sourceType, sPackageLocation, sPackageFolder, string.Empty);
        }

        // Set basic information, create package, swInstallFile and pkg resource associations
        protected static void InternalCreatePackage(SoftwarePackageResource pkg,
            string sName,
            string sDescription,
            SourceTypes sourceType,
            string sPackageLocation,
            string sPackageFolder,
            string sPkgVersion
            )
        {
            // A location is required for every source type, including Url, whose files are then
            // checked in sPackageFolder instead.
            if (string.IsNullOrEmpty(sPackageLocation))
            {
                throw new BrireRenException("Null or empty path string specified!");
            }

            // These impersonated existence checks run before the null check on pkg, so a bad path
            // is reported even when pkg is null.
            using (Impersonate.AsAgentConnectivity())
            {
                // Validate that the source directory exists
                if (sourceType == SourceTypes.Url)
                {
                    // Validate the directory string
                    if (string.IsNullOrEmpty(sPackageFolder))
                    {
                        throw new BrireRenException("Null or empty directory specified!");
                    }

                    // Check if Package Folder exists
                    if (!Directory.Exists(sPackageFolder) && !File.Exists(sPackageFolder))
                    {
                        // Pointing to an invalid directory
                        throw new BrireRenException("Invalid directory specified!");
                    }
                }
                else
                {
                    if (!Directory.Exists(sPackageLocation) && !File.Exists(sPackageLocation))
                    {
                        // Pointing to an invalid directory
                        throw new BrireRenException("Invalid source file or directory specified!");
                    }
                }
            }

            if (pkg == null)
            {
                throw new BrireRenNullReferenceException("The specified package resource was null");
            }

            // Name and description are written to both the internal and the display properties.
            pkg.Name = sName;
            pkg.DisplayName = sName;

            pkg.Description = sDescription;
            pkg.DisplayDescription = sDescription;

            // Make it visible on all package servers
            pkg.AllPackageServers = true;
            // Make this resource visible by all users
            pkg.ItemAttributes = 0;

            // Update the package info
            pkg.AllPackageServers = false;

            // Library packages need a configured repository share. The package is created first if
            // needed, then the source is copied into its library folder, Location points there and
            // the manifest lists the copied files. PackageGroupRoot is set explicitly here because
            // the setters only set it once _mIsLoadComplete is true.
            if (sourceType == SourceTypes.Library)
            {
                var repo = (PackageRepositoryConfig)Item.GetItem(Constants.Guids.PackageRepositoryConfig);
                if (string.IsNullOrEmpty(repo.RepositoryUNC))
                {
                    throw new BrireRenException("You must first configure the Software Library before using 'Library' as a package source.");
                }
                if (!pkg.IsCreated)
                {
                    pkg.Create(Constants.Guids.Product);
                }
                var temp = new PackageRepositoryManager(pkg.Guid);
                temp.AddPath(sPackageLocation);
                pkg.Location = temp.PackageDirectory;
                pkg.Manifest = temp.GeneratePackageManifest(true);
                pkg.PackageGroupRoot = repo.RepositoryUNC;
            }
            else if (sourceType == SourceTypes.Url)
            {
                pkg.Location = sPackageLocation;
                pkg.PackageDirectory = sPackageFolder;
            }
            else
            {
                pkg.Location = sPackageLocation;
            }
            // A null or empty version keeps whatever Version the item already has.
            if (!string.IsNullOrEmpty(sPkgVersion))
            {
                pkg.Version = sPkgVersion;
            }
            // Setting SourceType also updates the base class source type: Library becomes DP,
            // Empty becomes External, and the others are cast directly.
            pkg.SourceType = sourceType;
            // Make it visible on all package servers
            pkg.AllPackageServers = true;
            // Library packages were already created above, so they end with Save; other new
            // packages are created here under Constants.Guids.Product.
            if (!pkg.IsCreated)
            {
                pkg.Create(Constants.Guids.Product);
            }
            else
            {
                pkg.Save();
            }
        }

        /// <summary>
        ///	Create a unconfigured package and the details of an unconfigured package.
        /// </summary>
        public static SoftwarePackageResource CreateUnconfiguredPackage()
        {
            // Create an instance of SoftwarePackage
            SoftwarePackageResource objSPkg;

            // The placeholder is read-only and hidden, carries the reserved name that
            // IsUnconfigured tests, and uses Library as its source type.
            objSPkg = Item.CreateInstance<SoftwarePackageResource>();
            objSPkg.ItemAttributes = ItemAttributes.ReadOnly | ItemAttributes.Hidden;
            objSPkg.Name = UnconfiguredPackageName;
            objSPkg.SourceType = SourceTypes.Library;

            // Set assignment rules to point at the assign _unconfigured_ software dummy package
            SoftwareCatalogConfig.SetDefaultPackageAssignment(objSPkg);

            // The placeholder is created under Constants.Guids.Product.
            objSPkg.Create(Constants.Guids.Product);

            return objSPkg;
        }

        internal static SoftwarePackageResource FinalizeUnconfiguredPackageCreation(Guid pkgGuid, string pkgName)
        {
            SoftwarePackageResource objSPkg;
            // Returns null when the package cannot be loaded for writing.
            if (!Item.TryGetItem(pkgGuid, ItemLoadFlags.Writeable, out objSPkg))
            {
                return null;
            }

            // Only a package that still carries the placeholder name is converted: its ReadOnly
            // and Hidden attributes are cleared and the default assignment is applied again. A
            // package already finalized is only renamed and saved.
            if (objSPkg.IsUnconfigured())
            {
                // Convert
                objSPkg.ItemAttributes = 0;

                //Assignment Rules
                SoftwareCatalogConfig.SetDefaultPackageAssignment(objSPkg);
            }
            objSPkg.Name = pkgName;
            // For Library packages, Location is reset to the repository folder for this Guid. Once
            // the item has loaded, the Location setter also clears and refills PackageGroupRoot
            // when the path changed.
            if (objSPkg.SourceType == SourceTypes.Library)
            {
                // Reassign package location to common base directory
                var tempPackageRepositoryMgr = new PackageRepositoryManager(objSPkg.Guid);
                objSPkg.Location = tempPackageRepositoryMgr.PackageDirectory;
            }
            objSPkg.Save();
            return objSPkg;
        }

        #region New Capture UI Specific Functions ====================================================================

        // Steps through the server process of editing the software package details by setting the package detail, autogenerate info, permissions etc.
        public static SoftwarePackageResource EditSoftwarePackage(Guid gPack, string sName, string sDesc, int sSourceType, string sPackLoc, string sPackDir)
        {
            // Convert to SourceTypes enumeration
            SourceTypes iStType;
            // Maps the caller's integer codes, not the enum's own values: 0 is Local, 1 Unc, 2 Url
            // and any other number Library. For example 2 gives Url even though
            // (int)SourceTypes.Url is 4, and 4 gives Library.
            switch (sSourceType)
            {
                case 0:
                    iStType = SourceTypes.Local;
                    break;
                case 1:
                    iStType = SourceTypes.Unc;
                    break;
                case 2:
                    iStType = SourceTypes.Url;
                    break;
                default:
                    iStType = SourceTypes.Library;
                    break;
            }

            // Null is returned when the Guid is not a SoftwarePackageResource. Otherwise the
            // details are applied without copying files and saved by the six-argument overload,
            // whose failures propagate as exceptions.
            SoftwarePackageResource pkg = Item.GetItem(gPack, ItemLoadFlags.Writeable) as SoftwarePackageResource;
            if (pkg != null)
            {
                // Step through individual components of the workflow
                // Set Package Details
                pkg.SetPackageDetails(sName, sDesc, iStType, sPackLoc, sPackDir, false);
            }
            return pkg;
        }

        public static bool PostCreatePackage(Guid guidPackage
                                            , Guid guidSoftwareResource
                                            , bool bGenerateCmdLines
                                            , bool softwareResourceReadOnly)
        {
            using (CodeProfiler cp = CodeProfiler.StartProfiling(LogCategory, "PostCreatePackage"))
            {
                SoftwareComponentResource sc;
                // Returns false when the component cannot be loaded for writing.
                if (!Item.TryGetItem(guidSoftwareResource, ItemLoadFlags.Writeable, out sc))
                {
                    return false;
                }
                // A component that is both ReadOnly and Hidden is treated as read-only even if the
                // caller passed false; either flag alone does not count.
                if (!softwareResourceReadOnly && ((sc.ItemAttributes & (ItemAttributes.ReadOnly | ItemAttributes.Hidden)) == (ItemAttributes.ReadOnly | ItemAttributes.Hidden)))
                {
                    softwareResourceReadOnly = true;
                }
                // The ref overload returns true or throws, and it changes the component without
                // saving it, so the component is saved here whenever no exception escapes.
                if (PostCreatePackage(guidPackage, ref sc, bGenerateCmdLines, softwareResourceReadOnly))
                {
                    sc.Save();
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// A component passed in is only modified here; callers must save it themselves.
        /// </summary>
        public static bool PostCreatePackage(Guid guidPackage
                                            , ref SoftwareComponentResource softwareResource
                                            , bool generateCmdLines
                                            , bool softwareResourceReadOnly)
        {
            using (CodeProfiler cp = CodeProfiler.StartProfiling(LogCategory, "PostCreatePackage"))
            {
                try
                {
                    if (generateCmdLines)
                    {
                        if (softwareResource != null)
                        {
                            // With a component, command lines are generated through the helper for
                            // that component. Without one, the package generates its own without
                            // appending its name, and that method logs and swallows its own
                            // errors.
                            SoftwareManagementHelper.GenerateCommandLines(guidPackage, softwareResource);
                        }
                        else
                        {
                            SoftwarePackageResource pri;
                            if (Item.TryGetItem(guidPackage, ItemLoadFlags.Writeable, out pri))
                            {
                                // Generate Command Lines for package, do not append package name to command lines
                                pri.GenerateCommandLines(false);
                            }
                        }
                    }
                    // Distribution point management is scheduled after command line generation; a
                    // failure in either step is logged with the package Guid and rethrown.
                    SWDSupport.ManageDistributionPointsAsync(guidPackage);
                }
                catch (Exception e)
                {
                    EventLog.ReportException("Post-create failed for package: " + guidPackage, e);
                    throw;
                }

                // See if we also need to connect the package with the component
                if (softwareResource != null && !softwareResourceReadOnly)
                {
                    // Added this here for computing ComponentKeys
                    SoftwareManagementHelper.GenerateComponentKeys(guidPackage, ref softwareResource);

                    // Component keys are computed first. The package is added to
                    // InstallationPackages only if it is absent, so repeated calls do not add it
                    // twice. A null or read-only component skips this block.
                    if (!softwareResource.InstallationPackages.Contains(guidPackage))
                    {
                        softwareResource.InstallationPackages.Add(guidPackage);
                    }
                }
                // Reached only when no exception was thrown, so this overload returns true or
                // throws.
                return true;
            }
        }

        #endregion New Capture UI Specific Functions =================================================================

        #region types
        /// <summary>
        /// Unc, Local and Url are cast straight to the base class source type, so their integers
        /// must match that enum; Library and Empty are translated instead. These integers are also
        /// what OnToXml stores in packageSource.
        /// </summary>
        public enum SourceTypes
        {
            Empty = 0,
            Unc = 1, 
			Local =2, 
			Url = 4, 
			Library =5 
        }
        #endregion


        #region constants

        // SoftwarePackage type
        public const string UnconfiguredPackageName = "_unconfigured_package_416d8ce3-12b9-4b31-8818-3998413de734";
        private const string LogCategory = "SoftwarePackageResource";
        #endregion

        #region members

        /// <summary>
        /// Starts at Empty without touching the base source type. The setter only changes the base
        /// value when a different SourceTypes value is assigned, so assigning Empty to a new
        /// instance leaves base.SourceType as it was.
        /// </summary>
        private SourceTypes _sourceType = SourceTypes.Empty;

        #endregion

        #region ctor

        public SoftwarePackageResource()
        {
            // Set the resource type
            ResourceTypeGuid = ResourceTypes.SoftwarePackage;
        }

        #endregion ctor

        #region GUIDProperties

        [Obsolete("The method DefaultProgramGuid property should not be used")]
        public Guid DefaultProgramGuid
        {
            get
            {
                // Takes the first Guid returned by GetProgramGuids, or Guid.Empty when the package
                // has no programs.
                GuidCollection programGuids = GetProgramGuids();
                if (programGuids.Count > 0)
                {
                    return programGuids[0];
                }
                return Guid.Empty;
            }
        }

        [Obsolete("The method DefaultProgram property should not be used")]
        public SoftwareCommandLine DefaultProgram
        {
            get
            {
                // Yields null whenever the loaded item is not a SoftwareCommandLine.
                return Item.GetItem(DefaultProgramGuid) as SoftwareCommandLine;
            }
        }

        public override bool IsCacheable
        {
            get { return true; }
        }


        /////////////////////////////////////////////////////////////////
        /// <summary>
        /// Gets the manifest string.  Normally the only way you would
        /// want to change this is if you were manually adding files
        /// </summary>
        public string Manifest { get; set; } = string.Empty;

        /// <summary>
        /// InternalVersion, SMSId and Size are filled from the package internals row in OnLoad and
        /// keep these defaults if that load fails.
        /// </summary>
        public string InternalVersion { get; private set; } = string.Empty;

        public string SMSId { get; private set; } = string.Empty;

        /// <summary>
        /// Whole-number size text, for example an internals size of 2048.25 gives "2048"; zero or
        /// negative sizes and a failed load leave "0".
        /// </summary>
        public string Size { get; private set; } = "0";


        #endregion

        /// <summary>
        /// Returns the sources of the SoftwarePackageResource.
        /// </summary>
        public SourceTypes SourceType
        {
            get
            {
                return _sourceType;
            }
            set
            {
                // Assigning the current value does nothing, so neither the base source type nor
                // PackageGroupRoot is touched.
                if (_sourceType != value)
                {
                    _sourceType = value;

                    if (_sourceType == SourceTypes.Empty)
                    {
                        //Translate
                        base.SourceType = StandardItems.SoftwareDelivery.SourceType.External;
                    }
                    else if (_sourceType == SourceTypes.Library)
                    {
                        // Library is stored in the base class as DP, and once loaded the package
                        // group root is refreshed from the Software Library configuration.
                        base.SourceType = StandardItems.SoftwareDelivery.SourceType.DP;
                        if (_mIsLoadComplete)
                        {
                            SetPackageGroup();
                        }
                    }
                    else
                    {
                        // Unc, Local and Url share their integer values with the base enum and are
                        // cast directly.
                        base.SourceType = (StandardItems.SoftwareDelivery.SourceType)value;
                    }
                }
            }
        }

        /// <summary>
        /// Set only at the end of OnLoad. Until then the SourceType and Location setters skip their
        /// PackageGroupRoot changes, so values assigned while loading do not overwrite the stored
        /// group root. An exception other than BrireRenException in OnLoad leaves it false.
        /// </summary>
        private bool _mIsLoadComplete = false;

        #region properties
        public SoftwareManagementCollection CommandLines
        {
            get
            {
                try
                {
                    // Wraps the command-line association in a collection; any failure is logged
                    // through LogSecurityError with the association name and rethrown.
                    return new SoftwareManagementCollection(Data.ParentResourceAssociations[ResourceAssociations.CommandLineRequiresPackage]);
                }
                catch (Exception ex)
                {
                    Helpers.LogSecurityError(ex, ResourceAssociations.CommandLineRequiresPackage);
                    throw;
                }
            }
        }

        public SoftwareManagementCollection InstallationFiles
        {
            get
            {
                // Wraps the package-to-installation-file association; SoftwareInstallationFiles
                // builds its collection from the same association.
                SoftwareManagementCollection collection = new SoftwareManagementCollection(Data.ParentResourceAssociations[ResourceAssociations.SoftwarePackageToSoftwareInstallationFile]);
                return collection;
            }
        }

        public Guid SoftwareComponent
        {
            get
            {
                // When the association is absent, read access to it is checked and Guid.Empty is
                // returned.
                IResourceAssociations resourceAssociation = Data.ParentResourceAssociations[ResourceAssociations.PackageInstallsSoftwareComponent];
                if (resourceAssociation == null)
                {
                    Helpers.CheckReadAccessToAssociation(ResourceAssociations.PackageInstallsSoftwareComponent);
                    return Guid.Empty;
                }
                else
                {
                    return resourceAssociation.SingletonResource;
                }
            }
            set
            {
                IResourceAssociations resourceAssociation = Data.ParentResourceAssociations[ResourceAssociations.PackageInstallsSoftwareComponent];
                // Without the association the assignment is silently dropped.
                if (resourceAssociation == null)
                {
                    return;
                }
                resourceAssociation.SingletonResource = value;
            }
        }

        public override string Location
        {
            get
            {
                return base.Location;
            }
            set
            {
                // Acts only after load and only on a real change, compared case-insensitively. For
                // example "C:\Pkg" to "c:\pkg" keeps the group root, while a different path clears
                // it and, for Library packages, refills it from the repository configuration.
                if (_mIsLoadComplete && String.Compare(value, base.Location, StringComparison.OrdinalIgnoreCase) != 0)
                {
                    base.PackageGroupRoot = "";
                    if (SourceType == SourceTypes.Library)
                    {
                        SetPackageGroup();
                    }
                }
                base.Location = value;
            }
        }

        public override Guid ResourceTypeGuid
        {
            get
            {
                // Always reports the software package type; the setter still stores the value in
                // the base class, but the getter never reads it back.
                return ResourceTypes.SoftwarePackage;
            }
            set
            {
                base.ResourceTypeGuid = value;
            }
        }

        public SoftwareManagementCollection SoftwareInstallationFiles
        {
            get
            {
                SoftwareManagementCollection collection = new SoftwareManagementCollection(Data.ParentResourceAssociations[ResourceAssociations.SoftwarePackageToSoftwareInstallationFile]);
                return collection;
            }
        }

        #endregion properties

        #region virtual functions

        protected override void OnPreImport(XmlNode itemNode)
        {
            base.OnPreImport(itemNode);

            IResourceData data = Data;
            // Association data from the import node is loaded only when Data is the concrete
            // ResourceData type; other implementations get only the base import.
            if (data is ResourceData)
            {
                (data as ResourceData).Import(itemNode);
            }
        }

        #endregion

        protected override void OnExport(XmlTextWriter xmlBuilder)
        {
            base.OnExport(xmlBuilder);

            // Child resource associations are written after the base export content.
            Helpers.ExportChildResourceAssociations(this, xmlBuilder);
        }

        /// <summary>
        /// OnCreate override
        /// </summary>
        protected override void OnCreate()
        {
            base.OnCreate();
            // Do nothing
        }

        public GuidCollection GetParentGuids()
        {
            // Lists the parents of this item from ItemReference, passing the Guid as a parameter.
            // Returns an empty collection when no admin database context is available.
            const string selectParentGuidsByChildGuidQuery = "select [ParentItemGuid] from [ItemReference] where [ChildItemGuid]=@ChildItemGuid";
            GuidCollection items = new GuidCollection();

            using (AdminDatabaseContext context = AdminDatabaseContext.GetContext())
            {
                if (context == null)
                {
                    return items;
                }
                IDbCommand command = context.CreateCommand(selectParentGuidsByChildGuidQuery);
                context.AddParameter(command, "@ChildItemGuid", DbType.Guid).Value = Guid;

                using (IDataReader r = command.ExecuteReader())
                {
                    while (r.Read())
                    {
                        items.Add(r.GetGuid(0));
                    }
                }
            }

            return items;
        }

        protected override bool DefaultRestrictsItemReferenceDeletion
        {
            get
            {
                return true;
            }
        }

        protected override void OnDelete()
        {
            //We want to make sure to delete the softwarepackage's child
            //Installation files
            Item.DeleteItems(SoftwareInstallationFiles, (guid, ex) =>
            {
                EventLog.ReportException("Error trying to delete Software Package Resource: " + this + ", sif=" + guid, ex);
                return true;
            });

            // Delete the Software Package Resource
            base.OnDelete();

            // The source type is read from the in-memory value after base.OnDelete. Only Library
            // packages have their Software Library folder removed, and the repository manager is
            // disposed by the using block.
            if (SourceType == SourceTypes.Library)
            {
                // Delete our folder in the Software Library
                if (EventLog.IsProfile)
                {
                    EventLog.ReportProfile("Deleting Software Library Folder for Package Resource: " + this, LogCategory);
                }
                using (PackageRepositoryManager prm = new PackageRepositoryManager(this))
                {
                    prm.DeletePackagePath();
                }
            }
            EventLog.ReportInfo("Deleted Software Package Resource: " + this, LogCategory);
        }

        /// <summary>
        /// Attempts to scan the provided src dir for software installation files with no linked create an association between the package resource and each file found.
        /// </summary>
        public virtual void DetectSoftwareInstallationFiles()
        {
            // Check if the resource is actually pointing to a valid directory
            string path = SourceType == SourceTypes.Url ? PackageDirectory : Location;
            // Url packages scan PackageDirectory and others Location; a missing or empty path ends
            // the scan silently.
            if (string.IsNullOrEmpty(path) || !Directory.Exists(path))
            {
                return;
            }
            else
            {
                string fileName;

                // Get a list of the files in the directory
                string[] directoryFiles = Directory.GetFiles(path);

                // Add the list to a hash table
                Hashtable directoryHash = new Hashtable();

                // Move the installation file resources into a hash table.
                SoftwareManagementCollection children = InstallationFiles;
                // Existing installation files are indexed by name, and the first one is kept when
                // names repeat. The Hashtable compares keys case-sensitively, so Setup.msi and
                // setup.msi count as different files.
                foreach (SoftwareInstallationFileResource sif in children.EnumItems<SoftwareInstallationFileResource>(default(ItemLoadFlags), false))
                {
                    if (!directoryHash.ContainsKey(sif.Name))
                    {
                        directoryHash.Add(sif.Name, sif);
                    }
                }

                // Directory.GetFiles without a search option returns only the top-level files, so
                // subfolders are not scanned.
                foreach (string file in directoryFiles)
                {
                    fileName = Path.GetFileName(file);
                    if (!directoryHash.ContainsKey(fileName))
                    {
                        Guid fileType;
                        fileType = SoftwareInstallationFileResource.DetermineSoftwareInstallationFileClassType(file);

                        // Only files with a recognized specific type get a resource. Guid.Empty
                        // means no type was found, and the generic installation file type is
                        // skipped as well.
                        if (fileType != Guid.Empty && fileType != ResourceTypes.SoftwareInstallationFile)
                        {
                            // The resource is created for this package's Guid, using the class
                            // type registered for the detected resource type.
                            SoftwareInstallationFileResource sifr = SoftwareManagementHelper.CreateSoftwareInstallationFile(file, Guid,Item.GetClassType(Brareza.NS.ResourceManagement.Resource.GetResourceTypeClassGuid(fileType)));
                            if (sifr != null)
                            {
                                InstallationFiles.Add(sifr.Guid);
                                directoryHash.Add(sifr.Name,sifr);
                            }
                        }
                    }
                }
            }
        }

        #region properties
        public SoftwareManagementCollection Files
        {
            get
            {
                // Package contents come from the contains-file association, which is separate from
                // InstallationFiles.
                SoftwareManagementCollection collection = new SoftwareManagementCollection(Data.ParentResourceAssociations[ResourceAssociations.SoftwarePackageContainsFile]);
                return collection;
            }
        }

        protected ResourceData ResourceData
        {
            get
            {
                // Null when Data is another IResourceData implementation.
                return Data as ResourceData;
            }
        }

        #endregion properties

        #region ContextMenus
        // *********************  Context Menu Items ****************************//

        private const string ContextMenuArgUpdateDistributionPoints = "UpdateDP";
        /// <summary>
        /// A new Guid is parsed from the same literal on each read; it identifies the Update
        /// Distribution Points menu item.
        /// </summary>
        public static Guid ContextMenuGuid_UpdateDistributionPoints { get { return new Guid("{22B7BEC4-FEE5-4a2d-88AA-24463A76141D}"); } }

        protected override void OnGetCurrentContextMenu(Hashtable args, ContextMenu contextMenu)
        {
            // The menu label is looked up in this type's resources under the key UpdateDP, which
            // is also the callback argument.
            BrarezaResourceManager rm = new BrarezaResourceManager(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType);
            base.OnGetCurrentContextMenu(args, contextMenu);

            // The item is enabled according to CanModify and carries this package's Guid as a
            // string.
            contextMenu.Items.Add(new ContextMenuItem(ContextMenuGuid_UpdateDistributionPoints, rm.GetString(SoftwarePackageResource.ContextMenuArgUpdateDistributionPoints),
                ContextMenuArgUpdateDistributionPoints, ContextMenuItemTarget.ItemCallback, CanModify(), Guid.ToString()));
        }

        public override string GetUrl(Hashtable args)
        {
            // Opens the add/edit package dialog for this item's Guid; args are not used.
            return string.Format("/Brareza/SoftwareManagement/Dialogs/dlgAddEditPackage.aspx?ItemGuid={0}", Guid);
        }


        public override Guid OnMenuCallback(string arg)
        {
            // Only the UpdateDP argument does anything: it schedules distribution point management
            // for this package. Guid.Empty is returned for every argument.
            if (arg == ContextMenuArgUpdateDistributionPoints)
            {
                SWDSupport.ManageDistributionPointsAsync(Guid);
            }

            return Guid.Empty;
        }
        #endregion

        protected override void OnFromXml(XmlNode itemNode)
        {
            base.OnFromXml(itemNode);

            XmlNode xmlNode = itemNode.SelectSingleNode("manifestXml");

            // OnToXml writes the manifest as CDATA, so InnerXml reads "<![CDATA[" (9 characters),
            // then the text, then "]]>" (3). Substring strips both markers: "<![CDATA[abc]]>" has
            // length 15 and gives Substring(9, 3) = "abc". Anything of 12 characters or fewer,
            // such as an empty CDATA section, leaves Manifest unchanged.
            if (xmlNode != null && xmlNode.InnerXml.Length > 12)
            {
                this.Manifest = xmlNode.InnerXml.Substring(9, xmlNode.InnerXml.Length - 12);
            }

            xmlNode = itemNode.SelectSingleNode("packageSource");
            if (xmlNode != null)
            {
                // Assignment goes through the property, so the base class source type and, after
                // load, the package group root follow the parsed value.
                SourceType = Helpers.ParseEnum(xmlNode.InnerText, true, SourceType);
            }
        }

        protected override void OnToXml(XmlTextWriter xmlBuilder)
        {
            base.OnToXml(xmlBuilder);

            xmlBuilder.WriteStartElement("manifestXml");
            xmlBuilder.WriteCData(Manifest);
            xmlBuilder.WriteEndElement();

            // Before writing, the local value is reconciled with the base class source type when
            // their integers differ. A Library/DP pair is the expected translation and is left
            // alone.
            if ((int)SourceType != (int)base.SourceType)
            {
                if (base.SourceType != StandardItems.SoftwareDelivery.SourceType.DP
                    || SourceType != SourceTypes.Library)
                {
                    // External becomes Empty, HttpFtp only logs and keeps the local value, and any
                    // other base value is cast back to SourceTypes.
                    if (base.SourceType == StandardItems.SoftwareDelivery.SourceType.External)
                    {
                        SourceType = SourceTypes.Empty;
                    }
                    else if (base.SourceType == StandardItems.SoftwareDelivery.SourceType.HttpFtp)
                    {
                        EventLog.ReportInfo("SoftwarePackageResource: unsupported source type SourceType.External was set via legacy SoftwarePackageResource.SourceType property.");
                    }
                    else
                    {
                        SourceType = (SourceTypes)base.SourceType;
                    }
                }
            }

            xmlBuilder.WriteStartElement("packageSource");
            // Stored as the SourceTypes integer, for example 5 for Library, which is the value the
            // library queries filter on.
            xmlBuilder.WriteValue((int)SourceType);
            xmlBuilder.WriteEndElement();
        }

        protected override void OnLoad()
        {
            base.OnLoad();

            try
            {
                SoftwarePackageResourceInternalsRow internals = DataAccessLayer<SoftwareComponentResourceDAL>.Instance.LoadSoftwarePackageResourceInternals(Guid);
                if (internals == null)
                {
                    // Missing internals or a null version throw BrireRenException. The catch below
                    // only logs it at verbose level, leaving SMSId, InternalVersion and Size at
                    // their defaults.
                    throw new BrireRenException("Unable to get Software Delivery Package internal values");
                }

                if (internals.Version == null)
                {
                    throw new BrireRenException("Unable to locate the internal package version for this package");
                }

                SMSId = internals.SmsPackageId ?? string.Empty;
                InternalVersion = internals.Version.ToString();
                // Sizes above zero are formatted with no decimal places; anything else becomes
                // "0".
                Size = (internals.Size > 0.0M) ? internals.Size.ToString("F0") : "0";
            }
            catch (BrireRenException ex)
            {
                if (EventLog.IsVerbose)
                {
                    EventLog.ReportException(EventLog.SEVERITY_VERBOSE, "Failed to load details for: " + this, ex);
                }
            }

            // Reached after success or after a caught BrireRenException; any other exception
            // escapes first and leaves the load incomplete.
            _mIsLoadComplete = true;
        }

        public override void OnPackageVersionChanged()
        {
            // A version change is announced by raising a PackageVersionChangedMsg for this
            // package.
            var msg = new PackageVersionChangedMsg(Guid);
            msg.Raise();
        }

        public override GuidCollection GetDependentItems()
        {
            var items = base.GetDependentItems();

            // Program Guids are added unless they are empty or already listed.
            foreach (var item in ProgramGuids)
            {
                if (item != Guid.Empty && !items.Contains(item))
                    items.Add(item);
            }

            // build list of files associated with this package

            var installFilesAssociations = Data.ParentResourceAssociations[ResourceAssociations.SoftwarePackageToSoftwareInstallationFile];
            if (installFilesAssociations != null)
            {
                var sepInstallatiuonFileResource = new List<Guid> {
                    typeof (SEPWindowsInstallatiuonFileResource).GUID,
                    new Guid("47988A1A-015E-412F-B35C-D0246D4F06AC") // SEP Linux File
                };

                // Only installation files whose installed item class is one of the two SEP file
                // classes are added to the dependent items.
                var filesGuidsToAdd = installFilesAssociations.Resources
                                                    .Where(el => sepInstallatiuonFileResource.Contains(ItemClassCache.GetInstalledItemClass(el)))
                                                    .ToList();

                items.AddRange(filesGuidsToAdd);
            }
            
            return items;
        }

        private void SetPackageGroup()
        {
            PackageRepositoryConfig repositoryConfig;
            // The root comes from the repository configuration's share path; without that item it
            // is cleared to an empty string.
            if (Item.TryGetItem(Constants.Guids.PackageRepositoryConfig, out repositoryConfig))
            {
                EventLog.ReportVerbose("Set root on SetPackageGroup " + repositoryConfig.RepositoryUNC + " Guid: " + Guid.ToString());
                PackageGroupRoot = repositoryConfig.RepositoryUNC;
            }
            else
            {
                PackageGroupRoot = "";
            }
        }
    }
}
