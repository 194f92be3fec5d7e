/*
 * Writes an XML export of a software component resource and, depending on flag bits, its related
 * items: product and company, packages and their files, command lines, inventory files, rules,
 * dependencies, dependents, updates, superseding components and conflicting components. FullExport
 * wraps Export around an XML writer. Export resets the per-run state (the set of visited GUIDs,
 * the export path and the icon-folder flag) and calls ExportInternal, which recurses through
 * related components and skips any GUID already written. For each component it writes related
 * components first, then content items, then itself. Each item's XML is re-parsed and passed
 * through visitors that strip origin nodes, optionally security nodes, and excluded parent
 * associations.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Xml;
using System.Collections.Generic;
using System.Linq;
using Brareza.Common.Collections.Generic;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.Diagnostics.Utility;
using Brareza.InventoryRuleManagement.Resources;
using Brareza.Resource.StandardResources;
using Brareza.Profiling;
using Brareza.Profiling.CodeProfiling;
using Brareza.Profiling.Support;
using Brareza.SoftwareManagement.Constants;
using Brareza.SoftwareManagement.Resources;

namespace Brareza.SoftwareManagement.Utilities
{
    public class FullExportHelper : IDisposable
    {
        /// <summary>
        /// Bits 0x01–0x08 select content items, 0x10–0x400 select related items to recurse into,
        /// and ExcludeSecurity removes security data from every written item.
        /// </summary>
        [Flags]
        public enum FullExportOpts
        {
            ProductAndManufacturer          = 0x00000001,
            PackageInfo                     = 0x00000002,
            FileInventory                   = 0x00000004,
            DetectionRule                   = 0x00000008,
            /// <summary>
            /// Includes the software component's dependancies
            /// </summary>
            IncludeDependencies             = 0x00000010,
            /// <summary>
            /// Includes the software components that are dependant on this software component
            /// </summary>
            IncludeDependentSoftware        = 0x00000020,
            /// <summary>
            /// Includes the updates and service packs that applie to this software component
            /// </summary>
            IncludeUpdatesAndSPs            = 0x00000040,
            /// <summary>
            /// When set, ExportInternal passes stripSecurity = true, so the "security" child is
            /// removed from every item written for that component.
            /// </summary>
            ExcludeSecurity                 = 0x00000080,
            /// <summary>
            /// Include the Applicability Rule in the export
            /// </summary>
            IncludeApplicabilityRule        = 0x00000100,
            /// <summary>
            /// Include the Superseded software components in the export
            /// </summary>
            IncludeSupersededComponents     = 0x00000200,
            /// <summary>
            /// Include software components with which this software component conflicts
            /// </summary>
            IncludeConflictWithComponents   = 0x00000400,

            /// <summary>
            /// Convenience flag that removes dependent software.
            /// </summary>
            ExcludeDependentSoftwareOnly     = 0x000001DF,
            /// <summary>
            /// Convenience flag that removes dependencies
            /// </summary>
            ExcludeDependenciesOnly          = 0x000001EF
        }

        private const string LogCategory = "SoftwareManagement.FullExportHelper";
        /// <summary>
        /// Root of each export; set once in the constructor. If it is null, ExportInternal returns
        /// at once and the export writes nothing.
        /// </summary>
        private readonly SoftwareComponentResource _exportResource;
        /// <summary>
        /// Target folder for icon copies. Export stores an empty string when none is given, and
        /// EnsureIconsPath then refuses to copy icons.
        /// </summary>
        private string _exportPath;
        /// <summary>
        /// Reset by each Export. While it is true, EnsureIconsPath returns true without touching
        /// the file system.
        /// </summary>
        private bool _iconsDirCreated;

        /// <summary>
        /// Stores a list of unique resources
        /// </summary>
        private readonly Set<Guid> _uniqueResources = new Set<Guid>(5);

        /// <summary>
        /// No export work happens here. All per-run state is set up by Export, so one helper can be
        /// exported several times.
        /// </summary>
        public FullExportHelper(SoftwareComponentResource exportResource)
        {
            _exportResource = exportResource;
        }

        /// <summary>
        /// Holds no unmanaged state, so disposing does nothing.
        /// </summary>
        void IDisposable.Dispose()
        {
        }

        /// <summary>
        /// nFlags is cast directly to FullExportOpts. For example, 0x0F writes the root's company
        /// and product, packages, inventory files and detection rule, but no related components. A
        /// null or empty exportPath disables icon copying.
        /// </summary>
        public string FullExport(int nFlags, string exportPath = null)
        {
            return XmlFormatOps.ToXml(xwr => Export((FullExportOpts)nFlags, xwr, exportPath)); 
        }

        /// <summary>
        /// Single entry point for one export run. Duplicate suppression only spans this call,
        /// because the visited set is cleared at its start.
        /// </summary>
        internal void Export(FullExportOpts eFlags, XmlWriter xwr, string exportPath = null)
        {
            using (var m = EventLog.MeasureOperation(EventLog.SEVERITY_VERBOSE, "Exporting resource", LogCategory, "Export", _exportResource))
            {
                if (m.IsProfiling)
                {
                    m.AttachProfilerParameter("flags", eFlags);
                }

                // Without clearing, a second export on the same helper would find the root GUID
                // already recorded and write nothing.
                _uniqueResources.Clear();
                // Normalizes null to empty, so EnsureIconsPath has only one "no path" value to
                // check.
                _exportPath = String.IsNullOrEmpty(exportPath) ? String.Empty : exportPath;
                _iconsDirCreated = false;

                ExportInternal(xwr, _exportResource, eFlags);

                m.AttachResult("uniques", _uniqueResources.Count);
            }
        }

        /// <summary>
        /// Recursive worker. Related components are exported through this same method, so each one
        /// gets its own BEGIN/END block nested inside the caller's block and placed before the
        /// caller's content.
        /// </summary>
        private void ExportInternal(XmlWriter xwr, SoftwareComponentResource resource, FullExportOpts eFlags)
        {
            if (resource == null)
                return;

            // The GUID is recorded before recursing. If A depends on B and B lists A as a
            // dependent, the second visit to A returns here instead of looping forever, and a
            // component reached by two paths is written once.
            if (_uniqueResources.Contains(resource.Guid))
                return;

            // Add to hashed list to mark it already exported
            _uniqueResources.Add(resource.Guid);

            // The BEGIN comment is written before dependencies. Related components therefore
            // appear between a component's BEGIN marker and its own content items.
            xwr.WriteComment(" BEGIN - Full export of " + resource);

            // Export dependencies/dependent software
            ExportDependencies(xwr, resource, eFlags);

            // Computed once per component and passed to both ExportContent and ExportSelf, so
            // content items and the component itself are stripped the same way.
            var stripSecurity = (eFlags & FullExportOpts.ExcludeSecurity) != 0;

            // Export content (files, products, inventory rules, etc.) 
            ExportContent(xwr, resource, eFlags, stripSecurity);

            // Write resource itself 
            ExportSelf(xwr, resource, eFlags, stripSecurity);

            //Copy the icon file 
            ExportAppIcon(resource);

            xwr.WriteComment(" END Full export of " + resource);
        }

        /// <summary>
        /// Writes the component's own item XML. Origin nodes are always removed, security nodes are
        /// removed on request, and parent-association entries are removed for every relationship
        /// whose include flag is clear.
        /// </summary>
        private static void ExportSelf(XmlWriter xwr, SoftwareComponentResource resource, FullExportOpts eFlags, Boolean stripSecurity)
        {
            using (var p = CodeProfiler.StartProfiling(LogCategory, "ExportSelf"))
            {
                xwr.WriteComment(" Self ");

                var sXml = ((Item)resource).Export();

                // Returns null when every checked relationship flag is set. In that case no
                // association visitor is passed at all.
                var excludedAssoc = ToExcludedAssociations(eFlags);

                if (p != null)
                {
                    CodeProfiler.AttachCountOf(p, "excludes", excludedAssoc);
                }

                // Arguments are visitor/state pairs. A null visitor keeps its slot but is skipped,
                // so the pairs stay aligned. Only the association visitor uses its state: the
                // excluded GUID list.
                Strip(xwr, sXml, DoStripOrigin, null, stripSecurity ? DoStripSecurity : null, null, excludedAssoc != null ? DoStripParentAsses : null, excludedAssoc);
            }
        }

        /// <summary>
        /// Writes the items the component refers to, grouped by flag, in a fixed order:
        /// company/product, packages with files, command lines, inventory files, detection rule,
        /// applicability rule. Items that cannot be resolved are skipped silently.
        /// </summary>
        private static void ExportContent(XmlWriter xwr, SoftwareComponentResource resource, FullExportOpts eFlags, Boolean stripSecurity)
        {
            using (var p = CodeProfiler.StartProfiling(LogCategory, "ExportContent"))
            {
                xwr.WriteComment(" Content items ");

                if ((eFlags & FullExportOpts.ProductAndManufacturer) != 0)
                {
                    // Export SoftwareProduct and Manufacturer if we may
                    var productCompGuid = Guid.Empty;
                    SoftwareProductResource swProd;
                    // The product's company is written before the product, and its GUID is
                    // remembered so the component's own company is not written twice when it is
                    // the same company.
                    if (resource.SoftwareProduct != Guid.Empty && Item.TryGetItem(resource.SoftwareProduct, out swProd) && swProd != null)
                    {
                        CompanyResource company;
                        if (swProd.Company != Guid.Empty && Item.TryGetItem(swProd.Company, out company))
                        {
                            productCompGuid = company.Guid;

                            StripSecurityAndOrigin(xwr, company, stripSecurity);
                        }

                        StripSecurityAndOrigin(xwr, swProd, stripSecurity);
                    }

                    // Case 29202 - The manufacturer is not exported when calling FullExport() because the product is purchased
                    if (resource.Company != Guid.Empty && resource.Company != productCompGuid)
                    {
                        // Only reached when the component's company differs from the product's.
                        // For example, a product from company X with a component company Y writes
                        // X, the product, then Y; if both are X, X is written once.
                        StripSecurityAndOrigin<CompanyResource>(xwr, resource.Company, stripSecurity);
                    }
                }

                if ((eFlags & FullExportOpts.PackageInfo) != 0)
                {
                    // Export Installation Packages and files/CommandLine
                    foreach (var packageGuid in resource.InstallationPackages)
                    {
                        SoftwarePackageResource package;
                        // Each package is followed immediately by its installation files, so files
                        // always come after the package that owns them.
                        if (Item.TryGetItem(packageGuid, out package))
                        {
                            StripSecurityAndOrigin(xwr, package, stripSecurity);

                            // Export files
                            foreach (var fileGuid in package.SoftwareInstallationFiles)
                            {
                                StripSecurityAndOrigin<SoftwareInstallationFileResource>(xwr, fileGuid, stripSecurity);
                            }
                        }
                    }

                    // Export command line resources
                    foreach (var command in resource.CommandLines)
                    {
                        // Command lines depend only on the PackageInfo flag, not on whether any
                        // package was resolved.
                        StripSecurityAndOrigin<SoftwareCommandLine>(xwr, command, stripSecurity);
                    }
                }

                if ((eFlags & FullExportOpts.FileInventory) != 0)
                {
                    // Export File (Inventory) resources
                    foreach (var fileGuid in resource.Files)
                    {
                        // Unlike package files, these come from the component's own Files list.
                        StripSecurityAndOrigin<FileResource>(xwr, fileGuid, stripSecurity);
                    }
                }

                // An empty detection-rule GUID is ignored by the generic StripSecurityAndOrigin,
                // so components without a rule write nothing here.
                if ((eFlags & FullExportOpts.DetectionRule) != 0)
                {
                    // Export inventory rule resource
                    StripSecurityAndOrigin<InventoryRuleResource>(xwr, resource.DetectionRule, stripSecurity);
                }

                if ((eFlags & FullExportOpts.IncludeApplicabilityRule) != 0)
                {
                    // Export inventory rule resource
                    StripSecurityAndOrigin<InventoryRuleResource>(xwr, resource.ApplicabilityRule, stripSecurity);
                }
            }
        }

        /// <summary>
        /// Recurses into related components before the current one's content is written. Each
        /// branch resolves GUIDs as software components and skips any that do not resolve.
        /// </summary>
        private void ExportDependencies(XmlWriter xwr, SoftwareComponentResource resource, FullExportOpts eFlags)
        {
            using (var p = CodeProfiler.StartProfiling(LogCategory, "ExportDependencies"))
            {
                xwr.WriteComment(" Dependency items ");

                if ((eFlags & FullExportOpts.IncludeDependencies) != 0)
                {
                    var dependencies = resource.Dependencies;
                    foreach (Guid depGuid in dependencies)
                    {
                        SoftwareComponentResource registeredResource;
                        if (Item.TryGetItem(depGuid, out registeredResource))
                        {
                            // The mask 0x1DF clears IncludeDependentSoftware,
                            // IncludeSupersededComponents and IncludeConflictWithComponents. For
                            // example, flags 0x7FF become 0x1DF for each dependency, so a
                            // dependency does not pull in its own dependents, superseded or
                            // conflicting components.
                            ExportInternal(xwr, registeredResource, eFlags & FullExportOpts.ExcludeDependentSoftwareOnly);
                        }
                    }
                }

                if ((eFlags & FullExportOpts.IncludeDependentSoftware) != 0)
                {
                    var dependents = resource.DependentSoftware;
                    foreach (Guid depGuid in dependents)
                    {
                        SoftwareComponentResource registeredResource;
                        if (Item.TryGetItem(depGuid, out registeredResource))
                        {
                            // The mask 0x1EF clears IncludeDependencies,
                            // IncludeSupersededComponents and IncludeConflictWithComponents.
                            // Dependents still pull in their own dependents, but not their
                            // dependencies.
                            ExportInternal(xwr, registeredResource, eFlags & FullExportOpts.ExcludeDependenciesOnly);
                        }
                    }
                }

                // Only SoftwareReleaseResource components export updates and service packs. For
                // other component types this flag has no effect on recursion.
                if ((eFlags & FullExportOpts.IncludeUpdatesAndSPs) != 0)
                {
                    // Export Service Packs and Updates that apply to the software component
                    var release = resource as SoftwareReleaseResource;

                    if (release != null)
                    {
                        // The association indexer may yield null when the release has no such
                        // association. That case becomes a null collection, which
                        // ExportSoftwareComponentResources ignores.
                        var appliesList = release.Data.ChildResourceAssociations[ResourceAssociations.SoftwareUpdateAppliesToSoftwareReleaseGuid];
                        var applies = appliesList != null ? appliesList.Resources : null;

                        // The full, unmasked flags are passed on, so each update or service pack
                        // is exported with the same options as the release.
                        ExportSoftwareComponentResources(xwr, eFlags, applies);

                        appliesList = release.Data.ChildResourceAssociations[ResourceAssociations.ServicePackAppliesToSoftwareReleaseGuid];
                        applies = appliesList != null ? appliesList.Resources : null;

                        ExportSoftwareComponentResources(xwr, eFlags, applies);
                    }
                }

                // Both directions are exported: components on the parent side of the supersedes
                // association, then those on the child side.
                if ((eFlags & FullExportOpts.IncludeSupersededComponents) != 0)
                {
                    // Export service packs/updates that supercede the software component
                    var supersedeList = resource.Data.ParentResourceAssociations[ResourceAssociations.SoftwareComponentSupercedesSoftwareComponentGuid];
                    var supersedes = supersedeList != null ? supersedeList.Resources : null;

                    ExportSoftwareComponentResources(xwr, eFlags, supersedes);

                    // Export service packs/updates that the software component supercedes
                    supersedeList = resource.Data.ChildResourceAssociations[ResourceAssociations.SoftwareComponentSupercedesSoftwareComponentGuid];
                    supersedes = supersedeList != null ? supersedeList.Resources : null;

                    ExportSoftwareComponentResources(xwr, eFlags, supersedes);
                }

                // Only the parent side of the conflict association is followed. Components that
                // this one lists on the child side are not exported here.
                if ((eFlags & FullExportOpts.IncludeConflictWithComponents) != 0)
                {
                    // Export the components that conflict with this software component
                    var conflittedByList = resource.Data.ParentResourceAssociations[ResourceAssociations.SoftwareComponentConflictsWithSoftwareComponentGuid];
                    var conflictedBy = conflittedByList != null ? conflittedByList.Resources : null;

                    // We don't support bi-directional conflicts

                    ExportSoftwareComponentResources(xwr, eFlags, conflictedBy);
                }
            }
        }

        /// <summary>
        /// Shared loop for association-based relations. Empty or null lists return early, and every
        /// resolved GUID goes through ExportInternal, so duplicate suppression still applies.
        /// </summary>
        private void ExportSoftwareComponentResources(XmlWriter xwr, FullExportOpts nFlags, ICollection<Guid> resources)
        {
            if (resources == null || resources.Count <= 0)
                return;

            foreach (var depGuid in resources)
            {
                SoftwareComponentResource registeredResource;
                if (Item.TryGetItem(depGuid, out registeredResource))
                {
                    ExportInternal(xwr, registeredResource, nFlags);
                }
            }
        }

        /// <summary>
        /// Builds the association GUIDs to strip from the component's own XML, one group per
        /// relationship flag that is clear. For flags 0x0F it returns six GUIDs: supersedes,
        /// conflicts, depends-on, both applies-to associations, and is-applicable. It returns null
        /// when nothing is excluded.
        /// </summary>
        private static ICollection<Guid> ToExcludedAssociations(FullExportOpts eFlags)
        {
            IList<Guid> list = null;

            if ((eFlags & FullExportOpts.IncludeSupersededComponents) == 0)
            {
                if (list == null)
                    list = new List<Guid>(5);

                list.Add(ResourceAssociations.SoftwareComponentSupercedesSoftwareComponent);
            }

            if ((eFlags & FullExportOpts.IncludeConflictWithComponents) == 0)
            {
                if (list == null)
                    list = new List<Guid>(5);

                list.Add(ResourceAssociations.SoftwareComponentConflictsWithSoftwareComponent);
            }

            if ((eFlags & FullExportOpts.IncludeDependentSoftware) == 0)
            {
                if (list == null)
                    list = new List<Guid>(5);

                list.Add(ResourceAssociations.SoftwareComponentDependsonSoftwareComponent);
            }

            if ((eFlags & FullExportOpts.IncludeUpdatesAndSPs) == 0)
            {
                if (list == null)
                    list = new List<Guid>(5);

                list.Add(ResourceAssociations.ServicePackAppliesToSoftwareRelease);
                list.Add(ResourceAssociations.SoftwareUpdateAppliesToSoftwareRelease);
            }

            if ((eFlags & FullExportOpts.DetectionRule) == 0)
            {
                if (list == null)
                    list = new List<Guid>(5);

                list.Add(Brareza.InventoryRuleManagement.Constants.ResourceAssociations.ResourceIsInstalled);
            }

            if ((eFlags & FullExportOpts.IncludeApplicabilityRule) == 0)
            {
                if (list == null)
                    list = new List<Guid>(5);

                list.Add(Brareza.InventoryRuleManagement.Constants.ResourceAssociations.ResourceIsApplicable);
            }

            return list;
        }

        /// <summary>
        /// Returns false when no export path was given or the folder does not exist, so icons are
        /// never copied to a new root folder. Otherwise it creates AppIcons, which has no effect if
        /// the folder already exists.
        /// </summary>
        private bool EnsureIconsPath()
        {
            if (_iconsDirCreated)
                return true;

            if (String.IsNullOrEmpty(_exportPath) || !Directory.Exists(_exportPath))
                return false;

            Directory.CreateDirectory(Path.Combine(_exportPath, @"AppIcons"));

            return true;
        }

        /// <summary>
        /// Must match the folder name used in EnsureIconsPath, or copies would target a folder that
        /// was never created.
        /// </summary>
        private string ExportIconsPath
        {
            get
            {
                return Path.Combine(_exportPath, @"AppIcons");
            }
        }

        /// <summary>
        /// Copies the component's display image into the AppIcons folder. An existing file with the
        /// same name is kept, so components sharing an icon file name share one copy. Any exception
        /// is logged as a warning and swallowed, so icon problems never abort the XML export.
        /// </summary>
        private void ExportAppIcon(SoftwareComponentResource scr)
        {
            try
            {
                if (!scr.HasDisplayImage) return;

                // Ensure directory
                if (!EnsureIconsPath()) return;

                // Get full path
                if (scr.AppIconFullPath == null) return;

                // Combine with export path
                var target = Path.Combine(ExportIconsPath, Path.GetFileName(scr.AppIconFullPath));

                // Copy icon
                if (!File.Exists(target))
                    File.Copy(scr.AppIconFullPath, target);
            }
            catch (Exception ex)
            {
                EventLog.ReportException(EventLog.SEVERITY_WARNING, "Failed to export application icon for component " + scr, ex);
            }
        }

        /// <summary>
        /// Resolves a GUID as type T and writes it stripped. An empty GUID or a failed lookup
        /// writes nothing. The TryGetItem result is checked, so the suppression only quiets the
        /// analyzer.
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults", MessageId = "Brareza.NS.ItemManagement.Item.TryGetItem``1(System.Guid,``0@)")]
        private static void StripSecurityAndOrigin<T>(XmlWriter xwr, Guid guid, Boolean stripSecurity) where T : class, IItem
        {
            T resource;
            if (guid != Guid.Empty && Item.TryGetItem(guid, out resource))
            {
                StripSecurityAndOrigin(xwr, resource, stripSecurity);
            }
        }

        /// <summary>
        /// Gets the item's own XML from Export and routes it through the string-based overload.
        /// </summary>
        private static void StripSecurityAndOrigin(XmlWriter xwr, IItem iitem, Boolean stripSecurity)
        {
            StripSecurityAndOrigin(xwr, iitem.Export(), stripSecurity);
        }

        /// <summary>
        /// Parses the exported XML and works only on its top-level "item" element. If parsing
        /// yields null or there is no such element, nothing is written for this item.
        /// </summary>
        private static void Strip(XmlWriter xwr, string sXml, params object[] strippers)
        {
            var pNode = XmlHelper.LoadXml(sXml, true);
            if (pNode != null)
            {
                var item = pNode.SelectSingleNode("item");
                if (item != null)
                {
                    // Visitors change the parsed node in place before it is copied to the writer,
                    // so the stored item itself is not modified.
                    Strip(item, strippers);
                    item.WriteTo(xwr);
                }
            }
        }

        /// <summary>
        /// Recursively applies a visitor delegate onto xmlnode. The visitor is keyed by first index, the state param is 2nd
        /// </summary>
        private static void Strip(System.Xml.XmlNode itemNode, params object[] strippers)
        {
            if (itemNode == null)
                return;

            // strippers is read as pairs: even index for the visitor, odd index for its state. An
            // odd count would make strippers[i + 1] go out of range, so callers always pass whole
            // pairs.
            for (var i = 0; i < strippers.Length; i += 2)
            {
                var visitor = strippers[i] as Action<XmlNode, object>;
                if (visitor != null)
                    visitor(itemNode, strippers[i + 1]);
            }

            // The item's counted references in the export must be stripped as well

            var references = itemNode.SelectNodes("itemReferences/*");
            // Every direct child of itemReferences is visited with the same pairs, and Strip
            // recurses, so nested references are stripped as well.
            if (references != null && references.Count > 0)
            {
                foreach (XmlNode reference in references)
                {
                    Strip(reference, strippers);
                }
            }
        }

        /// <summary>
        /// Common path for content items: origin is always stripped, security only when requested.
        /// No association filter is applied to these items.
        /// </summary>
        private static void StripSecurityAndOrigin(XmlWriter xwr, string sXml, Boolean stripSecurity)
        {
            Strip(xwr, sXml, DoStripOrigin, null, stripSecurity ? DoStripSecurity : null, null);
        }

        /// <summary>
        /// Removes the first originNS, ownerNSGuid and sourceNS child of the node, if present. The
        /// state argument is ignored.
        /// </summary>
        private static readonly Action<XmlNode, Object> DoStripOrigin = (itemNode, args) =>
        {

            if (itemNode == null)
                return;

            var applicability = itemNode.SelectSingleNode("originNS");
            if (applicability != null)
            {
                itemNode.RemoveChild(applicability);
            }

            applicability = itemNode.SelectSingleNode("ownerNSGuid");
            if (applicability != null)
            {
                itemNode.RemoveChild(applicability);
            }

            applicability = itemNode.SelectSingleNode("sourceNS");
            if (applicability != null)
            {
                itemNode.RemoveChild(applicability);
            }
        };

        /// <summary>
        /// Removes only the first direct "security" child, and does nothing when it is absent.
        /// </summary>
        private static readonly Action<XmlNode, Object> DoStripSecurity = (itemNode, args) =>
        {
            var security = itemNode == null ? null : itemNode.SelectSingleNode("security");
            if (security != null)
            {
                itemNode.RemoveChild(security);
            }
        };

        /// <summary>
        /// Empties each parentResourceAssociations group whose guid attribute is in the excluded
        /// list. The group element itself stays, without its resourceAssociation entries. State
        /// that is not an ICollection&lt;Guid&gt; disables the visitor.
        /// </summary>
        private static readonly Action<XmlNode, Object> DoStripParentAsses = (itemNode, args) =>
        {
            var excludedAss = args as ICollection<Guid>;
            if (excludedAss != null)
            {
                // /item/resourceData/parentResourceAssociations
                var parentAssoc = itemNode.SelectSingleNode("resourceData/parentResourceAssociations");
                var assocsNode = parentAssoc == null ? null : parentAssoc.SelectNodes("resourceAssociations");

                if (assocsNode == null || assocsNode.Count <= 0)
                    return;

                foreach (XmlNode item in assocsNode)
                {
                    var assocGuid = XmlHelper.GetAttrGuid(item, "guid");
                    if (excludedAss.Contains(assocGuid))
                    {
                        var sourceNodes = item.SelectNodes("resourceAssociation");
                        // The matches are copied to a list first, so removing children does not
                        // disturb the enumeration of the selected nodes.
                        var sources = sourceNodes == null ? null : Enumerable.ToList(Enumerable.Cast<XmlNode>(sourceNodes));

                        foreach (var source in (sources ?? EmptyList<XmlNode>.Instance))
                        {
                            item.RemoveChild(source);
                        }
                    }
                }
            }
        };
    }
}
