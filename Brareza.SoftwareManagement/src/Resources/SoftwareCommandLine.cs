/*
 * Models a software command line as a resource that carries its own settings (default flag,
 * command line type, installation file, installation options) and hands every run setting to a
 * separate ProgramItem held in m_program. The command line and that program are tied by a
 * dependent-child item reference under CommandLineReferenceHint: OnCreate, OnImport, OnLoad and
 * the ProgramGuid setter set up that reference and m_program. Save writes the program first, links
 * it to the package, saves the resource, and then invalidates dependent policies. XML export and
 * import are handled by OnToXml and OnFromXml, and static helpers validate return-code lists and
 * write localized names. Defining CODE_ANALYSIS keeps the SuppressMessage attributes, which are
 * conditional on that symbol, in the compiled assembly.
 */
#define CODE_ANALYSIS

using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Text;
using System.Xml;

using Brareza.Common;
using Brareza.Database;
using Brareza.NS;
using Brareza.NS.Exceptions;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.ResourceManagement;
using Brareza.NS.Serialization;
using Brareza.NS.StandardItems;
using Brareza.NS.StandardItems.SoftwareDelivery;
using Brareza.Resource;
using Brareza.SoftwareManagement.SoftwareDelivery;
using Brareza.NS.Utilities;
using System.Text.RegularExpressions;
using Brareza.NS.ContextManagement;
using System.Data;
using System.Data.SqlClient;
using Brareza.NS.DataAccessLayer;
using System.Collections;
using Brareza.SoftwareManagement.Utilities;

// Justification- Security Assembly
#pragma warning disable 1634, 1691
[module: SuppressMessage("Microsoft.Reliability", "CA2001:AvoidCallingProblematicMethods",
Scope = "member", Target = "Brareza.SoftwareManagement.Resources.SoftwareCommandLine.#Save()", Justification=
"This is a temporary fix until investigation is complete. In the meanwhile, this is a rare scenario so it shouldn't happen too often.")]
#pragma warning restore 1634, 1691
namespace Brareza.SoftwareManagement.Resources
{
    /// <summary>
    /// Represents an entry to run a package program. What package and program to run, along with run options.
    /// </summary>
    [Serializable]
    [System.Runtime.InteropServices.GuidAttribute("8FBC055F-D9BC-4255-ADB5-762F0839C7C9")]
    public class SoftwareCommandLine : ResourceManagementItem, ISoftwareProgram, Brareza.NS.StandardItems.SoftwareDelivery.IProgram
    {
        /// <summary>
        /// Ensures that the parent software component does not end up with two default
        /// command lines of the same type before saving.
        /// </summary>
        [SuppressMessage("Microsoft.Security", "CA2123:OverrideLinkDemandsShouldBeIdenticalToBase", Justification = "InternalItemState.InCreate and InternalItemState.ItemIsCreatedWithPredefinedGuid are safe to call.")]
        protected override void OnSave(bool bExistingItem)
        {
            // Any exception from the default check or from base.OnSave is logged with this item's
            // text and then rethrown, so callers still see the failure.
            try
            {
                // if this command line is the default, make sure there isn't another one that is default
                if (this.IsDefault)
                {
                    // The parent software component comes from the same parent association that
                    // the SoftwareComponent property exposes; it is loaded with NoCache so the
                    // default check sees stored data.
                    Guid guidParent = this.Data.ParentResourceAssociations[Constants.ResourceAssociations.ProgramInstallsSoftwareComponent].SingletonResource;
                    SoftwareComponentResource parentSC =
                      Item.GetItem(guidParent, ItemLoadFlags.NoCache) as
                      SoftwareComponentResource;

                    // The check is skipped when the parent cannot be loaded as a
                    // SoftwareComponentResource, and IsDefault stays true.
                    if (parentSC != null)
                    {
                        // The lookup is by this command line's type, so only a default of the same
                        // type (for example two Install command lines) counts as a conflict.
                        SoftwareCommandLine existingDefault = parentSC.FindCommandLine(this.CommandLineType);

                        // The found command line may be this one, so the Guid comparison below
                        // keeps an item from clashing with itself on a re-save.
                        if (existingDefault != null)
                        {
                            // if there is already a default cmd of this type, use it instead
                            if (existingDefault.IsDefault &&
                                !Equals(existingDefault.Guid, this.Guid))
                            {
                                EventLog.ReportWarning("Unable to set IsDefault for cmd," + this.Guid + ". SoftwareComponent, " +
                                  parentSC.Guid.ToString() + ", already has a default cmd of this type.");

                                // IsDefault is cleared before base.OnSave runs, so the stored
                                // value is false and the other command line stays the default.
                                this.IsDefault = false;
                            }
                        }
                    }
                }

                // The base save runs only after the default check, so the adjusted IsDefault is
                // what gets saved.
                base.OnSave(bExistingItem);
            }
            catch (Exception ex)
            {
                Brareza.Diagnostics.Logging.EventLog.ReportException("OnSave failed for: " + this, ex);
                throw;
            }
        }

        /// <summary>
        /// Decides how Save handles an InvalidDatabaseContextException raised while updating the
        /// package's references. When it is true the exception is rethrown out of Save; when it is
        /// false, the default, the exception is logged and absorbed.
        /// </summary>
        public bool IsThrowDeadlockException { get; set; }

        /// <summary>
        /// Saves the program item and its references before saving this resource.
        /// </summary>
        [SuppressMessage("Microsoft.Security", "CA2123:OverrideLinkDemandsShouldBeIdenticalToBase", Justification = "InternalItemState.InCreate and InternalItemState.ItemIsCreatedWithPredefinedGuid are safe to call.")]
        public override void Save()
        {
            // The program and the package are only touched outside an Import or ConflictCopy
            // serialization scope, and only when a program item has actually been created.
            if (!SerializationContext.IsScope(SerializationScope.Import, SerializationScope.ConflictCopy) &&
                m_program != null && m_program.IsCreated)
            {
                // The program is renamed and saved only when it can be modified and a standalone
                // import did not supply its own program reference, in which case the imported
                // program keeps its name.
                if (m_program.CanModify() && !bHasItemReferenceOnImport)
                {
                    // Keeps the program's name in step with the command line, as OnCreate and
                    // OnImport also do.
                    m_program.Name = Name;
                    m_program.Save();
                }
                // The dependent-child reference from this command line to its program is added
                // again on every save.
                References[CommandLineReferenceHint].Add(m_program.Guid, CommandLineReferenceHint, ItemReferenceType.DependentChild);

                // This check reads PackageGuid outside the try block, so an exception from that
                // getter, which is logged and rethrown there, stops the save.
                if (this.PackageGuid != Guid.Empty)
                {
                    try
                    {
                        // The package's reference list is loaded, given the program as a dependent
                        // child under the package's program hint, and saved back, so the package
                        // also owns the program.
                        ItemReferenceCollection packageReferenceCollection = ItemReferenceHelper.Load(this.PackageGuid);
                        packageReferenceCollection.Add(m_program.Guid, PackageItem.ProgramReferenceHint, ItemReferenceType.DependentChild);
                        ItemReferenceHelper.Save(this.PackageGuid, packageReferenceCollection);
                    }
                    catch (InvalidDatabaseContextException exIDC)
                    {
                        // Only the exception message is logged here; whether the save goes on
                        // depends on IsThrowDeadlockException.
                        EventLog.ReportVerbose("InvalidDatabaseContextException encountered while Save SoftwareCommandLine message: " + exIDC.Message);

                        // retry only for deadlock exception that need to be raised
                        if (IsThrowDeadlockException)
                        {
                            // A bare throw keeps the original stack trace for callers.
                            throw;
                        }

                        // Absorbing the exception lets the save go on without the package
                        // reference update.
                        EventLog.ReportVerbose("The InvalidDatabaseContextException absorbed");
                    }
                    catch (Exception ex)
                    {
                        // don't fail the whole save just because this failed
                        Brareza.Diagnostics.Logging.EventLog.ReportException("Error adding command line reference to package", ex);
                    }
                }
            }

            // The base save runs after the program has been saved, so the reference added above
            // points to a stored item.
            base.Save();

            // Skipped while the item is still being created or was created with a predefined Guid;
            // otherwise every policy that refers to this command line's Guid under
            // SWDTaskBasedPolicy.CommandLineReferenceHint is invalidated.
            if (!InternalItemStateExtension.InCreate(this) &&
                !this.ItemIsCreatedWithPredefinedGuid)
            {
                // We need to call reset all MDP's with a dependency on the command line
                // we are about to save since our associations aren't smart enough to
                // automatically do this for us.
                SoftwareComponentResource.InvalidateAssociatedMdps(
                    Guid,
                    SWDTaskBasedPolicy.CommandLineReferenceHint);
            }
        }

        /// <summary>
        /// the GUID of the SIF to install.
        /// </summary>
        public virtual Guid SoftwareInstallationFile
        {
            get
            {
                // Returns the stored Guid only; no lookup is done on read.
                return m_guidSoftwareInstallationFile;
            }
            set
            {
                // The Guid is stored before the lookup, so it is kept even when no matching
                // resource exists.
                m_guidSoftwareInstallationFile = value;

                // The installation file resource is loaded with NoCache to read its resource type.
                SoftwareInstallationFileResource sifResource = Item.GetItem<SoftwareInstallationFileResource>(m_guidSoftwareInstallationFile,
                  ItemLoadFlags.NoCache);

                // When the Guid does not resolve, for example Guid.Empty,
                // SoftwareInstallationFileType keeps its previous value.
                if (sifResource != null)
                {
                    // Copies the installation file's resource type so it is saved and exported
                    // with the command line as sifType.
                    this.SoftwareInstallationFileType = sifResource.ResourceTypeGuid;
                }
            }
        }

        /// <summary>
        /// If true this Program Option will be launched by default.
        /// </summary>
        public bool IsDefault
        {
            get
            {
                // Plain field read; the uniqueness rule for default command lines is applied only
                // in OnSave.
                return m_bIsDefault;
            }
            set
            {
                // Setting true here does not check other command lines; a clash is resolved when
                // the item is saved.
                m_bIsDefault = value;
            }
        }

        [Obsolete("Deprecated - this property does not do anything.  Please specify reboot codes in the 'success codes'.")]
        public string RebootCodes
        {
            get
            {
                // Holds the last validated, normalized string; the default is the empty string.
                return m_strRebootCodes;
            }
            set
            {
                // Even though the property is obsolete, the value still goes through return-code
                // validation. A badly formed string makes the setter throw BrireRenException.
                m_strRebootCodes = ValidateReturnCodes(value);
            }
        }

        /// <summary>
        /// The program item that will be referenced for this program option.
        /// </summary>
        public Guid ProgramGuid
        {
            get
            {
                // Reads the Guid of the currently held program, which is the constructor's unsaved
                // program until OnCreate, OnImport, OnLoad or the setter replaces it.
                return m_program.Guid;
            }
            set
            {
                // Replaces the held program with the item loaded uncached for the given Guid,
                // dropping any unsaved changes on the previous one.
                m_program =
                  Item.GetItem<ProgramItem>(value,
                  ItemLoadFlags.NoCache);

                // Validate references for program item.
                this.References[CommandLineReferenceHint].Clear();
                // After the Clear, the reference collection under the hint has exactly one entry,
                // the newly loaded program.
                this.References[CommandLineReferenceHint].Add(m_program.Guid, CommandLineReferenceHint, ItemReferenceType.DependentChild);
            }
        }

        /// <summary>
        /// Whether or not a package needs to be downloaded before executing.
        /// </summary>
        public bool RequiresPackage
        {
            get
            {
                // Stored only on this resource and written to XML as requiresPackage.
                return m_bRequiresPackage;
            }
            set
            {
                // Independent of PackageGuid; setting it does not add or remove the package
                // association.
                m_bRequiresPackage = value;
            }
        }

        /// <summary>
        /// What type of program option is this.  This becomes the Install, Uninstall, or Upgrade.
        /// </summary>
        public Guid CommandLineType
        {
            get
            {
                // Defaults to Constants.CommandLineTypes.Custom until it is set or read from XML.
                return m_gCommandLineType;
            }
            set
            {
                // OnSave uses this value to find a competing default command line of the same
                // type.
                m_gCommandLineType = value;
            }
        }

        /// <summary>
        /// The type of the SIF file.
        /// </summary>
        public Guid SoftwareInstallationFileType
        {
            get
            {
                // Set either by the SoftwareInstallationFile setter or from the sifType element
                // during XML import.
                return m_gSIFType;
            }
            set
            {
                // Setting this directly does not change SoftwareInstallationFile.
                m_gSIFType = value;
            }
        }

        /// <summary>
        /// The SoftwareComponent that contains this Program Option.
        /// </summary>
        public Guid SoftwareComponent
        {
            // Reads the parent association directly, so the value is whatever the association data
            // holds at that moment.
            get
            {
                // Load Parent SoftwareComponent
                return Data.ParentResourceAssociations[Constants.ResourceAssociations.ProgramInstallsSoftwareComponent].SingletonResource;
            }
            set
            {
                // Writes the single parent software component into the association data; it is
                // saved with the resource.
                Data.ParentResourceAssociations[Constants.ResourceAssociations.ProgramInstallsSoftwareComponent].SingletonResource = value;
            }
        }

        /// <summary>
        /// The software installation options for this command line.
        /// </summary>
        public virtual SoftwareInstallationOptions SoftwareInstallationOptions
        {
            get
            {
                // Returns the instance held by this command line, so changes to it are kept
                // without calling the setter.
                return m_softwareInstallationOptions;
            }
            set
            {
                // Replacing the instance also changes what OnToXml writes and what
                // MakeCultureSpecificNameString reads.
                m_softwareInstallationOptions = value;
            }
        }

        /// <summary>
        /// Creates the program item referenced by this command line before creating the resource.
        /// </summary>
        protected override void OnCreate()
        {
            // A program already held, such as the constructor's unsaved program with settings made
            // through the delegating properties, is reused so those settings are created with it.
            if (m_program == null)
                m_program = new ProgramItem();

            // Set name of Program to Resource Name
            m_program.Name = Name;

            // Need to create Program Item Here
            m_program.Create(ProductGuid);

            // Validate references for program item.
            this.References[CommandLineReferenceHint].Clear();
            // The program is created before base.OnCreate so that its Guid exists when the
            // reference is recorded.
            this.References[CommandLineReferenceHint].Add(m_program.Guid, CommandLineReferenceHint, ItemReferenceType.DependentChild);

            // The resource itself is created last, after its program and reference are in place.
            base.OnCreate();
        }

        /// <summary>
        /// Set by OnImport and read by Save: true when a standalone import already carried a
        /// program reference, in which case Save does not rename or resave the program.
        /// </summary>
        private bool bHasItemReferenceOnImport;

        protected override void OnImport(XmlNode itemNode)
        {
            // Only a standalone import, one not inside an Import or ConflictCopy scope, is checked
            // here; inside those scopes the flag and program are left unchanged.
            if (!SerializationContext.IsScope(SerializationScope.Import, SerializationScope.ConflictCopy))
            {
                // Reset first so a value from an earlier import cannot carry over.
                bHasItemReferenceOnImport = false;

                // import standalone item
                try
                {
                    // check itemReferences tag for CommandLine
                    XmlNodeList itemReferences = itemNode.SelectNodes("itemReferences/itemReference");

                    // Looks for any itemReference whose hint attribute equals the command-line
                    // hint, ignoring case; the first match ends the search.
                    foreach (XmlNode itemReferenceNode in itemReferences)
                    {
                        // An itemReference without a hint attribute is skipped.
                        XmlAttribute hit = itemReferenceNode.Attributes["hint"];

                        if (hit != null)
                        {
                            if (string.Compare(hit.Value, CommandLineReferenceHint, true) == 0)
                            {
                                bHasItemReferenceOnImport = true;
                                break;
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // Any failure while reading the XML counts as no reference found, so a new
                    // program is created below.
                    bHasItemReferenceOnImport = false;
                }

                // Without an imported reference, a program is created here as in OnCreate, so the
                // item still has a program reference for unmarshaling.
                if (!bHasItemReferenceOnImport)
                {
                    // Items must return an item reference for unmarshaling. 
                    // We'll just go ahead and create a program item if not found.
                    // Set name of Program to Resource Name
                    if (m_program == null)
                        m_program = new ProgramItem();

                    m_program.Name = Name;

                    // Need to create Program Item Here
                    m_program.Create(ProductGuid);

                    // Validate references for program item.
                    this.References[CommandLineReferenceHint].Clear();
                    this.References[CommandLineReferenceHint].Add(m_program.Guid, CommandLineReferenceHint, ItemReferenceType.DependentChild);
                }
            }

            // The base import runs after the program reference has been set up.
            base.OnImport(itemNode);
        }

        protected override void OnLoad()
        {
            // The base load comes first because it fills References, which is read next.
            base.OnLoad();

            // Support empty commandlines
            if (References[CommandLineReferenceHint].Count != 0)
            {
                // Only the first reference under the hint is used, loaded with NoCache; when there
                // is none, m_program stays the constructor's unsaved program so the delegating
                // properties still have an object.
                Guid programGuid = References.GetFirst(CommandLineReferenceHint).ChildItemGuid;

                if (CanModify())
                {
                    m_program = (ProgramItem)Item.GetItem(programGuid, ItemLoadFlags.NoCache);
                }
                else
                {
                    m_program = (ProgramItem)Item.GetItem(programGuid, ItemLoadFlags.NoCache);
                }
            }
        }

        protected override void OnFromXml(XmlNode itemNode)
        {
            try
            {
                // Base fields are read first; any exception below is logged by the catch and not
                // rethrown, so later fields keep their earlier values.
                base.OnFromXml(itemNode);

                // The field is set directly rather than through the SoftwareInstallationFile
                // setter, so no resource lookup runs; the type is read from sifType at the end
                // instead.
                m_guidSoftwareInstallationFile = XmlUtils.GetXmlNodeGuid(itemNode, "softwareInstallationFile", Guid.Empty);
                // Installation options are read from their own child node into the existing
                // options instance.
                m_softwareInstallationOptions.FromXml(itemNode.SelectSingleNode("softwareInstallationOptions"));

                XmlElement xmlElem;
                
                xmlElem = (XmlElement)itemNode.SelectSingleNode("isDefault");

                // In 6.1, IsDefault was output as "IsDefault" rather than "isDefault"
                // This is because the comparison below was made with name = "IsDefault".
                // Using XmlTextWriter.WriteStartElement was usually putting out "isDefault",
                // but when there was a "." anywhere in the element, it escaped it and put
                // out just "IsDefault". We are now changing this to fix the serialization
                // issues we had, which was causing this inconsistency.
				// We need to read old export file however
                if (xmlElem == null)
                {
                    xmlElem = (XmlElement)itemNode.SelectSingleNode("IsDefault");
                }

                if (xmlElem != null &&
                  xmlElem.HasAttribute("value"))
                {
                    // Boolean.Parse accepts the "True" or "False" text that OnToXml writes; any
                    // other text throws and ends the read.
                    IsDefault = Boolean.Parse(xmlElem.GetAttribute("value"));
                }

                // check RequiresPackage node
                xmlElem = (XmlElement)itemNode.SelectSingleNode("requiresPackage");
                // retain support for old export file
                if (xmlElem == null)
                {
                    // The capitalized name is read only when the lowercase element is missing.
                    xmlElem = (XmlElement)itemNode.SelectSingleNode("RequiresPackage");
                }

                if (xmlElem != null &&
                  xmlElem.HasAttribute("value"))
                {
                    // Missing element or attribute leaves RequiresPackage unchanged.
                    RequiresPackage = Boolean.Parse(xmlElem.GetAttribute("value"));
                }

                // check CommandLineType node
                xmlElem = (XmlElement)itemNode.SelectSingleNode("commandLineType");
                // retain support for old export file
                if (xmlElem == null)
                {
                    // As with the other elements, the capitalized form is the fallback.
                    xmlElem = (XmlElement)itemNode.SelectSingleNode("CommandLineType");
                }

                if (xmlElem != null &&
                  xmlElem.HasAttribute("guid"))
                {
                    // A value that is not a Guid makes the constructor throw, which stops the
                    // remaining reads.
                    this.CommandLineType = new Guid(xmlElem.GetAttribute("guid"));
                }

                // check programGuid node
                xmlElem = (XmlElement)itemNode.SelectSingleNode("programGuid");
                // retain support for old export file
                if (xmlElem == null)
                {
                    // OnToXml writes no programGuid element, so this is read only when the
                    // incoming XML carries one.
                    xmlElem = (XmlElement)itemNode.SelectSingleNode("ProgramGuid");
                }

                if (xmlElem != null &&
                  xmlElem.HasAttribute("guid"))
                {
                    // Goes through the ProgramGuid setter, which loads the program and replaces
                    // the program reference.
                    this.ProgramGuid = new Guid(xmlElem.GetAttribute("guid"));
                }

                // A missing sifType element gives Guid.Empty.
                this.SoftwareInstallationFileType =
                  new Guid(XmlUtils.GetXmlNodeText(itemNode, "sifType", Guid.Empty.ToString()));
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so import continues with whatever was read.
                Brareza.Diagnostics.Logging.EventLog.ReportException("OnFromXml failed", ex);
            }
        }

        protected override void OnToXml(XmlTextWriter xmlBuilder)
        {
            try
            {
                // The base fields are written first, in the same order OnFromXml reads them.
                base.OnToXml(xmlBuilder);

                // The installation file Guid is written as element text, matching the
                // softwareInstallationFile read in OnFromXml.
                xmlBuilder.WriteElementString("softwareInstallationFile", m_guidSoftwareInstallationFile.ToString());

                // The options write their own element under the name that OnFromXml selects.
                m_softwareInstallationOptions.ToXml(xmlBuilder, "softwareInstallationOptions");

                xmlBuilder.WriteStartElement("isDefault");
                // bool.ToString gives "True" or "False", which Boolean.Parse reads back.
                xmlBuilder.WriteAttributeString("value", this.IsDefault.ToString());
                xmlBuilder.WriteEndElement();

                // Write new RequiresPackage node
                xmlBuilder.WriteStartElement("requiresPackage");
                // Same attribute form as isDefault, so both are read the same way.
                xmlBuilder.WriteAttributeString("value", this.RequiresPackage.ToString());
                xmlBuilder.WriteEndElement();

                // Write new CommandLineType node
                xmlBuilder.WriteStartElement("commandLineType");
                // Guid.ToString uses the default hyphenated form, which new Guid(string) parses on
                // import.
                xmlBuilder.WriteAttributeString("guid", this.CommandLineType.ToString());
                xmlBuilder.WriteEndElement();

                // Written as element text, which OnFromXml reads back with GetXmlNodeText.
                xmlBuilder.WriteElementString("sifType", this.SoftwareInstallationFileType.ToString());
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so the writer may hold only part of this
                // item's elements.
                Brareza.Diagnostics.Logging.EventLog.ReportException("OnToXml failed", ex);
            }
        }

        public string MakeCultureSpecificNameString(System.Globalization.CultureInfo culture)
        {
            // The primary option is Install unless Uninstall or Upgrade is present; Uninstall wins
            // over Upgrade when both are present.
            Guid InstallType = Constants.SoftwareInstallationOptions.Install;
            // Example: options {Uninstall, X} give InstallType Uninstall and the remaining list
            // [X, Empty, Empty].
            if (this.SoftwareInstallationOptions.SoftwareInstallationOptionGuids.Contains(Constants.SoftwareInstallationOptions.Uninstall))
            {
                InstallType = Constants.SoftwareInstallationOptions.Uninstall;
            }
            else if (this.SoftwareInstallationOptions.SoftwareInstallationOptionGuids.Contains(Constants.SoftwareInstallationOptions.Upgrade))
            {
                InstallType = Constants.SoftwareInstallationOptions.Upgrade;
            }

            // Collects every option except the primary one; when Install is not in the set, all
            // options land here.
            GuidCollection guids = new GuidCollection();
            foreach (Guid g in this.SoftwareInstallationOptions.SoftwareInstallationOptionGuids)
            {
                if (g != InstallType)
                {
                    // Duplicate Guids in the option set would each be added.
                    guids.Add(g);
                }
            }

            // pad with empty guids to get 4 options
            while (guids.Count < 3)
                guids.Add(Guid.Empty);

            // With more than three other options the error is logged, but the call goes on and
            // only the first three are sent.
            if (guids.Count > 3)
            {
                Brareza.Diagnostics.Logging.EventLog.ReportError("Command line has more than 4 program options: " + this);
            }

            // The admin database context is disposed when the using block ends.
            AdminDatabaseContext _adb = DatabaseContext<AdminDatabaseContext>.GetContext();
            using (_adb)
            {
                // Calls the sppGenerateSoftwareProgramItemStrings stored procedure with the
                // primary option and three further options.
                SqlCommand cmd = (SqlCommand)_adb.CreateCommand("sppGenerateSoftwareProgramItemStrings");
                //create the SQL command to call the stored procedure
                cmd.CommandType = CommandType.StoredProcedure;
                // The command line's own Guid, not m_program's Guid, is sent as the program item
                // parameter.
                cmd.Parameters.AddWithValue("@ProgramItemGuid", Guid.ToString());
                cmd.Parameters.AddWithValue("@SoftwarePackageGuid", PackageGuid.ToString());
                // The culture is passed by name, for example "de".
                cmd.Parameters.AddWithValue("@Culture", culture.Name);
                cmd.Parameters.AddWithValue("@Option1", InstallType.ToString());
                cmd.Parameters.AddWithValue("@Option2", guids[0].ToString());
                cmd.Parameters.AddWithValue("@Option3", guids[1].ToString());
                cmd.Parameters.AddWithValue("@Option4", guids[2].ToString());

                // ExecuteScalar returns the first column of the first row, or null when there are
                // no rows; a DBNull value has empty text and so takes the fallback branch.
                object returnVal = cmd.ExecuteScalar();
                // A non-empty result is returned as is; otherwise a fixed literal string is
                // returned.
                if (returnVal != null && returnVal.ToString().Length > 0)
                    return returnVal.ToString();
                else
                    return "what the?";
            }
        }

        public void EnsureCultureSpecificStringsExist()
        {
            // A fixed list of six cultures is used; no other cultures are covered.
            ArrayList cultures = new ArrayList();
            cultures.Add(new CultureInfo("en"));
            cultures.Add(new CultureInfo("de"));
            cultures.Add(new CultureInfo("es"));
            cultures.Add(new CultureInfo("fr"));
            cultures.Add(new CultureInfo("ja"));
            cultures.Add(new CultureInfo("zh-CHS"));

            // Return values are discarded, so any lasting effect comes from the stored procedure
            // call alone, run once per culture.
            foreach (CultureInfo culture in cultures)
            {
                // Each call opens and disposes its own database context.
                MakeCultureSpecificNameString(culture);
            }
        }

        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Refactor to lower complexity")]
        public static void SetNameAndDescription(List<BrarezaString> lstItemsToAdd, string itemName)
        {
            // Loads the stored command-line string templates, one entry per string reference and
            // culture.
            List<BrarezaString> baseStrings = DataAccessLayer<SoftwareManagementFrameworkDAL>.Instance.sp_SMF_GetStringsByGuid(Constants.Guids.CommandLineStringsGuid);
            List<BrarezaString> strings = new List<BrarezaString>();

            // Every requested item is compared with every template, so a reference that exists in
            // several cultures adds one string per culture.
            foreach (BrarezaString s in lstItemsToAdd)
            {
                foreach (BrarezaString al in baseStrings)
                {
                    if (al.StringRef == s.StringRef)
                    {
                        string ss = al.String;
                        if (ss != null && ss.Length > 0)
                        {
                            try
                            {
                                // Example: a template "Install {0}" with itemName "Foo" becomes
                                // "Install Foo"; when formatting throws, the text is kept
                                // unformatted.
                                ss = string.Format(ss, itemName);
                            }
                            catch { }
                        }
                        // The match on "name" is case-sensitive; a reference containing both
                        // "name" and "hidden" adds both a name and a description string.
                        if (s.StringRef.Contains("name"))
                        {
                            strings.Add(new BrarezaString(s.BaseGuid, "item.name", al.CultureInfo, ss));
                        }
                        if (s.StringRef.Contains("hidden"))
                        {
                            // Strings whose reference contains "hidden" become the item's
                            // description.
                            strings.Add(new BrarezaString(s.BaseGuid, "item.description", al.CultureInfo, ss));
                        }
                    }
                }
            }

            // StringManager2 is called only when at least one template matched.
            if (strings.Count > 0)
            {
                StringManager2.SetStrings(strings);
            }
        }

        /// <summary>
        /// Create new resource SoftwareCommandLine by given parameters
        /// </summary>
        /// <param name="Name">Name</param>
        /// <param name="Description">Description</param>
        /// <param name="Type">Command Line Type</param>
        /// <param name="bDefault">Is Default</param>
        /// <returns>Return new resource</returns>
        public static SoftwareCommandLine CreateCommandLine(string Name, string Description,
          Guid Type, bool bDefault)
        {
            // Properties are set before Create so that OnCreate names the new program after the
            // command line.
            SoftwareCommandLine newCommandLine = new SoftwareCommandLine();

            newCommandLine.Name = Name;
            newCommandLine.Description = Description;
            newCommandLine.CommandLineType = Type;
            newCommandLine.IsDefault = bDefault;

            // Create runs OnCreate, which creates the program item and its reference before the
            // resource.
            newCommandLine.Create(Constants.Guids.Product);

            return newCommandLine;
        }

        /// <summary>
        /// Validate the user-entered success / reboot codes.
        /// </summary>
        /// <param name="returnCodes"></param>
        /// <returns></returns>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification="Validation can get complex, but not too complex.")]
        public static string ValidateReturnCodes(string returnCodes)
        {
            // Accepts a single integer or a range, each side optionally negative and padded with
            // spaces: "10", "-5", " 2553 - 5999 ", "-5--1".
            Regex regEx = new Regex(@"^\s*-?\d+\s*(-\s*-?\d+\s*)?$");
            StringBuilder sb = new StringBuilder();

            // Null or empty input returns the empty string.
            if (String.IsNullOrEmpty(returnCodes))
            {
                return String.Empty;
            }

            // split return codes by the delimiters , and ;
            char[] separators = new[] { ',', ';' };
            // Example: "10, 2553-5999;" splits into "10", " 2553-5999" and "", and the empty token
            // is skipped.
            string[] tokens = returnCodes.Trim().Split(separators);

            foreach (string token in tokens)
            {
                if (token.Length > 0)
                {
                    // validate token format
                    if (!regEx.IsMatch(token))
                    {
                        // Any token that does not fit the pattern fails the whole string with the
                        // token quoted in the message.
                        throw new BrireRenException(String.Format("The element \"{0}\" is not valid. Elements must be either \"x\" or \"x-y\", for example; \"10\", \"55\", \"2553-5999\"", token));
                    }

                    bool hasFrom = false;
                    bool rangeProcessed = false;
                    int from = 0;
                    int to = Int32.MaxValue;
                    // A minus sign also splits the token, so "-5--1" gives ["", "5", "", "1"], and
                    // the empty parts mark negative signs.
                    string[] rangeTokens = token.Split('-');

                    // A single value without a dash passes on the pattern check alone and is not
                    // parsed as a number.
                    if (rangeTokens.Length > 1)
                    {
                        for (int n = 0; n < rangeTokens.Length; n++)
                        {
                            string rangeVal = (string)rangeTokens.GetValue(n);
                            try
                            {
                                rangeVal = rangeVal.Trim();
                                // Empty parts come from minus signs; they are skipped here and
                                // only used to negate the next part.
                                if (rangeVal.Length == 0)
                                {
                                    continue;
                                }

                                if (rangeProcessed)
                                {
                                    // we should have processed the range already
                                    throw new BrireRenException(String.Format("The element \"{0}\" is not valid. Elements must be either \"x\" or \"x-y\", for example; \"10\", \"55\", \"2553-5999\"", token));
                                }

                                // Each non-empty part is parsed and then negated when the part
                                // just before it is empty.
                                int iRangeValue = 0;
                                string prevRangeValue = null;
                                if (n > 0)
                                {
                                    prevRangeValue = (string)rangeTokens.GetValue(n - 1);
                                    prevRangeValue = prevRangeValue.Trim();
                                }

                                // A value outside the Int32 range throws here, and the catch turns
                                // that into the same format error.
                                iRangeValue = Int32.Parse(rangeVal);

                                if (prevRangeValue != null &&
                                  prevRangeValue.Length == 0)
                                {
                                    // Traced for "-5--1": part "5" follows "" and becomes -5
                                    // (from), and part "1" follows "" and becomes -1 (to).
                                    iRangeValue *= -1;
                                }

                                if (!hasFrom)
                                {
                                    // we have the first item in our range
                                    from = iRangeValue;
                                    // The first number becomes the range start; to stays
                                    // Int32.MaxValue until a second number is read.
                                    hasFrom = true;
                                }
                                else
                                {
                                    // we have the second item in our range
                                    to = iRangeValue;
                                    // After the second number, any further number in the token is
                                    // rejected.
                                    rangeProcessed = true;
                                }
                            }
                            catch (Exception)
                            {
                                // Every error inside the range loop, including the ones thrown
                                // above, is rethrown as the format error for the token.
                                throw new BrireRenException(String.Format("The element \"{0}\" is not valid. Elements must be either \"x\" or \"x-y\", for example; \"10\", \"55\", \"2553-5999\"", token));
                            }
                        }
                    }

                    // Example: "5-3" throws here, while "3-5" and "-5" (from -5, to
                    // Int32.MaxValue) pass.
                    if (rangeTokens.Length > 1 && to < from)
                    {
                        throw new BrireRenException(String.Format("The range \"{0}\" does not have the lowest number first", token));
                    }

                    // Valid tokens are trimmed and joined with ", ", so "10;2553-5999" comes back
                    // as "10, 2553-5999".
                    if (sb.Length <= 0)
                    {
                        sb.Append(token.Trim());
                    }
                    else
                    {
                        sb.AppendFormat(", {0}", token.Trim());
                    }
                }
            }

            return sb.ToString();
        }
        #region members
        /// <summary>
        /// Backs IsDefault; OnSave may set it to false when the parent already has a default of the
        /// same type.
        /// </summary>
        private bool m_bIsDefault;

        private bool m_bRequiresPackage;

        /// <summary>
        /// The wrapped program that every IProgram property reads and writes; the constructor sets
        /// it, and the lifecycle hooks or ProgramGuid replace it.
        /// </summary>
        private ProgramItem m_program;

        /// <summary>
        /// Hint that keys the command line's reference to its program in References and in imported
        /// itemReference nodes.
        /// </summary>
        private static string CommandLineReferenceHint = "commandlinecontainsprogram";
        /// <summary>
        /// Backs SoftwareInstallationFile; Guid.Empty means no installation file is set.
        /// </summary>
        private Guid m_guidSoftwareInstallationFile = Guid.Empty;

        private SoftwareInstallationOptions m_softwareInstallationOptions =
          new SoftwareInstallationOptions();

        /// <summary>
        /// Backs the obsolete RebootCodes and always holds the output of ValidateReturnCodes.
        /// </summary>
        private string m_strRebootCodes = String.Empty;

        /// <summary>
        /// New command lines start with the Custom type.
        /// </summary>
        private Guid m_gCommandLineType = Constants.CommandLineTypes.Custom;

        private Guid m_gSIFType = Guid.Empty;

        /// <summary>
        /// Explicit operator for ProgramItem IProgram
        /// </summary>
        /// <param name="cmd"></param>
        /// <returns></returns>
        [SuppressMessage("Microsoft.Usage", "CA2225:OperatorOverloadsHaveNamedAlternates")]
        public static explicit operator ProgramItem(SoftwareCommandLine cmd)
        {
            // Loads the program by ProgramGuid with this command line's load flags through
            // Item.GetItem rather than returning m_program.
            return Item.GetItem<ProgramItem>(cmd.ProgramGuid, cmd.ItemLoadFlags);
        }
        #endregion

        public SoftwareCommandLine()
        {
            // The resource type is fixed at construction, before any create, load or import.
            this.ResourceTypeGuid = Brareza.SoftwareManagement.Constants.ResourceTypes.SoftwareCommandLine;

            // Create placeholder program for UI
            m_program = new ProgramItem();
        }

        /// <summary>
        /// Reports the item as cacheable, although the loads in this class pass NoCache.
        /// </summary>
        public override bool IsCacheable
        {
            get
            {
                return true;
            }
        }

        #region ISoftwareProgram Members

        Guid ISoftwareProgram.SoftwareInstallationFileGuid
        {
            get
            {
                throw new BrireRenException("The method or operation is not implemented.");
            }
            set
            {
                throw new BrireRenException("The method or operation is not implemented.");
            }
        }

        SoftwareInstallationOptions ISoftwareProgram.SoftwareInstallationOptions
        {
            get
            {
                throw new BrireRenException("The method or operation is not implemented.");
            }
            set
            {
                throw new BrireRenException("The method or operation is not implemented.");
            }
        }

        #endregion

        #region IProgram Members

        /// <summary>
        /// Each IProgram property below reads or writes the wrapped program, so a change is stored
        /// only when Save saves that program, which it skips when the program cannot be modified or
        /// came with an imported reference.
        /// </summary>
        public ActionAfterRun ActionAfterRun
        {
            get
            {
                return m_program.ActionAfterRun;
            }
            set
            {
                m_program.ActionAfterRun = value;
            }
        }

        public bool AllowAnyPlatform
        {
            get
            {
                return m_program.AllowAnyPlatform;
            }
            set
            {
                m_program.AllowAnyPlatform = value;
            }
        }

        public string CommandLine
        {
            get
            {
                return m_program.CommandLine;
            }
            set
            {
                m_program.CommandLine = value;
            }
        }

        public int Duration
        {
            get
            {
                return m_program.Duration;
            }
            set
            {
                m_program.Duration = value;
            }
        }

        public ExecutionContext ExecutionContext
        {
            get
            {
                return m_program.ExecutionContext;
            }
            set
            {
                m_program.ExecutionContext = value;
            }
        }

        public bool ForceRestart
        {
            get
            {
                return m_program.ForceRestart;
            }
            set
            {
                m_program.ForceRestart = value;
            }
        }

        public bool IsInteractive
        {
            get
            {
                return m_program.IsInteractive;
            }
            set
            {
                m_program.IsInteractive = value;
            }
        }

        public int MaximumRestartDeferal
        {
            get
            {
                return m_program.MaximumRestartDeferal;
            }
            set
            {
                m_program.MaximumRestartDeferal = value;
            }
        }

        public int MinimumConnectionSpeed
        {
            get
            {
                return m_program.MinimumConnectionSpeed;
            }
            set
            {
                m_program.MinimumConnectionSpeed = value;
            }
        }

        /// <summary>
        /// Read-only, taken straight from the program.
        /// </summary>
        public int OriginatorID
        {
            get
            {
                return m_program.OriginatorID;
            }
        }

        public string OriginatorType
        {
            get
            {
                return m_program.OriginatorType;
            }
        }

        /// <summary>
        /// The package is a child association of the command line; the setter also copies it to the
        /// program.
        /// </summary>
        public Guid PackageGuid
        {
            get
            {
                try
                {
                    return Data.ChildResourceAssociations[Brareza.SoftwareManagement.Constants.ResourceAssociations.CommandLineRequiresPackage].SingletonResource;
                }
                catch (Exception e)
                {
                    // A failed association read is logged with the association Guid and then
                    // rethrown.
                    Helpers.LogSecurityError(e, Constants.ResourceAssociations.CommandLineRequiresPackage);
                    throw;
                }
            }
            set
            {
                // The association and the program's PackageGuid are both updated, so the two stay
                // equal when set through this property.
                Data.ChildResourceAssociations[Brareza.SoftwareManagement.Constants.ResourceAssociations.CommandLineRequiresPackage].SingletonResource = value;
                m_program.PackageGuid = value;
            }
        }

        public RunRestriction ProgramCanRun
        {
            get
            {
                return m_program.ProgramCanRun;
            }
            set
            {
                m_program.ProgramCanRun = value;
            }
        }

        public bool RunOnceForEachLoggedOnUser
        {
            get
            {
                return m_program.RunOnceForEachLoggedOnUser;
            }
            set
            {
                m_program.RunOnceForEachLoggedOnUser = value;
            }
        }

        public int Size
        {
            get
            {
                return m_program.Size;
            }
            set
            {
                m_program.Size = value;
            }
        }

        public StartWindow StartWindow
        {
            get
            {
                return m_program.StartWindow;
            }
            set
            {
                m_program.StartWindow = value;
            }
        }

        public string SuccessCodes
        {
            get
            {
                return m_program.SuccessCodes;
            }
            set
            {
                m_program.SuccessCodes = value;
            }
        }

        public string FailureCodes
        {
            get
            {
                return m_program.FailureCodes;
            }
            set
            {
                m_program.FailureCodes = value;
            }
        }

        /// <summary>
        /// Returns the program's collection itself, so callers change it through the program.
        /// </summary>
        public IntCollection SupportedPlatforms
        {
            get
            {
                return m_program.SupportedPlatforms;
            }
        }

        public int TerminateAfter
        {
            get
            {
                return m_program.TerminateAfter;
            }
            set
            {
                m_program.TerminateAfter = value;
            }
        }

        public string UserDomain
        {
            get
            {
                return m_program.UserDomain;
            }
            set
            {
                m_program.UserDomain = value;
            }
        }

        public string UserName
        {
            get
            {
                return m_program.UserName;
            }
            set
            {
                m_program.UserName = value;
            }
        }

        public string UserPassword
        {
            get
            {
                return m_program.UserPassword;
            }
            set
            {
                m_program.UserPassword = value;
            }
        }

        public string WorkingDirectory
        {
            get
            {
                return m_program.WorkingDirectory;
            }
            set
            {
                m_program.WorkingDirectory = value;
            }
        }

        #endregion

        public override GuidCollection GetDependentItems()
        {
            // Starts from the base dependents and may add the program.
            GuidCollection guids = base.GetDependentItems();

            // ProgramGuid reads m_program.Guid. The program is added as a dependent only when there
            // is one and its Guid is not empty.
            if (m_program != null && !ProgramGuid.Equals(Guid.Empty))
            {
                EventLog.ReportVerbose(
                    String.Format("Adding Dependent Program Item {0} for Command Line {1}", ProgramGuid, Name),
                    System.Reflection.MethodBase.GetCurrentMethod().Name);

                // Adding the program as a dependent makes it travel with the command line wherever
                // dependent items are collected.
                guids.Add(ProgramGuid);
            }

            return guids;
        }

        protected override string OnGetTreeNodeImage(TreeNodeImage treeNodeImage)
        {
            // The same image path is returned for every requested image kind.
            return "/Brareza/images7/commandlinetype20.gif";
        }

        protected override bool DefaultRestrictsItemReferenceDeletion
        {
            get
            {
                // By default, references to command lines restrict deletion of the referenced
                // item.
                return true;
            }
        }

        public override void Delete()
        {
            // An unmodifiable program is reloaded with NoCache so it can be changed; a missing
            // one is skipped.
            if (m_program != null &&
              !m_program.CanModify())
            {
                // When the Guid does not resolve to a ProgramItem, the cast gives null and the
                // program steps are skipped.
                m_program = Item.GetItem(ProgramGuid, ItemLoadFlags.NoCache) as ProgramItem;
            }

            if (m_program != null &&
              m_program.IsCreated)
            {
                // The program's deletion restriction is cleared and saved before the command line
                // itself is deleted.
                m_program.RestrictsItemReferenceDeletion = false;
                m_program.Save();
            }

            // The resource is deleted last, after the program has been updated.
            base.Delete();
        }
    }
}
