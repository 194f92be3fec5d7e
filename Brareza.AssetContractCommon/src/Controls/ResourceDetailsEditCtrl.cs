/*
 * Builds an edit form for one resource item, or for a new item of a given resource type, as a tree
 * of child edit controls: one per data class and one per forward or reverse association type that
 * an edit filter selects and security allows. CreateControlHierarchy runs from CreateChildControls
 * or DataBind and does three things: it fixes the edit state from the item and type guids, fills
 * three keyed control collections through CreateControlsFromEditFilter, and links the controls to
 * each other. DataBind also pushes stored values or defaults into the controls and data-binds each
 * one. Identity and settings fall back to query-string values and are round-tripped through view
 * state, and LoadViewState rebuilds the controls at its end. SaveChanges validates, creates the
 * item when none exists, and writes data classes, then forward and reverse associations, then the
 * item itself inside one database context before committing.
 */
namespace Brareza.AssetContractCommon.Controls {
    using System;
    using System.Data;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Web.UI.HtmlControls;
    using System.ComponentModel;
    using System.Text;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Data.SqlClient;
    using System.Runtime.InteropServices;
    using System.Resources;
    using System.Runtime.CompilerServices;

    using Brareza.NS.ItemManagement;
    using Brareza.AssetContractCommon.EditFilters;
    using Brareza.AssetContractCommon.Controls.EditControls;
    using Brareza.AssetContractCommon.Controls.EditControls.AssociationControls;
    using Brareza.AssetContractCommon.Controls.EditControls.AttributeControls;
    using Brareza.Resource;
    using Brareza.NS;
    using Brareza.NS.ResourceManagement;
    using Brareza.WebControls;
    using Brareza.AssetContractCommon.Utilities;
    using Brareza.NS.ContextManagement;
    using Brareza.NS.Security;
    using Brareza.NS.Exceptions;
    using Brareza.NS.Logging;
    using Brareza.NS.UI.Controls;
    using Brareza.DataSource;
    using Brareza.Common;
    using Brareza.AssetContractCommon.DataAccessLayer;
    using Brareza.NS.DataAccessLayer;
    using Brareza.NS.Utilities;

    [DefaultProperty("Text"), ToolboxData("<{0}:ResourceDetailsEditCtrl runat=server></{0}:ResourceDetailsEditor>"), GuidAttribute("4E4799EE-0C6B-4bb5-8425-F076285CDB49")]
    public class ResourceDetailsEditCtrl : WebControl {
        [GuidAttribute("F3988CFB-0E47-43e5-BEAC-C9BC540EF384")]
        protected class ResourceDetailsEditCtrlStrings : Brareza.NS.Utilities.BrarezaResourceManager {
            public ResourceDetailsEditCtrlStrings() : base(typeof(ResourceDetailsEditCtrl)) { }

            public string ERRMSG_NO_READ_ACCESS { get { return GetString("pageStringLocalization1.ls.errmsg_no_read_access"); } }

            public string ERRMSG_NO_WRITE_ACCESS { get { return GetString("pageStringLocalization1.ls.errmsg_no_write_access"); } }

            public string ERRMSG_RESASSOC_TOO_FEW { get { return GetString("pageStringLocalization1.ls.errmsg_resassoc_too_few"); } }

            public string ERRMSG_RESASSOC_TOO_MANY { get { return GetString("pageStringLocalization1.ls.errmsg_resassoc_too_many"); } }

            public string ERRMSG_DATABIND_FAILED_RA { get { return GetString("pageStringLocalization1.ls.errmsg_databind_failed_ra"); } }

            public string TXTSTR_LOADING_SUMMARY { get { return GetString("pageStringLocalization1.ls.txtstr_loading_summary"); } }
        }

        /// <summary>
        /// Used both through the typed properties and through raw GetString keys elsewhere in the
        /// class, and OnPreRender renders its strings into page script.
        /// </summary>
        protected ResourceDetailsEditCtrlStrings resMgr = new ResourceDetailsEditCtrlStrings();

        /// <summary>
        /// Base type for exceptions this control raises; SaveChanges wraps its failures in the
        /// derived save exception.
        /// </summary>
        public class RDEditCtrlException : BrireRenException {
            public RDEditCtrlException() { }
        }

        /// <summary>
        /// Carries whatever exception SaveChanges caught; the base is built with no arguments, so
        /// the caught exception is reachable only through the protected m_ex and not as
        /// InnerException.
        /// </summary>
        public class RDEditCtrlSaveException : RDEditCtrlException {
            protected Exception m_ex;
            public RDEditCtrlSaveException(Exception ex) {
                this.m_ex = ex;
            }
            /// <summary>
            /// Reports the caught exception's message unchanged, so callers can show the underlying
            /// validation or cardinality text directly.
            /// </summary>
            public override string Message {
                get {
                    return m_ex.Message;
                }
            }
        }

        /// <summary>
        /// Guid, kept as a string, of the data class whose table stores one row per data class with
        /// DataClassGuid and PresentationState columns; it is parsed on every use, and presentation
        /// state is read or written only when the resource type lists this data class.
        /// </summary>
        private string DATACLASS_PRESENTATION_DC = "a2e62920-44b6-4500-82e3-43a113e73428";
        /// <summary>
        /// Maps each created data class control's Name to its Guid; it is filled in
        /// CreateControlForDataClass and emitted as page script in OnPreRender.
        /// </summary>
        private DataClassKeyLookup dataClassKeyLookup = new DataClassKeyLookup();

        private Guid m_ResourceTypeGuid = Guid.Empty;
        private ArrayList notSelectedMandatoryControls = new ArrayList();
        private Guid m_ResourceItemGuid = Guid.Empty;
        /// <summary>
        /// Product used for new items when neither the query string nor a setter supplies one;
        /// SaveChanges passes it to Resource.CreateItem.
        /// </summary>
        private Guid m_ProductGuid = new Guid("{E81A4114-5D09-45DC-97F6-4B06F08C9AB0}");
        private Guid m_FolderGuid = Guid.Empty;

        private string m_summaryUrl = string.Empty;
        /// <summary>
        /// Defaults keyed by name; GetDefaultsItem fills it from the query string plus any defaults
        /// item, data class controls receive a copy, and association controls receive the
        /// collection itself.
        /// </summary>
        private NameValueCollection m_defaultValues = new NameValueCollection();

        /// <summary>
        /// When true, a non-null filter lists the only data classes or association types that get
        /// controls; when false, it lists the ones to leave out.
        /// </summary>
        private bool m_dataClassFilterInclusive = true;
        private bool m_associationFilterInclusive = true;

        /// <summary>
        /// View-state keys written by SaveViewState and read back by LoadViewState; renaming one
        /// makes a postback of an already rendered page miss the value and fail its cast.
        /// </summary>
        private const string RESOURCE_TYPE_GUID_VIEW_STATE = "ResourceEditCtrl.ResourceTypeGuid";
        private const string RESOURCE_ITEM_GUID_VIEW_STATE = "ResourceEditCtrl.ResourceItemGuid";
        private const string PRODUCT_GUID_VIEW_STATE = "ResourceEditCtrl.ProductGuid";
        private const string FOLDER_GUID_VIEW_STATE = "ResourceEditCtrl.FolderGuid";
        private const string READ_ONLY_VIEW_STATE = "ResourceEditCtrl.ReadOnly";
        private const string SUMMARY_URL_VIEW_STATE = "ResourceEditCtrl.SummaryUrl";
        private const string DEFAULT_VALUES_VIEW_STATE = "ResourceEditCtrl.DefaultValues";
        private const string SELECTED_EDIT_VIEW_VIEW_STATE = "ResourceDetailsEditCtrl.SelectedEditView";
        private const string DATACLASS_FILTER_VIEW_STATE = "ResourceEditCtrl.DataClassFilterViewState";
        private const string DATACLASS_FILTER_INCLUSIVE_VIEW_STATE = "ResourceEditCtrl.DataClassFilterInclusiveViewState";
        private const string ASSOCIATION_FILTER_VIEW_STATE = "ResourceEditCtrl.AssociationFilterViewState";
        private const string ASSOCIATION_FILTER_INCLUSIVE_VIEW_STATE = "ResourceEditCtrl.AssociationFilterInclusiveViewState";

        protected const string TABNAME_GENERAL = "General";
        protected const string TABNAME_SUMMARY = "Summary";
        protected const string TABNAME_ASSOCIATIONS = "Associations";
        protected const string TXTSTR_INITIAL_VALUE = "Initial Value";

        /// <summary>
        /// UnBound until CreateControlHierarchy or the ResourceItemGuid setter decides; EditMode
        /// when an item guid is known, CreateMode when only a type guid is known or the item guid
        /// is set to empty.
        /// </summary>
        public enum EditState { UnBound, CreateMode, EditMode };

        /// <summary>
        /// Resolved lazily and cached once it is non-empty: the "resourcetypeguid" query value
        /// comes first, otherwise the type of the loaded ResourceItem when an item guid exists. A
        /// malformed query value makes the Guid constructor throw FormatException.
        /// </summary>
        public Guid ResourceTypeGuid {
            get {
                if (m_ResourceTypeGuid == Guid.Empty && Page.Request.QueryString["resourcetypeguid"] != null) {
                    m_ResourceTypeGuid = new Guid(Page.Request.QueryString["resourcetypeguid"]);
                } else if (m_ResourceTypeGuid == Guid.Empty && this.ResourceItemGuid != Guid.Empty) {
                    m_ResourceTypeGuid = ResourceItem.ResourceTypeGuid;
                }
                return m_ResourceTypeGuid;
            }
            // Also reloads the type item at once, so HasReadAccess, HasWriteAccess and
            // CreateControlHierarchy see the new type without another lookup.
            set {
                m_ResourceTypeGuid = value;
                m_ResourceTypeItem = Item.GetItem(value) as ResourceTypeItem;
            }
        }

        /// <summary>
        /// The "itemguid" query value is read only outside CreateMode, so a create page that still
        /// carries an itemguid does not bind to that existing item.
        /// </summary>
        public Guid ResourceItemGuid {
            get {
                if (m_ResourceItemGuid == Guid.Empty) {
			        if (this.m_editState == EditState.EditMode || this.m_editState == EditState.UnBound) {
				        if (Page.Request.QueryString["itemguid"] != null) {
					        m_ResourceItemGuid = new Guid(Page.Request.QueryString["itemguid"]);
				        }
                    }
                }
                return m_ResourceItemGuid;
            }
            // Setting Guid.Empty switches to CreateMode; any other value reloads the item with
            // NoCache, reading the guid back through the getter, which now returns the value just
            // stored.
            set {
                m_ResourceItemGuid = value;
                if (value == Guid.Empty) {
                    m_editState = EditState.CreateMode;
                } else {
                    m_ResourceItem = Item.GetItem(this.ResourceItemGuid, ItemLoadFlags.NoCache) as ResourceItem;
                }
            }
        }

        /// <summary>
        /// Per-user setting; a missing setting or any stored value that is not a boxed Guid yields
        /// Guid.Empty.
        /// </summary>
        public static Guid LastResourceTypeCreatedByUser {
            get {
                object o = UserSettings.LoadSettings("LastResourceTypeCreatedByUser");
                if (!(o is Guid)) {
                    return Guid.Empty;
                } else {
                    return (Guid)o;
                }
            }
            set {
                UserSettings.SaveSettings("LastResourceTypeCreatedByUser", value);
            }
        }

        /// <summary>
        /// Unlike FolderGuid, the "productguid" query value overrides the stored value on every
        /// read, including after a setter call or a view-state restore.
        /// </summary>
        public Guid ProductGuid {
            get {
                if (Page.Request.QueryString["productguid"] != null) {
                    m_ProductGuid = new Guid(Page.Request.QueryString["productguid"]);
                }
                return m_ProductGuid;
            }
            set {
                m_ProductGuid = value;
            }
        }

        /// <summary>
        /// The "folderGuid" query value is used only while no folder is stored; SaveChanges moves a
        /// newly created item into this folder.
        /// </summary>
        public Guid FolderGuid {
            get {
                if (m_FolderGuid == Guid.Empty && Page.Request.QueryString["folderGuid"] != null) {
                    m_FolderGuid = new Guid(Page.Request.QueryString["folderGuid"]);
                }
                return m_FolderGuid;
            }
            set {
                m_FolderGuid = value;
            }
        }

        private bool m_readOnly = false;
        /// <summary>
        /// While the stored flag is false, read-only is derived from access: read allowed but write
        /// denied gives true. With no read access at all it gives false, because the expression
        /// requires HasReadAccess.
        /// </summary>
        public bool ReadOnly {
            get {
                if (m_readOnly == false) {
                    return HasReadAccess && !HasWriteAccess;
                } else {
                    return m_readOnly;
                }
            }
            // The assigned value is not read; any assignment latches the stored flag to true, and
            // only LoadViewState writes the field directly.
            set {
                m_readOnly = true;
            }
        }

        /// <summary>
        /// Item-level checks apply only when an item is loaded, so in create mode only the type
        /// matters. The type must resolve and be readable; a missing type means no access.
        /// </summary>
        public bool HasReadAccess {
            get {
                if (ResourceItem != null) {
                    if (!ResourceItem.CanRead() || (ResourceItem.ItemAttributes & ItemAttributes.ReadAccessDenied) != 0) {
                        return false;
                    }
                }
                if (ResourceTypeItem == null || !ResourceTypeItem.CanRead()) {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Item-level checks use CanModify and WriteAccessDenied. The type-level check is the same
        /// CanRead test as HasReadAccess, so in create mode with a readable type both are true and
        /// ReadOnly comes out false.
        /// </summary>
        public bool HasWriteAccess {
            get {
                if (ResourceItem != null) {
                    if (!ResourceItem.CanModify() || (ResourceItem.ItemAttributes & ItemAttributes.WriteAccessDenied) != 0) {
                        return false;
                    }
                }
                if (ResourceTypeItem == null || !ResourceTypeItem.CanRead()) {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Resolution order: the stored value, then the first "SummaryUrl" query value, then the
        /// item's summary page URL. A null result is turned into an empty string, so callers never
        /// receive null.
        /// </summary>
        public string SummaryURL {
            get {
                if (string.IsNullOrEmpty(m_summaryUrl) && Page.Request.QueryString["SummaryUrl"] != null) {
                    string[] queryStringSummaryUrl = Page.Request.QueryString.GetValues("SummaryUrl");
                    if(queryStringSummaryUrl != null &&  queryStringSummaryUrl.Length > 0) {
                        m_summaryUrl = queryStringSummaryUrl[0];
                    }
                }
                if (string.IsNullOrEmpty(m_summaryUrl) && ResourceItem != null) {
                    m_summaryUrl = ResourceItem.GetSummaryPageUrl(null);
                }
                if (m_summaryUrl == null) {
                    m_summaryUrl = string.Empty;
                }
                return m_summaryUrl;
            }
            set {
                m_summaryUrl = value;
            }
        }

        public NameValueCollection DefaultValues {
            get {
                return m_defaultValues;
            }
            set {
                m_defaultValues = value;
            }
        }

        private EditFilter m_selectedEditView = null;
        /// <summary>
        /// Null means CreateControlsFromEditFilter uses the type's show-all filter; a non-null
        /// filter is serialized to XML for view state and rebuilt in LoadViewState.
        /// </summary>
        public EditFilter SelectedEditFilter {
            get {
                return m_selectedEditView;
            }
            set {
                m_selectedEditView = value;
            }
        }

        private EditState m_editState = EditState.UnBound;

        public virtual EditState CurrentEditState {
            get {
                return m_editState;
            }
            set {
                m_editState = value;
            }
        }

        private ResourceItem m_ResourceItem;
        private ResourceTypeItem m_ResourceTypeItem;

        /// <summary>
        /// Loaded lazily from ResourceTypeGuid; null when that guid is empty or the loaded item is
        /// not a ResourceTypeItem.
        /// </summary>
        public ResourceTypeItem ResourceTypeItem {
            get {
                if (m_ResourceTypeItem == null && this.ResourceTypeGuid != Guid.Empty) {
                    m_ResourceTypeItem = Item.GetItem(this.ResourceTypeGuid) as ResourceTypeItem;
                }
                return m_ResourceTypeItem;
            }
        }

        /// <summary>
        /// Loaded with NoCache so the form edits current data; null in create mode, which many
        /// members use to tell create from edit.
        /// </summary>
        public ResourceItem ResourceItem {
            get {
                if (m_ResourceItem == null && this.ResourceItemGuid != Guid.Empty) {
                    m_ResourceItem = Item.GetItem(this.ResourceItemGuid, ItemLoadFlags.NoCache) as ResourceItem;
                }
                return m_ResourceItem;
            }
        }

        Common.GuidCollection m_dataClassFilter = null;
        /// <summary>
        /// Null disables this filter. Example: a filter holding data class D with
        /// DataClassFilterInclusive true gives a control only to D; with false, every data class
        /// except D gets one.
        /// </summary>
        public Common.GuidCollection DataClassFilter {
            get {
                return m_dataClassFilter;
            }
            set {
                m_dataClassFilter = value;
            }
        }

        public bool DataClassFilterInclusive {
            get {
                return m_dataClassFilterInclusive;
            }
            set {
                m_dataClassFilterInclusive = value;
            }
        }

        Common.GuidCollection m_associationFilter = null;
        /// <summary>
        /// Null disables this filter. With AssociationFilterInclusive true only the listed
        /// association types get controls; with false, the listed ones are skipped.
        /// CanEditAssociationType applies it.
        /// </summary>
        public Common.GuidCollection AssociationFilter {
            get {
                return m_associationFilter;
            }
            set {
                m_associationFilter = value;
            }
        }

        public bool AssociationFilterInclusive {
            get {
                return m_associationFilterInclusive;
            }
            set {
                m_associationFilterInclusive = value;
            }
        }

        /// <summary>
        /// Its delegates as they stand when each association control is created are attached to
        /// that control's Change event; handlers added after the controls exist are not forwarded.
        /// </summary>
        public event EventHandler Association_Change;

        /// <summary>
        /// Every created edit control is added under attributeControls; PagePlaceHolder is added
        /// first and left empty here.
        /// </summary>
        protected Panel attributeControls;
        protected Panel PagePlaceHolder;
        /// <summary>
        /// Keyed by association type Guid for forward and reverse controls, and by data class Guid
        /// for data class controls; SaveChanges iterates them to write values back.
        /// </summary>
        protected AssociationTypeEditControlCollection m_associationTypeCtrls;
        protected AssociationTypeEditControlCollection m_revassociationTypeCtrls;
        protected DataClassEditControlCollection m_dataClassCtrls;

        public virtual void SaveChanges() {
            SaveChanges(null);
        }

        /// <summary>
        /// Calls EnsureChildControls so the control collections exist. The two precondition checks
        /// throw BrireRenException before the try block, so they reach the caller unwrapped.
        /// </summary>
        public virtual void SaveChanges(string newName) {
            EnsureChildControls();
            if (ResourceTypeItem == null) {
                throw new BrireRenException("Resource Type Item not set");
            }
            if (ResourceItem == null && ProductGuid == Guid.Empty) {
                throw new BrireRenException("Product Guid not set");
            }

            // Every failure from here on, including validation, permission and cardinality errors,
            // is rethrown as RDEditCtrlSaveException.
            try {
                ValidataDataClasses();
                // Commit is reached only after all writes succeed; an exception leaves the using
                // block without calling Commit.
                using (DatabaseContext dbCtx = DatabaseContext.GetContext(true)) {
                    ResourceItem resourceItem = ResourceItem;
                    bool bCreated = false;

                    // With no loaded item the user must be allowed to create this type; the new
                    // item gets a fresh Guid under ProductGuid.
                    if (ResourceItem == null) {
                        this.ValidateResourceTypeSecurity(this.ResourceTypeItem);
                        resourceItem = Resource.CreateItem(this.ProductGuid, ResourceTypeItem.Guid, Guid.NewGuid()) as ResourceItem;
                        bCreated = true;
                    }

                    if (ResourceTypeItem.AutoGeneratedName) {
                        //Display name will be AutoGenerated
                        resourceItem.Name = resourceItem.GenerateName();
                    } else if (newName != null && resourceItem.Name != newName) {
                        //Use the new name if it's there.
                        resourceItem.Name = newName;
                    }

                    // Data classes are written before associations, and both before the item's own
                    // Save; the reverse pass may issue a direct SQL delete through the same
                    // context.
                    SaveDataClasses(resourceItem, dbCtx);
                    SaveAssociations(m_associationTypeCtrls, resourceItem, dbCtx);
                    SaveAssociations(m_revassociationTypeCtrls, resourceItem, dbCtx);
                    resourceItem.Save();
                    // A failure moving a newly created item into FolderGuid is ignored, so the
                    // save still commits.
                    try {
                        if (bCreated && FolderGuid != Guid.Empty) {
                            resourceItem.MoveToFolder(FolderGuid);
                        }
                    } catch { }

                    // Scope collection assignment happens only in CreateMode, not on later saves
                    // of the same item.
                    if (CurrentEditState == ResourceDetailsEditCtrl.EditState.CreateMode) {
                        AssetResourceHelper.AssignNewResourceToScopeCollection(resourceItem);
                    }
                    dbCtx.Commit();
                    // After commit the item guid setter reloads the item with NoCache and the
                    // state becomes EditMode, so a second SaveChanges updates this item instead of
                    // creating another.
                    this.ResourceItemGuid = resourceItem.Guid;
                    m_editState = EditState.EditMode;
                }
            } catch (Exception e) {
                throw new RDEditCtrlSaveException(e);
            }
        }

        /// <summary>
        /// Scans the types the current user may create for the requested type's Guid; if none
        /// matches, throws ApplicationException with the localized message formatted with the type
        /// name.
        /// </summary>
        private void ValidateResourceTypeSecurity(ResourceTypeItem resourceTypeItem)
        {
            foreach(ResourceTypeItem rt in SecurityHelper.GetUserCreatableResourceTypes(true))
            {
                if(resourceTypeItem.Guid == rt.Guid)
                {
                    return;
                }
            }
                
            throw new ApplicationException(string.Format(resMgr.GetString("permissionException_Message"), resourceTypeItem.Name));
        }

        /// <summary>
        /// Only editable controls that implement the validation interface are checked; an exception
        /// from Validate stops SaveChanges before the database context is opened.
        /// </summary>
        protected virtual void ValidataDataClasses() {
            IDataClassEditControl dcCtrl;
            foreach(Guid guid in m_dataClassCtrls.Keys) {
                dcCtrl = m_dataClassCtrls[guid];
                if (!dcCtrl.ReadOnly && dcCtrl is IDataClassEditValidateCtrl) {
                    ((IDataClassEditValidateCtrl)dcCtrl).Validate();
                }
            }
        }

        /// <summary>
        /// For each editable data class control, binds it to the item, resolves the data class to
        /// find its table by DataTableName, and has the control write its values into that table.
        /// </summary>
        protected virtual void SaveDataClasses(ResourceItem item, DatabaseContext dbCtx) {

            foreach(Guid guid in m_dataClassCtrls.Keys) {
                IDataClassEditControl dcCtrl = m_dataClassCtrls[guid];

                if (dcCtrl.ReadOnly == false) {
                    dcCtrl.ResourceItem = item;

					DataClass dc = Item.GetItem(guid) as DataClass;
                    ResourceDataTable table = item.Data.Tables[dc.DataTableName];
                    dcCtrl.saveAttribValues(table);

                    // Presentation state is persisted only when the resource type includes the
                    // presentation data class and the control implements IPersistPresentation.
                    bool bPresentationDataClassEditAllowedForResourceType = this.ResourceTypeItem.DataClasses.Contains(new Guid(DATACLASS_PRESENTATION_DC));
                    IPersistPresentation persistPresentationInterface = dcCtrl as IPersistPresentation;

                    if (bPresentationDataClassEditAllowedForResourceType && persistPresentationInterface != null) {
                        ResourceDataTable presentationTable = item.Data.Tables[new Guid(DATACLASS_PRESENTATION_DC)];
                        bool bRecordFound = false;
 						// Performs an upsert: updates the first row whose DataClassGuid matches
 						// this data class, otherwise appends a new row, then saves the
 						// presentation table.
 						foreach (DataRow row in presentationTable.Rows) {
                            if (new Guid(row["DataClassGuid"].ToString()) == guid) {
                                row["PresentationState"] = persistPresentationInterface.GetPresentationState();
                                bRecordFound = true;
                                break;
                            }
                        }
                        if (!bRecordFound) {
                            DataRow row = presentationTable.NewRow();
                            row["DataClassGuid"] = guid;
                            row["PresentationState"] = persistPresentationInterface.GetPresentationState();
                            presentationTable.Rows.Add(row);
                        }
                        presentationTable.Save();
                    }
                }
            }
        }

        /// <summary>
        /// Replaces each editable association control's selection in the item's association data
        /// and enforces cardinality; the same routine handles both the forward and the reverse
        /// collection.
        /// </summary>
        protected virtual void SaveAssociations(AssociationTypeEditControlCollection associationTypeCtrls, ResourceItem tempItem, DatabaseContext dbCtx) {
            foreach(Guid guid in associationTypeCtrls.Keys) {
                bool bIsReverseAssoc = false;
                // Only controls implementing ISpecialisedReverseAssociationEditControl can report
                // themselves as reverse; any other control is saved as forward, whichever
                // collection holds it.
                ISpecialisedReverseAssociationEditControl specialisedReverseCtrl = associationTypeCtrls[guid] as ISpecialisedReverseAssociationEditControl;

                if (specialisedReverseCtrl != null) {
                    bIsReverseAssoc = specialisedReverseCtrl.IsReverseAssociation;
                }
                IAssociationTypeEditControl assocCtrl = associationTypeCtrls[guid];

                if (assocCtrl.ReadOnly == false) {
                    assocCtrl.ResourceItem = tempItem;
                    ResourceAssociationType resourceAssociationType = Item.GetItem(guid) as ResourceAssociationType;

                    ResourceData data = tempItem.Data as ResourceData;
                    ResourceAssociationsCollection col = null;

                    // Reverse selections live in the item's child associations, forward ones in
                    // its parent associations.
                    if (bIsReverseAssoc) {
                        col = data.ChildResourceAssociations;
                    } else {
                        col = data.ParentResourceAssociations;
                    }
                    Brareza.Resource.IResourceAssociations assoc = null;

                    // When the item has no entry for this type yet, one is loaded and added; for
                    // reverse types it is loaded a second time with the false flag before being
                    // added.
                    if (col.IndexOf(guid) == -1) {
                        ResourceAssociations newassoc = new ResourceAssociations();
                        newassoc.Load(resourceAssociationType, tempItem.Guid, true);

                        if (bIsReverseAssoc) {
                            newassoc.Load(resourceAssociationType, tempItem.Guid, false);
                        }
                        assoc = newassoc;
                        col.Add(assoc);
                    } else {
                        assoc = col[guid];
                    }
                    // The stored set is cleared and refilled from the control, skipping
                    // Guid.Empty, so deselected resources are removed.
                    Common.Collections.Generic.ISet<Guid> associations = assoc.Resources;
                    associations.Clear();

                    if (assocCtrl.AssociationsList != null) {
                        foreach(Guid g in assocCtrl.AssociationsList) {
                            if(!g.Equals(Guid.Empty)) {
                                associations.Add(g);
                            }
                        }
                    }

                    // Forward cardinality: for example, minimum 1 and maximum 3 rejects 0
                    // selections as too few and 4 as too many. A maximum of 0 or less skips the
                    // upper check.
                    if (!bIsReverseAssoc) {
                        if (associations.Count < resourceAssociationType.MinimumCardinality) {
                            throw new InvalidCardinalityException(
                                string.Format(resMgr.ERRMSG_RESASSOC_TOO_FEW, resourceAssociationType.Name, resourceAssociationType.MinimumCardinality));
                        }

                        if (resourceAssociationType.MaximumCardinality > 0 && associations.Count > resourceAssociationType.MaximumCardinality) {
                            throw new InvalidCardinalityException(
                                string.Format(resMgr.ERRMSG_RESASSOC_TOO_MANY, resourceAssociationType.Name, resourceAssociationType.MaximumCardinality));
                        }
                    } else {          
                        // Reverse checks run only when something is selected and the maximum is
                        // not -1.
                        int assocTypeMaxCard = resourceAssociationType.MaximumCardinality;

                        if (associations.Count > 0 && assocTypeMaxCard != -1) {
                            // With maximum 1, each selected parent may keep only this item as its
                            // child of this type, so rows linking those parents to any other child
                            // are deleted. Example: parents A and B give the IN list 'A','B',
                            // while the type and child guid go in as parameters.
                            if (assocTypeMaxCard == 1) {
                                // reverse edit control doesn't provide multi association edit support. 1 : 1
                                string guidListString = string.Empty;    // list of guids to keep
                                foreach(Guid g in associations) {
                                    guidListString += string.Format("'{0}',", g.ToString());
                                }
                               
                                // remove trailing comma.
                                guidListString = guidListString.TrimEnd(',');
                                string sqlDelete = string.Format(
                                        @"delete ResourceAssociation 
											where ResourceAssociationTypeGuid=@assocType and 
											ParentResourceGuid in ({0}) and ChildResourceGuid<>@childGuid",
                                        guidListString );

                                SqlCommand cmdDelete = dbCtx.CreateCommand(sqlDelete) as SqlCommand;
                                cmdDelete.Parameters.AddWithValue("@assocType", guid);
                                cmdDelete.Parameters.AddWithValue("@childGuid", tempItem.Guid);
                                cmdDelete.ExecuteNonQuery();
                            } else if (assocTypeMaxCard > 1) {
                                foreach(Guid g in associations) {
                                    ResourceItem associatedItem = Item.GetItem(g) as ResourceItem;
                                    var associatedItemName = associatedItem.Name;
                                    ResourceAssociationsCollection ra = associatedItem.Data.ParentResourceAssociations;

                                    if (ra != null && ra[resourceAssociationType.Guid] != null) {
                                        var associatedAssocChildGuids = ra[resourceAssociationType.Guid].Resources;

                                        if (associatedAssocChildGuids != null && associatedAssocChildGuids.Count > 0) {
                                            if (associatedAssocChildGuids.Contains(tempItem.Guid)) {
                                                associatedAssocChildGuids.Remove(tempItem.Guid);
                                            }

                                            if (associatedAssocChildGuids.Count >= assocTypeMaxCard) {
                                                throw new InvalidCardinalityException(
                                                    string.Format(resMgr.ERRMSG_RESASSOC_TOO_MANY, associatedItemName, resourceAssociationType.MaximumCardinality));
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    
        /// <summary>
        /// Null until CreateControlHierarchy has built the collections.
        /// </summary>
        public AssociationTypeEditControlCollection AssociationTypeControls {
            get {
                return m_associationTypeCtrls;
            }
        }

        public AssociationTypeEditControlCollection ReverseAssociationTypeControls {
            get {
                return m_revassociationTypeCtrls;
            }
        }

        public DataClassEditControlCollection DataClassControls {
            get {
                return m_dataClassCtrls;
            }
        }

        /// <summary>
        /// Rebuilds the whole tree; EnsureChildControls reaches this from SaveChanges and
        /// LoadViewState.
        /// </summary>
        protected override void CreateChildControls() {
            Controls.Clear();
            base.CreateChildControls();
            CreateControlHierarchy();
            ChildControlsCreated = true;
        }

        protected override void OnInit(EventArgs e) {
            base.OnInit(e);
        }

        /// <summary>
        /// Adds PagePlaceHolder before attributeControls, so edit controls render after the
        /// placeholder.
        /// </summary>
        private void PopulateInitialControls() {
            PagePlaceHolder = new Panel();
            PagePlaceHolder.ID = "PagePlaceHolder";
            attributeControls = new Panel();
            attributeControls.ID = "attributeControls";
            this.Controls.Add(PagePlaceHolder);
            this.Controls.Add(attributeControls);
        }

        /// <summary>
        /// An item guid takes precedence over a type guid when choosing the state; with neither,
        /// the state stays as it was. Reading ResourceItemGuid here may pull "itemguid" from the
        /// query string while the state is still UnBound.
        /// </summary>
        private void CreateControlHierarchy() {
            PopulateInitialControls();

            if (this.ResourceItemGuid != Guid.Empty) {
                m_editState = EditState.EditMode;
            } else if (this.ResourceTypeGuid != Guid.Empty) {
                m_editState = EditState.CreateMode;
            }

            // Collections and controls are created only for a resolvable type; dependencies are
            // wired after every control exists, so each one sees the complete collections.
            if (this.ResourceTypeItem != null) {
                m_dataClassCtrls = new DataClassEditControlCollection();
                m_associationTypeCtrls = new AssociationTypeEditControlCollection();
                m_revassociationTypeCtrls = new AssociationTypeEditControlCollection();
                CreateControlsFromEditFilter();
                UpdateControlDependenciesList();
            }
        }

        /// <summary>
        /// Fetches the type's data classes that have not-null columns through the data access layer
        /// and adds them to the mandatory entries.
        /// </summary>
        public void GetMandatoryDataclasses(Dictionary<EntryKey, string> mandatoryEntries) {
            List<MandatoryDataClassRow> dataClassRows = DataAccessLayer<ResourceDetailsEditCtrlDAL>.Instance.spCMDB_GetResourceTypeDataClassWithNotNullColumns(this.ResourceTypeGuid);            
            ConvertDataClassRowsToEntries(dataClassRows, mandatoryEntries);
        }

        /// <summary>
        /// Only forward association types of editable kind are considered;
        /// CheckMandatoryAssociation is called with isforward set to true.
        /// </summary>
        public void GetMandatoryAssociations(Dictionary<EntryKey, string> mandatoryEntries)
        {
            ItemCollection a = ResourceAssociationType.GetResourceAssociationTypes(this.ResourceTypeGuid, true);
            foreach (Item item in a)
            {
                if (item is EditableResourceAssociationType)
                {
                    CheckMandatoryAssociation(item, mandatoryEntries, true);
                }
            }
        }

        /// <summary>
        /// Forward types count as mandatory when MinimumCardinality is exactly 1, reverse types
        /// when MaximumCardinality is exactly 1, so a forward minimum of 2 is not added. The label
        /// is Name for forward and ReverseDisplayName for reverse; an existing key keeps its first
        /// label. The cast throws if the item is not an EditableResourceAssociationType.
        /// </summary>
        public void CheckMandatoryAssociation(Item item, Dictionary<EntryKey, string> mandatoryEntries, bool isforward)
        {
            EditableResourceAssociationType associationItem = (EditableResourceAssociationType)item;
            bool mandatory = false;
            if (isforward && associationItem.MinimumCardinality == 1)
            {
                mandatory = true;
            }
            else if (!isforward && associationItem.MaximumCardinality == 1)
            {
                mandatory = true;
            }

            if (mandatory)
            {
                EditFilter.Entry.DataType entryDataType = isforward ? EditFilter.Entry.DataType.ForwardAssociation : EditFilter.Entry.DataType.ReverseAssociation;
                
                EntryKey entryKey = new EntryKey(associationItem.Guid, entryDataType);
                
                string assocName = isforward ? associationItem.Name : associationItem.ReverseDisplayName;
                if (!mandatoryEntries.ContainsKey(entryKey))
                {
                    mandatoryEntries.Add(entryKey, assocName);
                }
            }
        }

        /// <summary>
        /// Each row's data class is loaded and cast to DataClass; missing data classes and
        /// multi-row ones are skipped, and a key already present keeps its first name.
        /// </summary>
        public void ConvertDataClassRowsToEntries(List<MandatoryDataClassRow> dataRows, Dictionary<EntryKey, string> mandatoryEntries)
        {
            if (dataRows.Count > 0)
            {

                foreach (MandatoryDataClassRow row in dataRows)
                {
                    DataClass dataClassItem = (DataClass)Item.GetItem(row.dataclassguid);
                    if (dataClassItem != null)
                    {
                        var entryKey = new EntryKey(row.dataclassguid, EditFilter.Entry.DataType.DataClass);
                        if (!mandatoryEntries.ContainsKey(entryKey) && !(dataClassItem.MultiRow))
                        {
                            mandatoryEntries.Add(entryKey, row.Name);
                        }
                    }                   
                }
            }
        }

        /// <summary>
        /// A null filter means the show-all filter, with controls created in entry-name order.
        /// Mandatory entries are gathered only for a chosen filter in CreateMode, so required
        /// fields missing from that filter still get controls.
        /// </summary>
        protected virtual void CreateControlsFromEditFilter() {
            EditFilter editFilter = this.SelectedEditFilter;
            bool showAll = false;
            if (editFilter == null) {
                editFilter = EditFilterFactory.GetShowAllFilter(ResourceTypeItem);
                showAll = true;
            }       

            Dictionary<EntryKey, string> mandatoryEntries = new Dictionary<EntryKey, string>(new EntryKeyEqualityComparer());
            if (!showAll && (CurrentEditState == EditState.CreateMode))
            {
                GetMandatoryDataclasses(mandatoryEntries);
                GetMandatoryAssociations(mandatoryEntries);
            }

            var filteredViewItems = this.GetItemsFilteredForSecurityAndType(editFilter, mandatoryEntries);
            		
            // Both stay null in create mode, so association controls then start from DefaultValues
            // instead of stored selections.
            ResourceAssociationsCollection forwardAssociationsCollections = null;
            ResourceAssociationsCollection reverseAssociationsCollections = null;
            if (this.ResourceItem != null) {
                forwardAssociationsCollections = this.ResourceItem.Data.ParentResourceAssociations;
                reverseAssociationsCollections = this.ResourceItem.Data.ChildResourceAssociations;
            }

            bool supportsDataClassPresentationTable = this.ResourceTypeItem.DataClasses.Contains(new Guid(DATACLASS_PRESENTATION_DC));

            SortedDictionary<string, EditFilter.Entry> spd = new SortedDictionary<string, EditFilter.Entry>();

            // Entries are sorted by name; when two entries share a name, Add throws
            // ArgumentException, which is swallowed, so only the first of them gets a control.
            if (showAll) {
                Dictionary<EditFilter.Entry, IItem>.KeyCollection keys = filteredViewItems.Keys;
                foreach(EditFilter.Entry entry in keys) {
                    try {
                        spd.Add(entry.Name, entry);
                    } catch (ArgumentException) {
                    }
                }
                EditFilter.Entry localEntry;
                foreach(String s in spd.Keys) {
                    localEntry = spd[s];
                    this.CreateAppropriateControl(localEntry, filteredViewItems, forwardAssociationsCollections, reverseAssociationsCollections, supportsDataClassPresentationTable);
                }
            } else {
                foreach(EditFilter.Entry localEntry in filteredViewItems.Keys) {
                    this.CreateAppropriateControl(localEntry, filteredViewItems, forwardAssociationsCollections, reverseAssociationsCollections, supportsDataClassPresentationTable);
                }
            }
        }

        /// <summary>
        /// Keeps filter entries whose Guid belongs to the type's data classes, forward association
        /// types or reverse association types, matched by entry kind. Items load with
        /// IgnoreSecurity because permission checks happen later in CreateControlForDataClass and
        /// CanEditAssociationType. Duplicates are dropped by EntryEqualityComparer.
        /// </summary>
        public Dictionary<EditFilter.Entry, IItem> GetItemsFilteredForSecurityAndType(EditFilter editFilter, Dictionary<EntryKey, string> mandatoryEntries) {
            Dictionary<EditFilter.Entry, IItem> itemsToReturn = new Dictionary<EditFilter.Entry, IItem>(editFilter.Count, new EditFilter.EntryEqualityComparer());
            
            Common.GuidCollection validResourceFields = this.ResourceTypeItem.DataClasses;
            Common.GuidCollection validForwardAssociations = new Common.GuidCollection(ResourceAssociationType.GetAssociationTypesForResourceType(this.ResourceTypeGuid, true, true));
            Common.GuidCollection validReverseAssociations = new Common.GuidCollection(ResourceAssociationType.GetAssociationTypesForResourceType(this.ResourceTypeGuid, true, false));

            bool allowEntry;

            foreach (EditFilter.Entry entry in editFilter) {
                allowEntry = false;
                switch (entry.Type) {
                    case EditFilter.Entry.DataType.DataClass:
                        allowEntry = (validResourceFields.Contains(entry.ItemGuid));
                        break;
                    case EditFilter.Entry.DataType.ForwardAssociation:
                        allowEntry = (validForwardAssociations.Contains(entry.ItemGuid));
                        break;
                    case EditFilter.Entry.DataType.ReverseAssociation:
                        allowEntry = validReverseAssociations.Contains(entry.ItemGuid);
                        break;
                }

                if (allowEntry) {
                    IItem iItem = Item.GetItem(entry.ItemGuid, ItemLoadFlags.IgnoreSecurity);
                    if(iItem != null && !itemsToReturn.ContainsKey(entry)) {
                        itemsToReturn.Add(entry, iItem);
                    }
                }
            }

            // Mandatory entries are added after the filter's own entries, under their mandatory
            // names, unless an equal entry exists or the item fails to load; they are not checked
            // against the valid-type lists.
            foreach (EntryKey entryKey in mandatoryEntries.Keys)
            {               
                var entry = new EditFilter.Entry(entryKey.EntryGuid, mandatoryEntries[entryKey], entryKey.DataType);
                if (!itemsToReturn.ContainsKey(entry))
                {
                    IItem iItem = null;
                    if (entry.ItemGuid != Guid.Empty)
                    {
                        iItem = Item.GetItem(entry.ItemGuid, ItemLoadFlags.IgnoreSecurity);
                    }
                    if (iItem != null) {
                        itemsToReturn.Add(entry,iItem);
                    }
                }
            }
            
            return itemsToReturn;
        }

        /// <summary>
        /// Dispatches by entry kind; the cast of the loaded item must match, and the created
        /// control is returned, or null when it is rejected.
        /// </summary>
        protected Control CreateAppropriateControl(EditFilter.Entry editView, Dictionary<EditFilter.Entry, IItem> filteredViewItems, ResourceAssociationsCollection forwardAssociationsCollections, ResourceAssociationsCollection reverseAssociationsCollections, bool bDataClassPresentationSupported) {
            switch (editView.Type) {
                case EditFilter.Entry.DataType.ForwardAssociation:
                    return this.CreateAnAssociationControl((ResourceAssociationType)filteredViewItems[editView], false, forwardAssociationsCollections) as Control;
                case EditFilter.Entry.DataType.ReverseAssociation:
                    return this.CreateAnAssociationControl((ResourceAssociationType)filteredViewItems[editView], true, reverseAssociationsCollections) as Control;
                case EditFilter.Entry.DataType.DataClass:
                    return this.CreateControlForDataClass((ResourceDataClass)filteredViewItems[editView], bDataClassPresentationSupported) as Control;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Returns null when the data class filter excludes the data class, when the type hides it
        /// for editing, when it is not user editable, when the user lacks read permission, or when
        /// read access is denied.
        /// </summary>
        protected virtual IDataClassEditControl CreateControlForDataClass(ResourceDataClass dcItem, bool bDataClassPresentationSupported) {

            Guid dcGuid = dcItem.Guid;

            if (DataClassFilter != null) {
                bool bInCollection = DataClassFilter.Contains(dcGuid);
                if ((bInCollection && !DataClassFilterInclusive) ||
                    (!bInCollection && DataClassFilterInclusive)) {
                    return null;
                }
            }          
            
            
            if (this.ResourceTypeItem.Presentation.DataClassesHiddenForEdit.Contains(dcGuid)) {
                return null;
            }

            if (dcItem == null || !dcItem.UserEditable) {
				return null;
			}
		
			if (!dcItem.CheckPermission(SecurityPermissionConstant.DataClassRead)) {
				return null;
			}
		
			if ((dcItem.ItemAttributes & ItemAttributes.ReadAccessDenied) != 0) {
				return null;
			}
			
            try {                
                bool specifiedDataClassIsReadOnly = !dcItem.CheckPermission(SecurityPermissionConstant.DataClassWrite);

                Guid controlGuid = Guid.Empty;
                DataClassPresentation dcpres = dcItem.GetDataClassPresentation(null);
                if(dcpres != null) {
                    controlGuid = dcpres.EditControlClassGuid;
                }

                // Control class choice: the presentation's edit control class when set, otherwise
                // the multi-row or single-row data class control.
                Guid editControlType;
                if (controlGuid != Guid.Empty) {
                    editControlType = controlGuid;
                } else if (dcItem.MultiRow) {                
                    editControlType = typeof(MultiRowDataClassControl).GUID;
                } else {                 
                    editControlType = typeof(SingleRowDataClassControl).GUID;
                }

                IDataClassEditControl ctrl = null;
                try {
                    ctrl = (IDataClassEditControl)ClassActivator.CreateInstance(editControlType);
                    // A data class that is not an EditableResourceDataClass returns its control
                    // unconfigured, without adding it to the page or the collection; a creation
                    // failure is logged and yields null.
                    if(dcItem.GetType() == typeof(EditableResourceDataClass) || dcItem.GetType().IsSubclassOf(typeof(EditableResourceDataClass))) {
                        ctrl.ResourceDataClass = (EditableResourceDataClass)dcItem;
                    } else {
                        return ctrl;
                    }
                } catch (Exception ex) {
                    EventLog.ReportError("Failed to create control for dataclass. " + ex.Message);
                }

                if (ctrl == null) {
                    return ctrl;
                }

                ctrl.ResourceItem = this.ResourceItem;
                // Read-only when the user lacks write permission on the data class or the whole
                // form is read-only.
                ctrl.ReadOnly = (specifiedDataClassIsReadOnly || this.ReadOnly);
                                
                IPersistPresentation persistPresentationInterface = ctrl as IPersistPresentation;
				// Restores the saved presentation state from the first matching row of the
				// presentation table, and only for an existing item.
				if (bDataClassPresentationSupported && persistPresentationInterface != null && this.ResourceItem != null) {
                    ResourceDataTable presentationTable = this.ResourceItem.Data.Tables[new Guid(DATACLASS_PRESENTATION_DC)];
                    foreach (DataRow row in presentationTable.Rows) {
                        if (new Guid(row["DataClassGuid"].ToString()) == dcGuid) {
                            persistPresentationInterface.SetPresentationState(row["PresentationState"].ToString());
                            break;
                        }
                    }
                }
                this.dataClassKeyLookup[dcItem.Name] = dcItem.Guid;
                Control ctrl2 = ctrl as Control;
                // Example: a data class guid starting "1a2b3c4d" gives the ID "DataClass_1a2b3c4";
                // only the first seven characters are used.
                ctrl2.ID = "DataClass_" + dcItem.Guid.ToString().Substring(0, 7);
                this.attributeControls.Controls.Add(ctrl2);
                m_dataClassCtrls[dcItem.Guid] = ctrl;
                return ctrl;
            } catch (Exception baseException) {
                // Any configuration failure is rethrown naming the data class Guid and Name, with
                // the original exception kept as inner.
                throw new Exception(string.Format("createControlsForDataClasses Error: Guid={0}, Name={1}, OriginalError={2}", dcItem.Guid, dcItem.Name, baseException.Message), baseException);
            }
        }

        /// <summary>
        /// In edit mode each control receives its table of stored values; a failure is logged,
        /// shown as a warning when the page implements ICommandButtonStatusPage, and the loop moves
        /// on to the next control.
        /// </summary>
        protected virtual void SetDataClassValues() {
            ICommandButtonStatusPage statusPage = this.Page as ICommandButtonStatusPage;
            StatusPanelControl statusPanel = null;

            if (statusPage != null) {
                statusPanel = statusPage.GetCommandButtonStatusControl();
            }

            ItemCollection dataClasses = Item.GetItems(this.ResourceTypeItem.DataClasses, ItemLoadFlags.IgnoreSecurity);          

            foreach (DictionaryEntry de in m_dataClassCtrls) {
                ResourceDataClass dc = (ResourceDataClass)dataClasses[(Guid)de.Key];
                var ctrl = (IDataClassEditControl)de.Value;
                
                if (this.ResourceItem != null) {
                    try {
                        ctrl.AttribValues = this.ResourceItem.Data.Tables[dc.DataTableName];
                        continue;
                    } catch (DropdownListAttributeControl.ValNotInDropDownListException ex) {
                        if (statusPanel != null) {
                            statusPanel.AddMessage(string.Format("{0}: {1}", dc.Name, ex.Message, dc.Name), StatusType.Warning);
                        }
                        EventLog.ReportException("Attempt to set the value of a static list drop dropdown failed because desired value did not match staticlist options", ex);
                        continue;
                    } catch (DateTimeNullableCtrl.InvalidDateTimeRangeException ex) {
                        if (statusPanel != null) {
                            statusPanel.AddMessage(string.Format(this.resMgr.GetString("errmsg_InvalidDateTime"), dc.Name, ex.Message), StatusType.Warning);
                        }                        
                        EventLog.ReportException(string.Format("Data class '{0}' contains invalid date time value.", dc.InvariantName), ex);
                        continue;
                    } catch (Exception ex) {
                        if (statusPanel != null) {
                            statusPanel.AddMessage(string.Format(this.resMgr.GetString("errmsg_Exception"), dc.Name, ex.Message), StatusType.Warning);
                        }
                        EventLog.ReportException(string.Format("Data class '{0}' contains invalid data.", dc.InvariantName), ex);
                        continue;
                    }
                }

                NameValueCollection defaults = new NameValueCollection(this.m_defaultValues);

                ArrayList keyList = new ArrayList();
                foreach (string k in defaults.Keys) {
                    keyList.Add(k.ToLower());
                }

                DataClassPresentation pres = dc.GetDataClassPresentation(null);

                if (!this.ReadOnly && ctrl.ReadOnly == false && dc.MultiRow == false && dc.Attributes != null && pres != null) {
                    foreach (DataClassAttribute attr in dc.Attributes) {
                        DataClassColumnPresentation colPres = pres.GetDataClassColumnPresentation(attr.columnName);
                        // A supplied value wins over generation. Example: for data class Net and
                        // column Ip, the keys "net.ip", "<net guid>.ip" and "ip" are compared
                        // case-insensitively, and any match skips generation; empty generated
                        // values are not added.
                        if (colPres != null && colPres.AutoGenerate == true) {
                            //if a value is set in the query string skip it.
                            if (!keyList.Contains(string.Format("{0}.{1}", dc.Name, colPres.ColumnName).ToLower()) &&
                                !keyList.Contains(string.Format("{0}.{1}", dc.Guid, colPres.ColumnName).ToLower()) &&
                                !keyList.Contains(colPres.ColumnName.ToLower())) {
                                string strVal = colPres.GetAutoGenerateValue(this.ResourceTypeItem.Guid);
                                if (strVal != null && strVal != string.Empty) {
                                    defaults.Add(colPres.ColumnName, strVal);
                                }
                            }
                        }
                    }
                    ctrl.DefaultValues = defaults;
                }
            }
        }

        /// <summary>
        /// The association filter is checked first, then user editability, read permission and the
        /// read-denied attribute; any failure means no control for that type.
        /// </summary>
        private bool CanEditAssociationType(ResourceAssociationType assocType) {
            if (AssociationFilter != null) {
                bool bInCollection = AssociationFilter.Contains(assocType.Guid);
                if ((bInCollection && !AssociationFilterInclusive) ||
                    (!bInCollection && AssociationFilterInclusive)) {
                    return false;
                }
            }
			
            if(assocType == null || !assocType.IsUserEditable) {
				return false;
			}
		
			if (!assocType.CheckPermission(SecurityPermissionConstant.ResourceAssociationRead)) {
				return false;
			}
		
			if ((assocType.ItemAttributes & ItemAttributes.ReadAccessDenied) != 0) {
				return false;
			}

            return true;
        }

        /// <summary>
        /// Forward: an explicit edit control class wins, otherwise the generic control when the
        /// hierarchy flag is set together with either the data class guids flag or the association
        /// resource guids flag. Reverse uses only ReverseEditControlClassGuid. Guid.Empty means no
        /// control is created.
        /// </summary>
        public static Guid GetEditControlClassForAssociationsType(EditableResourceAssociationType assocTypeEdit, bool isReverse)
        {
            Guid result = Guid.Empty;
            if (!isReverse)
            {
                if (assocTypeEdit.EditControlClassGuid != Guid.Empty)
                {
                    result = assocTypeEdit.EditControlClassGuid;
                }
                else if ((assocTypeEdit.ItemAttributes & ItemAttributes.ResourcesSpecifiedInHierarchy) != 0 &&
                (assocTypeEdit.ItemAttributes & (ItemAttributes.ResourcesSpecifiedInDataClassGUIDs | ItemAttributes.ResourcesSpecifiedInAssociationResourceGUIDs)) != 0)
                {
                    result = typeof(GenericResourceAssociationEditControl).GUID;
                }
            }
            else if (assocTypeEdit.ReverseEditControlClassGuid != Guid.Empty)
            {
                result = assocTypeEdit.ReverseEditControlClassGuid;
            }
            return result;
        }

        /// <summary>
        /// Returns null for types that cannot be edited, types that are not editable association
        /// types, types with no edit control class, and controls that fail to create; the creation
        /// failure is logged.
        /// </summary>
        protected virtual IAssociationTypeEditControl CreateAnAssociationControl(ResourceAssociationType assocType, bool isReverse, ResourceAssociationsCollection associationsCollections) {
            if (!this.CanEditAssociationType(assocType)) return null;
            try {
                
                bool specifiedDataClassIsReadOnly = !assocType.CheckPermission(SecurityPermissionConstant.ResourceAssociationWrite);
                EditableResourceAssociationType assocTypeEdit = assocType as EditableResourceAssociationType;

                if(assocTypeEdit == null) {
                    return null;
                }

                Guid editControlType = GetEditControlClassForAssociationsType(assocTypeEdit, isReverse);

                IAssociationTypeEditControl ctrl = null;
                try {
                    if(editControlType != Guid.Empty) {
                        ctrl = (IAssociationTypeEditControl)ClassActivator.CreateInstance(editControlType);
                    }
                } catch (Exception ex) {
                    EventLog.ReportError("Failed to create association control. " + ex.Message);
                }

				if(ctrl == null) {
					return ctrl;
				}

                // Read-only when the user lacks association write permission or the whole form is
                // read-only.
                ctrl.ReadOnly = (specifiedDataClassIsReadOnly || this.ReadOnly);
                ctrl.ResourceItem = this.ResourceItem;
                ctrl.ResourceAssociationType = assocType;
                ctrl.Change += Association_Change;

                Control ctrl2 = ctrl as Control;
                ctrl2.ID = "Assoc_" + assocType.Guid.ToString().Substring(0, 7);

                // Reverse controls of the specialised kind are flagged as reverse and get "_rev"
                // appended, so forward and reverse controls for the same type do not share an ID.
                if (isReverse && ctrl2 is ISpecialisedReverseAssociationEditControl) {
                    ISpecialisedReverseAssociationEditControl specCtrl = ctrl2 as ISpecialisedReverseAssociationEditControl;
                    specCtrl.IsReverseAssociation = true;
                    ctrl2 = specCtrl as Control;
                    ctrl2.ID = ctrl2.ID + "_rev";
                }

                attributeControls.Controls.Add(ctrl2);

                if (!isReverse) {
                    m_associationTypeCtrls[assocType.Guid] = ctrl;
                } else {
                    m_revassociationTypeCtrls[assocType.Guid] = ctrl;
                }

                // An existing item's stored selection for this type is copied into a new
                // collection; otherwise the whole DefaultValues collection is handed over as
                // default associations.
                if (associationsCollections != null && ResourceItem != null && associationsCollections[assocType.Guid] != null) {
                    ctrl.AssociationsList = new Common.GuidCollection(associationsCollections[assocType.Guid].Resources);
                } else if (m_defaultValues != null) {
                    ctrl.DefaultAssociations = m_defaultValues;
                }

                return ctrl;
            } catch (Exception baseException) {
				// Any configuration failure is rethrown naming the type's Guid and name, with the
				// original exception kept as inner.
				throw new Exception(string.Format("createControlsForAssociationTypes Error: Guid={0}, Name={1}, OriginalError={2}", assocType.Guid, Item.GetName(assocType.Guid), baseException.Message), baseException);
			}
        }

        /// <summary>
        /// Throws when no resource type resolves; registers the name-to-Guid lookup script with the
        /// item guid, or Guid.Empty in create mode, and renders the localized strings under
        /// "ECR_LocStr".
        /// </summary>
        protected override void OnPreRender(EventArgs e) {
            if (this.ResourceTypeItem == null) {
                throw new BrireRenException("ResourceTypeItem not set");
            }

            this.dataClassKeyLookup.RegisterScript(this.Page, (this.ResourceItem != null) ? this.ResourceItem.Guid : Guid.Empty, this.ResourceTypeItem.Guid);

            EditControlHelper.JavaScriptRenderResourceStringsNVC(resMgr, this.Page, "ECR_LocStr");

            base.OnPreRender(e);
        }

        /// <summary>
        /// Gives every data class control and every forward association control references to the
        /// forward association and data class collections; reverse association controls are not
        /// updated here.
        /// </summary>
        private void UpdateControlDependenciesList() {
            if (m_dataClassCtrls != null) {
                foreach(IDataClassEditControl controlD in m_dataClassCtrls.Values) {
                    controlD.AssociationTypeEditControlCollection = this.m_associationTypeCtrls;
                    controlD.DataClassEditControlCollection = this.m_dataClassCtrls;
                }
            }
            if (m_associationTypeCtrls != null) {
                foreach(IAssociationTypeEditControl controlA in m_associationTypeCtrls.Values) {
                    controlA.AssociationTypeEditControlCollection = this.m_associationTypeCtrls;
                    controlA.DataClassEditControlCollection = this.m_dataClassCtrls;
                }
            }
        }

        /// <summary>
        /// Binds each control in turn; a failure is rethrown with the localized message formatted
        /// with that entry's Guid key, so the first failing control aborts the rest.
        /// </summary>
        protected virtual void BindControls(IDictionary controlDictionary) {
            if (controlDictionary == null) {
                return;
            }

            foreach (DictionaryEntry de in controlDictionary) {
                try {
                    Control ctrl = (Control)de.Value;
                    ctrl.DataBind();
                } catch (Exception ex) {
                    throw new BrireRenException(string.Format(resMgr.ERRMSG_DATABIND_FAILED_RA, (Guid)de.Key), ex);
                }
            }
        }

        /// <summary>
        /// Order: forward associations, reverse associations, then data classes; a null collection
        /// is skipped.
        /// </summary>
        protected virtual void BindAllControls() {
            this.BindControls(this.m_associationTypeCtrls);
            this.BindControls(this.m_revassociationTypeCtrls);
            this.BindControls(this.m_dataClassCtrls);
        }

        /// <summary>
        /// Raises DataBinding, then discards the existing children and their view state so the
        /// rebuilt controls do not pick up stale state. Values are set only when the type item was
        /// cached during the rebuild.
        /// </summary>
        public override void DataBind() {
            base.OnDataBinding(EventArgs.Empty);

            Controls.Clear();
            if (HasChildViewState) {
                ClearChildViewState();
            }

            if (!IsTrackingViewState) {
                TrackViewState();
            }
            CreateControlHierarchy();
            if (this.m_ResourceTypeItem != null) {
                SetDataClassValues();
            }
            BindAllControls();
            ChildControlsCreated = true;
        }

        /// <summary>
        /// Restores through property setters, so the ResourceTypeGuid setter reloads the type and
        /// the ResourceItemGuid setter picks the edit state or reloads the item. Value-type casts
        /// fail when a key is missing; SaveViewState writes all of them except the selected edit
        /// view.
        /// </summary>
        protected override void LoadViewState(object savedState) {
            base.LoadViewState(savedState);
            ProductGuid = (Guid)ViewState[PRODUCT_GUID_VIEW_STATE];
            FolderGuid = (Guid)ViewState[FOLDER_GUID_VIEW_STATE];
            ResourceTypeGuid = (Guid)ViewState[RESOURCE_TYPE_GUID_VIEW_STATE];
            ResourceItemGuid = (Guid)ViewState[RESOURCE_ITEM_GUID_VIEW_STATE];
            // Written directly, bypassing the ReadOnly setter that latches the flag.
            m_readOnly = (bool)ViewState[READ_ONLY_VIEW_STATE];
            DefaultValues = (NameValueCollection)ViewState[DEFAULT_VALUES_VIEW_STATE];
            SummaryURL = (string)ViewState[SUMMARY_URL_VIEW_STATE];
            DataClassFilter = (Common.GuidCollection)ViewState[DATACLASS_FILTER_VIEW_STATE];
            DataClassFilterInclusive = (bool)ViewState[DATACLASS_FILTER_INCLUSIVE_VIEW_STATE];
            AssociationFilter = (Common.GuidCollection)ViewState[ASSOCIATION_FILTER_VIEW_STATE];
            AssociationFilterInclusive = (bool)ViewState[ASSOCIATION_FILTER_INCLUSIVE_VIEW_STATE];
            string editView = (string)ViewState[SELECTED_EDIT_VIEW_VIEW_STATE];
            if (editView != null) {
                m_selectedEditView = new EditFilter(editView, true);
            }
            // Rebuilds the controls from the restored state now, so they exist before postback
            // data is loaded into them.
            EnsureChildControls();
        }

        /// <summary>
        /// Reads through the getters, so query-string fallbacks such as itemguid and SummaryUrl are
        /// captured; the values are written before base.SaveViewState serializes the ViewState bag.
        /// </summary>
        protected override object SaveViewState() {
            ViewState[PRODUCT_GUID_VIEW_STATE] = ProductGuid;
            ViewState[FOLDER_GUID_VIEW_STATE] = FolderGuid;
            ViewState[RESOURCE_TYPE_GUID_VIEW_STATE] = ResourceTypeGuid;
            ViewState[RESOURCE_ITEM_GUID_VIEW_STATE] = ResourceItemGuid;
            ViewState[READ_ONLY_VIEW_STATE] = m_readOnly;
            ViewState[DEFAULT_VALUES_VIEW_STATE] = DefaultValues;
            ViewState[SUMMARY_URL_VIEW_STATE] = SummaryURL;
            ViewState[DATACLASS_FILTER_VIEW_STATE] = DataClassFilter;
            ViewState[DATACLASS_FILTER_INCLUSIVE_VIEW_STATE] = DataClassFilterInclusive;
            ViewState[ASSOCIATION_FILTER_VIEW_STATE] = AssociationFilter;
            ViewState[ASSOCIATION_FILTER_INCLUSIVE_VIEW_STATE] = AssociationFilterInclusive;
            if (m_selectedEditView != null) {
                ViewState[SELECTED_EDIT_VIEW_VIEW_STATE] = m_selectedEditView.ToXmlString();
            }
            return base.SaveViewState();
        }

        /// <summary>
        /// Only the first "readonly" value counts; a non-empty value that is not true or false
        /// makes Boolean.Parse throw FormatException, and false leaves the flag unchanged.
        /// </summary>
        public void Parse(NameValueCollection properties) {
            string[] readOnly = properties.GetValues("readonly");
            if (readOnly != null && readOnly.Length > 0 && readOnly[0] != string.Empty) {
                if (Boolean.Parse(readOnly[0])) {
                    ReadOnly = true;
                }
            }
        }

        public void ParseDefaults(NameValueCollection properties) {
            string[] defaultItemID = properties.GetValues("defaultsItem");
            this.GetDefaultsItem(defaultItemID);
        }

        public void ParseDefaults() {
            string[] defaultItemID = Page.Request.QueryString.GetValues("defaultsItem");
            this.GetDefaultsItem(defaultItemID);
        }

        /// <summary>
        /// Starts from a copy of the entire query string, so every query parameter becomes a
        /// default key. Defaults from the item named by the first id are then appended only when
        /// the type is known, and a key present in both keeps both values.
        /// </summary>
        public void GetDefaultsItem(string[] defaultItemID) {
            NameValueCollection nvc = new NameValueCollection(Page.Request.QueryString);
            if (defaultItemID != null && defaultItemID.Length > 0 && ResourceTypeGuid != Guid.Empty) {
                IDefaultValues def = Item.GetItem(new Guid(defaultItemID[0]), ItemLoadFlags.Default) as IDefaultValues;
                if (def != null) {
                    nvc.Add(def.GetAllDefaults(ResourceTypeGuid));
                }
            }
            this.DefaultValues = nvc;
        }

        /// <summary>
        /// A missing or empty parameter gives Guid.Empty; a malformed one becomes a
        /// BrireRenException naming the parameter.
        /// </summary>
        protected Guid GetGuidFromCollection(string name, NameValueCollection nvc) {
            Guid vGuid = Guid.Empty;
            try {
                string[] vals = nvc.GetValues(name);
                if (vals != null && vals.Length > 0 && vals[0] != "") {
                    vGuid = new Guid(vals[0]);
                }
            } catch (FormatException) {
                string errMsg = string.Format("Invalid {0} param specified.", name);
                throw new BrireRenException(errMsg);
            }
            return vGuid;
        }

        /// <summary>
        /// Returns the "itemGuid" value unless mode is "create", compared case-insensitively, or
        /// the view type equals the create view type; in those cases it returns Guid.Empty.
        /// </summary>
        protected Guid GetItemGuidFromCollection(NameValueCollection nvc) {
            Guid vGuid = Guid.Empty;
            Guid itemGuid = GetGuidFromCollection("itemGuid", nvc);
            if (itemGuid != Guid.Empty) {
                string viewType = string.Empty;
                string[] vals = nvc.GetValues(ResourceViews.ViewType);
                if (vals != null && vals.Length > 0) {
                    viewType = vals[0];
                }
                string mode = string.Empty;
                string[] modeArr = nvc.GetValues("mode");
                if (modeArr != null && modeArr.Length > 0) {
                    mode = modeArr[0];
                }
                if (mode != null && mode.ToLower() == "create") {
                    vGuid = Guid.Empty;
                }
                else if (viewType != ResourceViews.ViewType_Create) {
                    vGuid = itemGuid;
                }
            }
            return vGuid;
        }

        /// <summary>
        /// Raised by SaveAssociations when cardinality rules fail; callers of SaveChanges receive
        /// it wrapped in RDEditCtrlSaveException.
        /// </summary>
        private class InvalidCardinalityException : BrireRenException {
            public InvalidCardinalityException(string message) : base(message) { }
        }

        /// <summary>
        /// Identifies a mandatory entry by Guid and entry kind, so a data class and an association
        /// type with the same Guid stay distinct; dictionaries compare it through
        /// EntryKeyEqualityComparer.
        /// </summary>
        public class EntryKey
        {
            EditFilter.Entry.DataType dataType;
            Guid entryGuid;
            public EntryKey(Guid g, EditFilter.Entry.DataType dt)
            {
                entryGuid = g;
                dataType = dt;
            }

            public EditFilter.Entry.DataType DataType
            {
                get { return dataType; }
                set { dataType = value; }
            }

            public Guid EntryGuid
            {
                get { return entryGuid; }
                set { entryGuid = value; }
            }
        }

        public class EntryKeyEqualityComparer : IEqualityComparer<EntryKey>
        {
            #region IEqualityComparer<EntryKey> Members

            /// <summary>
            /// Two keys are equal only when both the Guid and the entry kind match.
            /// </summary>
            public bool Equals(EntryKey x, EntryKey y)
            {
                return x.EntryGuid == y.EntryGuid && x.DataType == y.DataType;
            }

            public int GetHashCode(EntryKey obj)
            {
                return base.GetHashCode();
            }

            #endregion
        }
    }
}
