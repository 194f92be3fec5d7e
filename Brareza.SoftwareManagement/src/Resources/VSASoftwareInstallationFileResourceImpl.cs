/*
 * Turns a virtual software archive (a file ending in .vsa or .xpf) into an installation file
 * resource and its software commands. SVSPackageInfo opens the archive through native VzCore.dll
 * calls in its constructor and exposes the layer guid and name it found.
 * VsaSoftwareInstallationFileResource uses that reader when a file resource is created, when
 * component details are gathered and when programs are generated. The five generated command lines
 * all embed the layer guid, and the guid is persisted in the item's XML under "layerGuid".
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml;
using Brareza.NS.ItemManagement;
using Brareza.NS.Utilities;
using Brareza.SoftwareManagement.Utilities;
using Brareza.SoftwareManagement.Resources;
using Brareza.SoftwareManagement;
using Brareza.Common;
using Brareza.NS.StandardItems;
using Brareza.NS.Logging;

namespace Brareza.SoftwareManagement.Resources
{
	/// <summary>
	/// Represents a VSA resource in the database. Wraps database calls for a vsa resource object. 
	/// VSA is a virtual installation file resource.
	/// </summary>
	[Serializable, Guid("5BC41FC9-96D8-4222-B4F3-F2F44820418A")]
	public class VsaSoftwareInstallationFileResource : SoftwareInstallationFileResource
	{
		/// <summary>
		/// Resource manager for the localized command names and descriptions used in
		/// GeneratePrograms; it is marked NonSerialized, so it is not part of the serialized state.
		/// </summary>
		[NonSerialized]
		private BrarezaResourceManager rm = new BrarezaResourceManager(typeof(VsaSoftwareInstallationFileResource));

		#region Constructors

		/// <summary>
		/// Default constructor
		/// </summary>
		public VsaSoftwareInstallationFileResource() : base(Constants.ResourceTypes.VsaSoftwareInstallationFile)
		{
		}

		/// <summary>
		/// Creates the instance with the supplied resource type.
		/// </summary>
		/// <param name="guidResourceType"></param>
		public VsaSoftwareInstallationFileResource(Guid guidResourceType) : base(guidResourceType)
		{
		}

		#endregion Constructors

        #region SoftwareInstallationFileResource

        /// <summary>
        /// Points the command line builder at the SVS builder dialog instead of the page used by
        /// other installation file types.
        /// </summary>
        public override string CommandLineBuilderUrl
        {
            get
            {
                return "/Brareza/SoftwareManagement/Dialogs/CommandLineBuilder/dlgSvsCommandLineBuilder.aspx";
            }
        }

        /// <summary>
        /// Backing field for LayerGuid; it is set by CreateInstallationFile and GetComponentDetails
        /// and round-trips through OnToXml and OnFromXml.
        /// </summary>
        private Guid m_gLayerGuid = Guid.Empty;

        /// <summary>
        /// The VSA layer guid associated with this virtual software resource (the main layer).
        /// </summary>
        public Guid LayerGuid
        {
            get { return m_gLayerGuid; }
            set { m_gLayerGuid = value; }
        }

        /// <summary>
        /// Determines if the specified filename is a vsa file
        /// </summary>
        /// <param name="Filename">The file path and name of the file to query</param>
        /// <returns>True if the file is a VSA, False if it is not</returns>
        public override bool IsSoftwareInstallationFile(string Filename)
        {
            //File is a VSA file
            if (string.Compare(Path.GetExtension(Filename), ".vsa", true) == 0)
            {
                // Path.GetExtension keeps the leading dot and the comparison ignores case, so
                // "Office.VSA" matches while "Office.vsa.bak" does not, because its extension is
                // ".bak".
                return true;
            }

            //File is a XPF file
            if (string.Compare(Path.GetExtension(Filename), ".xpf", true) == 0)
            {
                return true;
            }

            // Any other extension, including a file with no extension, is rejected.
            return false;
        }

        /// <summary>
        /// Generates new software commands for this virtual software installation file,
        /// returns a the SoftwareManagementCollection of the newly created SoftwareCommands.
        /// </summary>
        /// <param name="strPath">The path to the vsa file, is used to read the VSA package data to obtain layer guid
        /// and layer name from within the vsa file.</param>
        /// <returns>the SoftwareManagementCollection of the newly created SoftwareCommands.</returns>
        public override SoftwareManagementCollection GeneratePrograms(string strPath)
        {
            // Creates five command line items in a fixed order: Import, Import and Activate,
            // Activate, Deactivate, Delete. Each is saved with Create before its Guid is read and
            // added to the returned collection, so a failure partway leaves the earlier commands
            // already created.
            SoftwareManagementCollection newStandardCommands = new SoftwareManagementCollection();
            SoftwareCommandLine softDef = null;
            List<BrarezaString> altiStrings = new List<BrarezaString>();

            // The archive is read once, and its LayerGUID is shared by all five command lines
            // below.
            SVSPackageInfo layerInfo = new SVSPackageInfo(strPath);

            // The import commands pass this value as the -PATH argument. It is the resource Name
            // unless LocationWithinManagedPackage is non-empty, in which case that location is
            // used instead.
            string strLayerName = this.Name;
            if (!string.IsNullOrEmpty(LocationWithinManagedPackage))
            {
                strLayerName = LocationWithinManagedPackage;
            }

            {
                //Command Name: SVS Import
                softDef = (SoftwareCommandLine)Item.CreateInstance(typeof(SoftwareCommandLine).GUID);
                softDef.Name = rm.GetString("cmdImport");
                // Only the two import commands require the package. Activate, Deactivate and
                // Delete build their command lines from the layer guid alone.
                softDef.RequiresPackage = true;
                softDef.PackageGuid = SoftwarePackage;
                // Example: with layer guid G and a location of "Apps\Editor", this yields
                // SVSCMD.EXE G IMPORT -PATH "Apps\Editor".
                softDef.CommandLine = string.Format("SVSCMD.EXE {0} IMPORT -PATH \"{1}\"", layerInfo.LayerGUID.ToString(), strLayerName);
                softDef.Description = string.Format(rm.GetString("cmdImportDesc"), Name);
                // Both import commands are typed as Install. Activate and Deactivate are Custom,
                // and Delete is Uninstall.
                softDef.CommandLineType = Constants.CommandLineTypes.Install;
                softDef.Create(Constants.Guids.Product);
                
                // Each command adds two entries, its name key and its description key, tied to its
                // Guid. These entries are applied together after all commands exist.
                altiStrings.Add(new BrarezaString(softDef.Guid, "installVsa.cmdImport.name"));
                altiStrings.Add(new BrarezaString(softDef.Guid, "installVsa.cmdImport.description"));
                
                newStandardCommands.Add(softDef.Guid);
            }
            {
                //Command Name: SVS Import and Activate
                softDef = (SoftwareCommandLine)Item.CreateInstance(typeof(SoftwareCommandLine).GUID);
                softDef.Name = rm.GetString("cmdImportActivate");
                softDef.RequiresPackage = true;
                softDef.PackageGuid = SoftwarePackage;
                softDef.CommandLine = string.Format("SVSCMD.EXE {0} IMPORT -PATH \"{1}\" ACTIVATE", layerInfo.LayerGUID.ToString(), strLayerName);
                softDef.Description = string.Format(rm.GetString("cmdImportActivateDesc"), Name);
                softDef.CommandLineType = Constants.CommandLineTypes.Install;
                softDef.Create(Constants.Guids.Product);

                altiStrings.Add(new BrarezaString(softDef.Guid, "installVsa.cmdImportActivate.name"));
                altiStrings.Add(new BrarezaString(softDef.Guid, "installVsa.cmdImportActivate.description"));

                newStandardCommands.Add(softDef.Guid);
            }
            {
                //Command Name: SVS Activate
                softDef = (SoftwareCommandLine)Item.CreateInstance(typeof(SoftwareCommandLine).GUID);
                softDef.Name = rm.GetString("cmdActivate");
                softDef.RequiresPackage = false;
                softDef.PackageGuid = SoftwarePackage;
                // Unlike the import commands, the verb is passed as a format argument, and the
                // guid is formatted without an explicit ToString call.
                softDef.CommandLine = string.Format("SVSCMD.EXE {0} {1}", layerInfo.LayerGUID, "ACTIVATE");
                softDef.Description = string.Format(rm.GetString("cmdActivateDesc"), Name);
                softDef.CommandLineType = Constants.CommandLineTypes.Custom;
                softDef.Create(Constants.Guids.Product);

                altiStrings.Add(new BrarezaString(softDef.Guid, "installVsa.cmdActivate.name"));
                altiStrings.Add(new BrarezaString(softDef.Guid, "installVsa.cmdActivate.description"));

                newStandardCommands.Add(softDef.Guid);
            }
            {
                //Command Name: SVS Deactivate
                softDef = (SoftwareCommandLine)Item.CreateInstance(typeof(SoftwareCommandLine).GUID);
                softDef.Name = rm.GetString("cmdDeactivate");
                softDef.RequiresPackage = false;
                softDef.PackageGuid = SoftwarePackage;
                softDef.CommandLine = string.Format("SVSCMD.EXE {0} {1}", layerInfo.LayerGUID, "DEACTIVATE");
                softDef.Description = string.Format(rm.GetString("cmdDeactivateDesc"), Name);
                softDef.CommandLineType = Constants.CommandLineTypes.Custom;
                softDef.Create(Constants.Guids.Product);

                altiStrings.Add(new BrarezaString(softDef.Guid, "installVsa.cmdDeactivate.name"));
                altiStrings.Add(new BrarezaString(softDef.Guid, "installVsa.cmdDeactivate.description"));

                newStandardCommands.Add(softDef.Guid);
            }
            {
                //Command Name: SVS Delete
                softDef = (SoftwareCommandLine)Item.CreateInstance(typeof(SoftwareCommandLine).GUID);
                softDef.Name = rm.GetString("cmdDelete");
                softDef.RequiresPackage = false;
                softDef.PackageGuid = SoftwarePackage;
                softDef.CommandLine = string.Format("SVSCMD.EXE {0} {1}", layerInfo.LayerGUID, "DELETE");
                softDef.Description = string.Format(rm.GetString("cmdDeleteDesc"), Name);
                softDef.CommandLineType = Constants.CommandLineTypes.Uninstall;
                softDef.Create(Constants.Guids.Product);

                altiStrings.Add(new BrarezaString(softDef.Guid, "installVsa.cmdDelete.name"));
                altiStrings.Add(new BrarezaString(softDef.Guid, "installVsa.cmdDelete.description"));

                newStandardCommands.Add(softDef.Guid);
            }

            // Applies all ten collected name and description keys to the new commands in one call,
            // passing the resource Name.
            SoftwareCommandLine.SetNameAndDescription(altiStrings, Name);

            return newStandardCommands;
        }
        #endregion SoftwareInstallationFileResource

		/// <summary>
		/// Overridden method for creating an installation file.
		/// </summary>
		/// <param name="Name">The file name</param>
		/// <param name="lFileSize">The size of the file</param>
		/// <param name="sFileHash">The SHA512 file hash of the file</param>
		/// <param name="ContainedByPackage">The package GUID containing this installation file</param>
		/// <returns></returns>
		public static SoftwareInstallationFileResource CreateInstallationFile(string Name, long lFileSize, string sFileHash,Guid ContainedByPackage)
		{
			// Delegates to the base overload and passes this type so that the created resource is
			// a VSA installation file.
			return CreateInstallationFile(Name, lFileSize, sFileHash, typeof(VsaSoftwareInstallationFileResource),ContainedByPackage);
		}

		/// <summary>
		/// The base call builds the resource from the file on disk. The result is cast to this
		/// type, and then the archive is opened again to fill LayerGuid. The second Save is what
		/// stores that guid on the resource.
		/// </summary>
		public static SoftwareInstallationFileResource CreateInstallationFile(string sFilePath,Guid ContainedByPackage)
		{
			VsaSoftwareInstallationFileResource fileResource = (VsaSoftwareInstallationFileResource) CreateInstallationFile(sFilePath,typeof(VsaSoftwareInstallationFileResource),ContainedByPackage);
			SVSPackageInfo spkinfo = new SVSPackageInfo(sFilePath);
			fileResource.LayerGuid = spkinfo.LayerGUID;
			fileResource.Save();
			return fileResource;
		}

		/// <summary>
		/// Derives details from the path alone: "C:\pkgs\Editor.vsa" gives the name "Editor", an
		/// empty version and a fixed company name. Windows is the only supported platform.
		/// </summary>
		public override SoftwareInstallationFileResource.ComponentDetails GetComponentDetails(string sFilePath)
		{
			string name = Path.GetFileNameWithoutExtension(sFilePath);

			SoftwareInstallationFileResource.ComponentDetails details = new SoftwareInstallationFileResource.ComponentDetails();
			details.Name = name;
			details.Version = string.Empty;
			details.CompanyName = "Brareza";

			SVSPackageInfo spkinfo = new SVSPackageInfo(sFilePath);

			// Side effect: sets LayerGuid on this instance from the archive. This method does not
			// save the instance.
			LayerGuid = spkinfo.LayerGUID;

			// Creates the platform list only if the new details object does not already have one,
			// so Add always has a collection.
			if (details.arrSupportedPlatforms == null)
				details.arrSupportedPlatforms = new GuidCollection();

			details.arrSupportedPlatforms.Add( SoftwarePlatformResource.Platform_Windows );

			return details;
		}

		#region Xml'ers
		/// <summary>
		/// Writes the layer guid after the base elements, using the default hyphenated guid format.
		/// </summary>
		protected override void OnToXml(XmlTextWriter xmlBuilder)
		{
			base.OnToXml(xmlBuilder);
			xmlBuilder.WriteElementString("layerGuid", LayerGuid.ToString());
		}

		protected override void OnFromXml(XmlNode itemNode)
		{
			base.OnFromXml(itemNode);
			// A missing or empty layerGuid element falls back to Guid.Empty.
			this.LayerGuid = XmlUtils.GetXmlNodeGuid(itemNode, "layerGuid", Guid.Empty);
		}

		#endregion
    }

    #region SVSPackageInfo Class

    /// <summary>
    /// Reads the main layer's guid and name from a virtual software archive. All the work happens
    /// in the constructor, and its results are exposed through LayerGUID and LayerName.
    /// </summary>
    internal class SVSPackageInfo
    {
        #region VZ ERROR Constants

        /// <summary>
        /// Attribute identifiers passed to VzArchiveGetAttribute to choose which layer property is
        /// copied into the buffer.
        /// </summary>
        protected const int VZ_ARCHIVE_ATTRIBUTE_LAYER_NAME = 1;
        protected const int VZ_ARCHIVE_ATTRIBUTE_LAYER_ID = 2;
        protected const int VZ_ARCHIVE_ATTRIBUTE_LAYER_TYPE = 3;
        /// <summary>
        /// Native status codes: zero is success and the error codes are offsets from the base
        /// value. Only success is tested here, through VZ_SUCCESS.
        /// </summary>
        protected const int VZ_ERROR_SUCCESS = 0;
        protected const int VZ_ERROR_BASE = 32000;
        protected const int VZ_ERROR_UNKNOWN = VZ_ERROR_BASE + 1;
        protected const int VZ_ERROR_INVALID_PARAMETER = VZ_ERROR_BASE + 2;
        protected const int VZ_ERROR_INSUFFICIENT_BUFFER = VZ_ERROR_BASE + 3;
        protected const int VZ_ERROR_NOT_IMPLEMENTED = VZ_ERROR_BASE + 4;
        protected const int VZ_ERROR_NOT_ENOUGH_MEMORY = VZ_ERROR_BASE + 5;
        protected const int VZ_ERROR_NO_MORE_ITEMS = VZ_ERROR_BASE + 6;
        protected const int VZ_ERROR_INVALID_FILE_FORMAT = VZ_ERROR_BASE + 7;

        #endregion

        #region VZ DLL API

        /// <summary>
        /// Starts the layer enumeration. On success it fills the find handle and the first layer's
        /// id. Strings are marshalled as ANSI with best-fit mapping turned off.
        /// </summary>
        [DllImport("VzCore.dll", EntryPoint = "VzArchiveFindFirstLayer", CharSet = CharSet.Ansi, BestFitMapping = false)]
        [return: MarshalAs(UnmanagedType.I4)]
        protected static extern int VzArchiveFindFirstLayer(string archiveFile, ref IntPtr vzArchiveFindHandle, ref VZ_ARCHIVE_FIND_INFO vzArchiveFindInfo);

        /// <summary>
        /// Advances the open find handle to the next layer and overwrites the find info. Any
        /// non-success result ends the do-while loop in the constructor.
        /// </summary>
        [DllImport("VzCore.dll", EntryPoint = "VzArchiveFindNextLayer")]
        [return: MarshalAs(UnmanagedType.I4)]
        protected static extern int VzArchiveFindNextLayer(IntPtr vzArchiveFindHandle, ref VZ_ARCHIVE_FIND_INFO vzArchiveFindInfo);

        /// <summary>
        /// Copies one attribute of the given layer as an ANSI string into a caller-owned buffer of
        /// bufferSize bytes.
        /// </summary>
        [DllImport("VzCore.dll", EntryPoint = "VzArchiveGetAttribute", CharSet = CharSet.Ansi, BestFitMapping = false)]
        [return: MarshalAs(UnmanagedType.I4)]
        protected static extern int VzArchiveGetAttribute(string archiveFile, string layerFileId, int attributeId, IntPtr attributeBuffer, int bufferSize);

        /// <summary>
        /// Releases the handle opened by VzArchiveFindFirstLayer. The constructor calls it in its
        /// finally block whenever a handle was obtained.
        /// </summary>
        [DllImport("VzCore.dll", EntryPoint = "VzArchiveFindClose")]
        [return: MarshalAs(UnmanagedType.I4)]
        private static extern int VzArchiveFindClose(IntPtr vzArchiveFindHandle);
        #endregion

        protected static bool VZ_SUCCESS(int expression)
        {
            // Reduces a native return code to a success flag by comparing it with
            // VZ_ERROR_SUCCESS.
            return (expression == VZ_ERROR_SUCCESS);
        }

        /// <summary>
        /// Find info filled by the native enumeration. layerId is marshalled as a fixed-length
        /// inline string and is passed back as the layer id in attribute queries.
        /// </summary>
        protected struct VZ_ARCHIVE_FIND_INFO
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 202)]
            public string layerId;
        }

        /// <summary>
        /// These defaults remain when the file is missing, when enumeration fails or when an
        /// exception is caught.
        /// </summary>
        private Guid layerGuid = Guid.Empty;
        private string type = string.Empty;
        private string layerName = string.Empty;

        /// <summary>
        /// Read-only, because only the constructor assigns the layer guid.
        /// </summary>
        public Guid LayerGUID
        {
            get { return layerGuid; }
        }

        public string LayerName
        {
            get { return layerName; }
            set { layerName = value; }
        }

        /// <summary>
        /// If the path does not exist, a warning is logged and the constructor returns with the
        /// defaults. Exceptions during parsing are logged and not rethrown, so callers always get
        /// an instance and must check its values.
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults", MessageId = "Brareza.SoftwareManagement.Resources.SVSPackageInfo.VzArchiveFindClose(System.IntPtr)")]
        public SVSPackageInfo(string path)
        {
            if(!File.Exists(path))
            {
                EventLog.ReportWarning(string.Format("VSA or XPF file does not exist! File path is: {0}", path));
                return;
            }

			EventLog.ReportInfo(string.Format("Parsing the VSA, XPF file for Layer Guid. File path is: {0}", path));
            IntPtr FindHandle = IntPtr.Zero;
            try
            {
                VZ_ARCHIVE_FIND_INFO layerInfo = new VZ_ARCHIVE_FIND_INFO();
                // Layers are processed only if the archive can be opened and it yields a first
                // layer.
                if (VZ_SUCCESS(VzArchiveFindFirstLayer(path, ref FindHandle, ref layerInfo)))
                {
                    // One unmanaged buffer is reused for every attribute read on every layer, so
                    // each read overwrites the previous one.
                    int layerLength = 500;
                    IntPtr layerBuffer = Marshal.AllocHGlobal(layerLength);
                    do
                    {
                        if (VZ_SUCCESS(VzArchiveGetAttribute(path, layerInfo.layerId, VZ_ARCHIVE_ATTRIBUTE_LAYER_TYPE, layerBuffer, layerLength)))
                        {
                            // Only the first character of the layer type string is kept. An empty
                            // type string makes Substring throw, which the catch block below
                            // handles.
                            type = Marshal.PtrToStringAnsi(layerBuffer).Substring(0, 1);
                        }

                        // Guid and name are read only from layers whose type character is "0" or
                        // "2"; all other layers are skipped.
                        if (type.Equals("0") || type.Equals("2")) // Main VSA or container layer
                        {
                            if (VZ_SUCCESS(VzArchiveGetAttribute(path, layerInfo.layerId, VZ_ARCHIVE_ATTRIBUTE_LAYER_ID, layerBuffer, layerLength)))
                            {
                                // The attribute text is parsed as a guid, and text that is not a
                                // valid guid throws into the catch block.
                                layerGuid = new Guid(Marshal.PtrToStringAnsi(layerBuffer));
                            }

                            if (VZ_SUCCESS(VzArchiveGetAttribute(path, layerInfo.layerId, VZ_ARCHIVE_ATTRIBUTE_LAYER_NAME, layerBuffer, layerLength)))
                            {
                                layerName = Marshal.PtrToStringAnsi(layerBuffer);
                            }

                            // Enumeration stops at the first qualifying layer that yields both a
                            // non-empty guid and a name. Otherwise a later qualifying layer
                            // overwrites whatever was read earlier.
                            if (!layerGuid.Equals(Guid.Empty) && !string.IsNullOrEmpty(layerName))
                            {
                                break;
                            }
                        }

                    } while (VZ_SUCCESS(VzArchiveFindNextLayer(FindHandle, ref layerInfo)));

                    // Frees the attribute buffer after the loop ends, whether it ended by break or
                    // because no layers remain.
                    Marshal.FreeHGlobal(layerBuffer);

                }
            }
            catch (Exception e)
            {
                EventLog.ReportException("Exception occurred while parsing the SVS package.", e);
            }
            finally
            {
                // Runs on every path once a handle exists, including after a caught exception. The
                // result of the close call is not checked, which matches the suppression attribute
                // on the constructor.
                if (FindHandle != IntPtr.Zero)
                {
                    SVSPackageInfo.VzArchiveFindClose(FindHandle);
                }
            }

        }
    }

    #endregion //SVSPackageInfo Class
}
