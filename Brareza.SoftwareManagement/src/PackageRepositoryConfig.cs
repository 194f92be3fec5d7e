/*
 * Stores where the package repository lives, a session timeout and the progress and per-package
 * errors of a repository migration, all saved to and loaded from the item's XML. OnFromXml and
 * OnToXml use the same element and attribute names, so each field written is read back. The
 * migration counters are written only while a migration task Guid is set, and ResetMigration
 * clears them all. ValidateUNC checks a candidate repository path step by step and returns the
 * first failing ValidationStatus. CheckPermission additionally requires the ManageSoftwareLibrary
 * privilege for writing or deleting the item.
 */
#region

using System;
using System.Xml;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.IO;
using System.Web;

using Brareza.NS;
using Brareza.SoftwareManagement.Constants;
using Brareza.NS.Logging;
using Brareza.NS.ItemManagement;
using Brareza.NS.UI;

using Brareza.NS.Security;
using Brareza.NS.Utilities;
using Brareza.SoftwareManagement.Utilities;
using System.Linq;
using static Brareza.SoftwareManagement.PackageRepositoryConfig;
using WebControls = Brareza.WebControls;

#endregion

namespace Brareza.SoftwareManagement
{
    /// <summary>
    /// The configuration information for the package repository
    /// 
    /// </summary>
    [Guid("ceea5a44-9df8-4a79-92ad-3c0465260093")]
    public class PackageRepositoryConfig : Item, IItemPresentation, IItemUpdate
    {
        // The UNC for the package repository
        private string m_strUNC = string.Empty;
        /// <summary>
        /// Kept as text. It is written and read verbatim, and no code here parses it as a number.
        /// </summary>
        private string m_sessionTimeout = "600";

        #region properties

        /// <summary>
        /// Gets or sets the RepositoryUNC
        /// </summary>
        public string RepositoryUNC
        {
            get { return m_strUNC; }
            set { m_strUNC = value; }
        }

        /// <summary>
        /// Gets or sets the SessionTimeout
        /// </summary>
        public String SessionTimeout
        {
            get { return m_sessionTimeout; }
            set { m_sessionTimeout = value; }
        }

        #endregion




        #region Repository Migration

        /// <summary>
        /// Guid.Empty means no migration is recorded. OnToXml writes the count, current and package
        /// fields only when this is set.
        /// </summary>
        private Guid MigrationTaskGuid_Internal = Guid.Empty;
        public Guid MigrationTaskGuid
        {
            get { return MigrationTaskGuid_Internal; }
            set { MigrationTaskGuid_Internal = value; }
        }

        private int MigrationCount_Internal = 0;
        /// <summary>
        /// Held and saved as given. Nothing here keeps it consistent with MigrationCurrent.
        /// </summary>
        public int MigrationCount
        {
            get { return MigrationCount_Internal; }
            set { MigrationCount_Internal = value; }
        }

        private int MigrationCurrent_Internal = 0;
        public int MigrationCurrent
        {
            get { return MigrationCurrent_Internal; }
            set { MigrationCurrent_Internal = value; }
        }

        private string MigrationCurrentPackage_Internal = string.Empty;
        public string MigrationCurrentPackage
        {
            get { return MigrationCurrentPackage_Internal; }
            set { MigrationCurrentPackage_Internal = value; }
        }

        // Map of packageGuid -> errorMessage
        private Dictionary<Guid, MigrationError> MigrationErrors_Internal = new Dictionary<Guid, MigrationError>();
        /// <summary>
        /// Keyed by package Guid, with at most one error per package. Add replaces an existing
        /// entry, and Change edits it in place.
        /// </summary>
        public Dictionary<Guid, MigrationError> MigrationErrors
        {
            get { return MigrationErrors_Internal; }
            set { MigrationErrors_Internal = value; }
        }

        public Brareza.NS.StandardItems.SoftwareDelivery.PkgSvrAssignmentType CatalogAssignmentType { get; set; }

        /// <summary>
        /// Does nothing when the package has no recorded error.
        /// </summary>
        public void RemoveMigrationError(Guid guid)
        {
            if (MigrationErrors.ContainsKey(guid))
            {
                MigrationErrors.Remove(guid);
            }
        }

        /// <summary>
        /// Stamps the error with the current local time.
        /// </summary>
        public void AddMigrationError(Guid guid, Guid softwareGuid, bool convertedToUnc, string errorMessage)
        {
            AddMigrationError(guid, softwareGuid, convertedToUnc, errorMessage, DateTime.Now);
        }
        /// <summary>
        /// Rewrites the message and clears convertedToUnc for a package that already has an error.
        /// The timestamp and software Guid are kept. An unknown package is ignored rather than
        /// added.
        /// </summary>
        public void ChangeMigrationError(Guid package, string text)
        {
            
            if (MigrationErrors.ContainsKey(package))
            {
                MigrationErrors[package].errorMessage = text;
                MigrationErrors[package].convertedToUnc = false;
            }
        }

        /// <summary>
        /// Inserts, or replaces the whole entry, including its timestamp, when the package already
        /// has one. The guid parameter is both the key and the stored packageGuid.
        /// </summary>
        public void AddMigrationError(Guid guid, Guid softwareGuid, bool convertedToUnc, string errorMessage, DateTime date)
        {
            MigrationError newMigrationError = new MigrationError(guid, softwareGuid, convertedToUnc, errorMessage, date);
            if (!MigrationErrors.ContainsKey(guid))
            {
                MigrationErrors.Add(guid, newMigrationError);
            }
            else
            {
                MigrationErrors[guid] = newMigrationError;
            }
        }

        /// <summary>
        /// Mutable record of one package's migration failure. Every field is saved as an attribute
        /// of an error element.
        /// </summary>
        public class MigrationError
        {
            public Guid packageGuid { get; set; }
            public Guid softwareGuid { get; set; }
            public bool convertedToUnc { get; set; }
            public string errorMessage { get; set; }
            public DateTime timeAdded { get; set; }

            public MigrationError(Guid packageGuid, Guid softwareGuid, bool convertedToUnc, string errorMessage)
                : this(packageGuid, softwareGuid, convertedToUnc, errorMessage, DateTime.Now) { }
            public MigrationError(Guid packageGuid, Guid softwareGuid, bool convertedToUnc, string errorMessage, DateTime timeAdded)
            {
                this.packageGuid = packageGuid;
                this.softwareGuid = softwareGuid;
                this.convertedToUnc = convertedToUnc;
                this.errorMessage = errorMessage;
                this.timeAdded = timeAdded;
            }
        }


        #endregion

        #region StringValue/Status helper classes
        // PackageRepository availability and validation enum
        public enum ValidationStatus
        {
            /// <summary>
            /// Each status carries a text key and a severity, read from StringStatusValueAttribute.
            /// Offline is the only warning, Success is OK with an empty key, and all others are
            /// errors. ValidateUNC returns them in the order they are listed, except that Loopback
            /// is tested before NoWriteAccess.
            /// </summary>
            [StringStatusValueAttribute("ErrBlankDir", WebControls.StatusType.Error)]
            BlankDirectory = 0,
            [StringStatusValueAttribute("ErrNotUNC", WebControls.StatusType.Error)]
            NotUnc,
            [StringStatusValueAttribute("ErrNotPresent", WebControls.StatusType.Error)]
            NotPresent,
            [StringStatusValueAttribute("ErrNotDir", WebControls.StatusType.Error)]
            NotDirectory,
            [StringStatusValueAttribute("ErrInvalidAccess", WebControls.StatusType.Error)]
            NoAccess,
            [StringStatusValueAttribute("WarningDirOffline", WebControls.StatusType.Warning)]
            Offline,
            [StringStatusValueAttribute("ErrWriteAccess", WebControls.StatusType.Error)]
            NoWriteAccess,
            [StringStatusValueAttribute("ErrLoopback", WebControls.StatusType.Error)]
            Loopback,
            [StringStatusValueAttribute("", WebControls.StatusType.OK)]
            Success
        }

        /// <summary>
        /// Holds the key and severity attached to each ValidationStatus member. Both are fixed by
        /// the constructor.
        /// </summary>
        internal sealed class StringStatusValueAttribute : System.Attribute
        {
            public string StringValue { get; private set; }
            public WebControls.StatusType StatusValue { get; private set; }
            public StringStatusValueAttribute(string value, WebControls.StatusType ivalue)
            {
                this.StringValue = value;
                StatusValue = ivalue;
            }
        }
        #endregion

        #region overrides
        /// <summary>
        /// Missing UNC or TIMEOUT elements leave the current values, which for a new item are empty
        /// and "600".
        /// </summary>
        protected override void OnFromXml(XmlNode itemNode)
        {
            base.OnFromXml(itemNode);

            XmlElement unc = (XmlElement)itemNode.SelectSingleNode("UNC");
            if (unc != null)
                RepositoryUNC = unc.InnerText;

            unc = (XmlElement)itemNode.SelectSingleNode("TIMEOUT");
            if (unc != null)
                SessionTimeout = unc.InnerText;

            #region Load Transition State

            // A malformed value stops the rest of this block, but fields already parsed keep their
            // values. For example, a bad MigrationCount leaves the task Guid set but skips
            // MigrationCurrent. The error list below is still loaded.
            try
            {
                unc = (XmlElement)itemNode.SelectSingleNode("MigrationTaskGuid");
                if (unc != null)
                    MigrationTaskGuid = new Guid(unc.InnerText);

                unc = (XmlElement)itemNode.SelectSingleNode("MigrationCount");
                if (unc != null)
                    MigrationCount = int.Parse(unc.InnerText);

                unc = (XmlElement)itemNode.SelectSingleNode("MigrationCurrent");
                if (unc != null)
                    MigrationCurrent = int.Parse(unc.InnerText);

                unc = (XmlElement)itemNode.SelectSingleNode("MigrationCurrentPackage");
                if (unc != null)
                    MigrationCurrentPackage = unc.InnerText;
            }
            catch (Exception ex)
            {
                EventLog.ReportException("Error reading migration task guid. Skipping loading migration information", ex);
            }

            // Only nodes with packageGuid, convertedToUNC and errorMessage are tried. A node
            // without softwareGuid or timeAdded throws inside the inner try and is logged and
            // skipped.
            XmlNodeList migrationErrorNodes = itemNode.SelectNodes("migrationErrors/error");
            if (migrationErrorNodes != null)
            {
                foreach (XmlNode node in migrationErrorNodes)
                {
                    XmlAttribute packageAttribute = node.Attributes["packageGuid"];
                    XmlAttribute softwareAttribute = node.Attributes["softwareGuid"];
                    XmlAttribute convertedAttribute = node.Attributes["convertedToUNC"];
                    XmlAttribute errorAttribute = node.Attributes["errorMessage"];
                    XmlAttribute timeAttribute = node.Attributes["timeAdded"];
                    if (packageAttribute != null &&
                        convertedAttribute != null &&
                        errorAttribute != null)
                    {
                        try
                        {
                            // The key is the packageGuid attribute, so a later node with the same
                            // package replaces an earlier one. The time is read with
                            // DateTime.Parse in the current culture, matching how OnToXml writes
                            // it.
                            AddMigrationError(new Guid(packageAttribute.Value), new Guid(softwareAttribute.Value), bool.Parse(convertedAttribute.Value), errorAttribute.Value, DateTime.Parse(timeAttribute.Value));
                        }
                        catch (Exception ex)
                        {
                            EventLog.ReportException("Error parsing migration error.", ex);
                        }
                    }
                }
            }

            #endregion
        }

        /// <summary>
        /// UNC and TIMEOUT are always written, even when empty. The migration elements are written
        /// only while a task Guid is set, and the error list only when it has entries.
        /// </summary>
        protected override void OnToXml(XmlTextWriter xmlBuilder)
        {
            base.OnToXml(xmlBuilder);

            xmlBuilder.WriteStartElement("UNC");
            xmlBuilder.WriteString(RepositoryUNC);
            xmlBuilder.WriteEndElement();
            xmlBuilder.WriteStartElement("TIMEOUT");
            xmlBuilder.WriteString(SessionTimeout);
            xmlBuilder.WriteEndElement();

            #region Write Transition State

            if (MigrationTaskGuid != Guid.Empty)
            {
                xmlBuilder.WriteStartElement("MigrationTaskGuid");
                xmlBuilder.WriteString(MigrationTaskGuid.ToString());
                xmlBuilder.WriteEndElement();

                xmlBuilder.WriteStartElement("MigrationCount");
                xmlBuilder.WriteString(MigrationCount.ToString());
                xmlBuilder.WriteEndElement();

                xmlBuilder.WriteStartElement("MigrationCurrent");
                xmlBuilder.WriteString(MigrationCurrent.ToString());
                xmlBuilder.WriteEndElement();

                if (!string.IsNullOrEmpty(MigrationCurrentPackage))
                {
                    xmlBuilder.WriteStartElement("MigrationCurrentPackage");
                    xmlBuilder.WriteString(MigrationCurrentPackage);
                    xmlBuilder.WriteEndElement();
                }
            }

            if (MigrationErrors.Count > 0)
            {
                xmlBuilder.WriteStartElement("migrationErrors");
                foreach (Guid packageGuid in MigrationErrors.Keys)
                {
                    MigrationError migrationError = MigrationErrors[packageGuid];
                    xmlBuilder.WriteStartElement("error");
                    xmlBuilder.WriteAttributeString("packageGuid", migrationError.packageGuid.ToString());
                    xmlBuilder.WriteAttributeString("softwareGuid", migrationError.softwareGuid.ToString());
                    // Boolean.ToString gives "True" or "False", which bool.Parse in OnFromXml
                    // accepts.
                    xmlBuilder.WriteAttributeString("convertedToUNC", migrationError.convertedToUnc.ToString());
                    xmlBuilder.WriteAttributeString("errorMessage", migrationError.errorMessage);
                    // Written with the current culture's default format and parsed back the same
                    // way in OnFromXml.
                    xmlBuilder.WriteAttributeString("timeAdded", migrationError.timeAdded.ToString());
                    xmlBuilder.WriteEndElement();
                }
                xmlBuilder.WriteEndElement();
            }

            #endregion
        }

        protected override string OnGetTreeNodeImage(TreeNodeImage treeNodeImage)
        {
            return String.Format("{0}{1}", SoftwareManagement.PathService.GetBaseSWDVirtualDir(), "/images/softwarelibrarylocation20.gif");
        }

        protected override string OnGetBaseUrl(Hashtable args)
        {
            return String.Format("{0}{1}", SoftwareManagement.PathService.GetBaseSWDVirtualDir(), "/PackageRepositoryConfig.aspx");
        }

        /// <summary>
        /// Checks for permission on this item.  Overridden to prevent changing the repository UNC through XML import by someone without the ManageSoftwareLibrary permission
        /// </summary>
        public override bool CheckPermission(Guid Permission)
        {
            // Write and Delete are refused outright without the ManageSoftwareLibrary privilege.
            // With that privilege, and for any other permission, the base check still decides.
            bool deny = false;
            if (Permission == SecurityPermissionConstant.Write || Permission == SecurityPermissionConstant.Delete)
            {
                PrivilegeCollection privileges = PrivilegePermission.GetEffectivePrivileges();
                deny = !privileges.Contains(SecurityPrivilegeSMF.ManageSoftwareLibrary);
            }
            if (deny) return false;
            return base.CheckPermission(Permission);
        }
        #endregion

        #region Utility functions
        /// <summary>
        /// Clears every migration field and error, so the next OnToXml writes none of the migration
        /// elements.
        /// </summary>
        public void ResetMigration()
        {
            MigrationTaskGuid = Guid.Empty;
            MigrationCount = 0;
            MigrationCurrent = 0;
            MigrationCurrentPackage = string.Empty;
            MigrationErrors.Clear();
        }

        /// <summary>
        /// Returns the first failing check, in this order: blank, not starting with \\, missing,
        /// not a directory, read-only, offline, loopback, then not writable. For example, "C:\pkgs"
        /// gives NotUnc without touching the disk, while a missing "\\localhost\pkgs" gives
        /// NotPresent before the loopback test is reached.
        /// </summary>
        public static ValidationStatus ValidateUNC(string strPath)
        {
            // No uncs
            if (string.IsNullOrEmpty(strPath)) return ValidationStatus.BlankDirectory;

            // make sure that it's a UNC
            if (!strPath.StartsWith(@"\\")) return ValidationStatus.NotUnc;

            // All file system checks run inside this using block, which is disposed on every
            // return path.
            using (Impersonate.AsAgentConnectivity())
            {
                // open a dir info to test
                DirectoryInfo dir = new DirectoryInfo(strPath);
                if (dir == null || !dir.Exists)
                    return ValidationStatus.NotPresent;

                // make sure that it's a directory
                if ((dir.Attributes & FileAttributes.Directory) != FileAttributes.Directory)
                    return ValidationStatus.NotDirectory;

                // do a quick test to see if we can read from the directory
                if ((dir.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                    return ValidationStatus.NoAccess;

                // Offline is reported as a warning, but it still ends validation before the
                // loopback and write tests.
                if ((dir.Attributes & FileAttributes.Offline) == FileAttributes.Offline)
                    return ValidationStatus.Offline;

                // reject paths that point back to the local machine
                if (IsLoopbackHost(strPath))
                    return ValidationStatus.Loopback;

                // attempt to create a directory within that directory
                // use a guid to prevent conflicts
                try
                {
                    // A fresh Guid as the folder name keeps the test folder from colliding with
                    // existing content. Any exception here, including one from the delete, is
                    // reported as NoWriteAccess.
                    Guid g = Guid.NewGuid();
                    DirectoryInfo writeTest = dir.CreateSubdirectory(g.ToString());

                    // make sure that we got the expected dirinfo
                    if (writeTest == null || !writeTest.Exists)
                        return ValidationStatus.NoWriteAccess;

                    // delete the directory when we're done
                    writeTest.Delete();
                }
                catch (Exception)
                {
                    return ValidationStatus.NoWriteAccess;
                }
            }

            return ValidationStatus.Success;
        }

        /// <summary>
        /// Parses the path as a Uri and reports its IsLoopback. For example, \\localhost\share is
        /// true and \\server\share is false. A path that fails to parse returns false.
        /// </summary>
        private static bool IsLoopbackHost(string input)
        {
            try
            {
                Uri uri = new Uri(input);
                return uri.IsLoopback;
            }
            catch
            {
            }
            return false;
        }

        #endregion

    }
}
