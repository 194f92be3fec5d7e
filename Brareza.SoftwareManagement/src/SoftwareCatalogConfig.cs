/*
 * Defines a management item that stores the default package server assignment for software catalog
 * packages, plus a type capturing that assignment's method, automatic flag and server or site
 * GUIDs. The assignment is lazily seeded from the template package, read statically from the
 * config item with the fixed GUID, and copied onto packages through SetDefaultPackageAssignment or
 * Set.
 */
using System;
using System.Collections;
using Brareza.Common;
using Brareza.NS;
using Brareza.NS.Exceptions;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.Security;
using Brareza.NS.StandardItems.SoftwareDelivery;
using Brareza.NS.UI.Controls;

namespace Brareza.SoftwareManagement {
    [System.Runtime.InteropServices.Guid("7FE535AC-CC3C-4B52-8F63-B36AC3530BD2")]
    public class SoftwareCatalogConfig : ManagementItem, IItemPresentation {

        public static readonly Guid TemplatePackageGuid = new Guid("{9892964B-C9D3-4AC5-B46C-2AE825F4E7E5}");
        public static readonly Guid SoftwareCatalogConfigItemGuid = new Guid("{17AD008A-6A9E-46FA-B719-F712999B17EB}");

        private SoftwareCatalogPackageAssignment _ass;
        /// <summary>
        /// The getter creates and caches an assignment copied from the template package on first
        /// read; the setter calls ThrowIfProtected before replacing it.
        /// </summary>
        public SoftwareCatalogPackageAssignment PackageAssignment {
            get { return _ass ?? ( _ass = new SoftwareCatalogPackageAssignment(TemplatePackageGuid)); }
            set {
                this.ThrowIfProtected();
                _ass = value;
            }
        }

        protected override string OnGetTreeNodeImage(TreeNodeImage treeNodeImage) {
            return "/Brareza/SoftwareManagement/images/softwarelibrarylocation20.gif";
        }

        protected override string OnGetBaseUrl( Hashtable args ) {
            return "/Brareza/SoftwareManagement/SoftwareCatalogConfigPage.aspx";
        }

        /// <summary>
        /// Falls back to the template package's assignment when the config item cannot be loaded.
        /// </summary>
        public static SoftwareCatalogPackageAssignment GetDefaultPackageAssignment() {
            var item = Item.GetItem<SoftwareCatalogConfig>(SoftwareCatalogConfigItemGuid);
            return item?.PackageAssignment ?? new SoftwareCatalogPackageAssignment(TemplatePackageGuid);
        }

        /// <summary>
        /// Applies the default through the three-argument overload and returns the same package for
        /// chaining; nothing is saved here.
        /// </summary>
        public static T SetDefaultPackageAssignment<T>(T package ) where T : PackageItem {
            var method = GetDefaultPackageAssignment();

            package.SetPackageServerAssignment(method.Method, method.AutoAssignment, method.ServerOrSiteGuids);
            
            return package;
        }
    }

    public class SoftwareCatalogPackageAssignment : IDisposable
    {
        public PkgSvrAssignmentType Method { get; private set; }
        public GuidCollection ServerOrSiteGuids { get; private set; }
        public bool AutoAssignment { get; private set; } = true;

        /// <summary>
        /// Copies the control's current selection; the GUIDs go into a new GuidCollection built
        /// from the control's SelectionGuids.
        /// </summary>
        public SoftwareCatalogPackageAssignment( PkgSvrSelectionCtrl ctl ) {
            Method = ctl.AssignmentType;
            AutoAssignment = ctl.AutomaticSiteAssignment;
            ServerOrSiteGuids = new GuidCollection(ctl.SelectionGuids);
        }
        
        /// <summary>
        /// A null package leaves Method at its default value, ServerOrSiteGuids null and
        /// AutoAssignment true.
        /// </summary>
        public SoftwareCatalogPackageAssignment( PackageItem package ) {
            if (package != null) {
                PkgSvrAssignmentType type;
                bool assignType;
                GuidCollection list;
                package.GetPackageServerAssignment(out type, out assignType, out list);

                Method = type;
                AutoAssignment = assignType;
                ServerOrSiteGuids = list;
            }
        }

        /// <summary>
        /// Loads the package with default flags; if the load yields null, the null branch above
        /// leaves the defaults in place.
        /// </summary>
        public SoftwareCatalogPackageAssignment(Guid package) : this(  Item.GetItem<PackageItem>(package, ItemLoadFlags.Default) ) {}

        /// <summary>
        /// Uses the four-argument overload with ServerOrSiteGuids passed for both list arguments;
        /// it saves only when save is true and returns a null target as is.
        /// </summary>
        public PackageItem Set(PackageItem targetPackage, bool save = false) {
            if (targetPackage != null) {
                targetPackage.SetPackageServerAssignment(Method, AutoAssignment, ServerOrSiteGuids, ServerOrSiteGuids);
                if ( save ) {
                    targetPackage.Save();
                }
            }
            return targetPackage;
        }
        
        /// <summary>
        /// Loads the package writable and throws when it is missing, rather than returning null
        /// like the overload above.
        /// </summary>
        public PackageItem Set(Guid targetPackageGuid, bool save = false) {
            var item = Item.GetItem<PackageItem>(targetPackageGuid, ItemLoadFlags.Writeable);
            if (item == null) {
                throw new BrireRenItemNotFoundException("Unable to locate the item associated with the specified GUID: " + targetPackageGuid);
            }

            return Set(item, save);
        }

        void IDisposable.Dispose()
        {
            //  This is to defend against any future enhancement that may require disposing of allocated resources.
        }
    }
}
