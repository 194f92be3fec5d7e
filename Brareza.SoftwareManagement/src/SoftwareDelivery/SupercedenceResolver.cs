using System;
using System.Collections.Generic;
using System.Linq;
using Brareza.Common;
using Brareza.Resource;
using Brareza.SoftwareManagement.Constants;
using ResourceAssociations = Brareza.SoftwareManagement.Constants.ResourceAssociations;
using Brareza.NS.ItemManagement;
using Brareza.Profiling.CodeProfiling;
using Brareza.NS.ContextManagement;
using Brareza.NS.Exceptions;

namespace Brareza.SoftwareManagement.SoftwareDelivery
{
    /// <summary>
    /// Manages software components that supercede or are superceded by other software components
    /// </summary>
    public class SupercedenceResolver
    {
        /// <summary>
        /// Determines to work with superceding or superceded components
        /// </summary>
        public enum WorkingMode { Superceded, Superceding };

        class SupercendenceNode
        {
            GuidCollection _directSupercedence;
            /// <summary>
            /// The level of this node
            /// </summary>
            public int Level;
            /// <summary>
            /// The collection of nodes that are contained in this node
            /// </summary>
            public GuidCollection DirectSupercedence { get { return _directSupercedence; } }
            /// <summary>
            /// Adds a new guid captured in this node.  If the guid is already in the collection, the input guid is ignored.
            /// </summary>
            /// <param name="guid">the node guid.</param>
            public void AddChild(Guid guid)
            {
                // The collection is created lazily, so DirectSupercedence stays null for a node
                // that has no children.
                EnsureCollection();
                if (!_directSupercedence.Contains(guid))
                    _directSupercedence.Add((guid));
            }
            /// <summary>
            /// Whether this node has any node captured
            /// </summary>
            public bool HasSupercedence
            {
                get { return _directSupercedence != null && _directSupercedence.Count > 0; }
            }
            /// <summary>
            /// Whether all the processing for this node has been completed.
            /// </summary>
            public bool ProcessingComplete;

            /// <summary>
            /// Ensures that the collection has been initialized before any access to it.
            /// </summary>
            private void EnsureCollection()
            {
                if (_directSupercedence == null)
                    _directSupercedence = new GuidCollection();
            }
        }
        class SupercedenceGraph: Dictionary<Guid, SupercendenceNode>
        {
            readonly Guid _swcGuid;
            public SupercedenceGraph(Guid swcGuid)
            {
                _swcGuid = swcGuid;
                // The starting component is entered as the root at level 0 so the walk has a node
                // to add children to.
                Add(_swcGuid, new SupercendenceNode());
            }

            /// <summary>
            /// Whether the initial software component has any supercedence 
            /// </summary>
            private bool SupercedencesPresent { get { return this[_swcGuid].HasSupercedence; } }
            /// <summary>
            /// Provides a flat list of all the guids present in the supercedence tree
            /// </summary>
            public GuidCollection SupercedenceTree
            {
                get
                {
                    GuidCollection ret = new GuidCollection();
                    // With no direct supercedence on the starting component, the result is an
                    // empty list even though the graph holds that component's own node.
                    if (!SupercedencesPresent)
                        return ret;
                    // The starting component is a key but never a child of any node unless a cycle
                    // leads back to it, so it is normally left out of the list.
                    foreach(Guid guid in Keys)
                    {
                        if (this[guid].DirectSupercedence != null)
                            ret.AddRange(this[guid].DirectSupercedence);
                    }
                    // A component reachable along several paths appears in more than one child
                    // list, so duplicates are removed before a delivery item is created for each
                    // guid.
                    return ret.RemoveDuplicates();
                }
            }
        }


        readonly Guid _swcGuid;
        readonly SoftwareDeliveryItem _swdi;
        readonly WorkingMode _mode;
        private SupercedenceGraph _si;
        private static string LogCategory = "SupercedenceResolver";
        readonly ResourceAssociationType _supercedeRa = Item.GetItem<ResourceAssociationType>(ResourceAssociations.SoftwareComponentSupercedesSoftwareComponentGuid);

        /// <summary>
        /// Constructs a new instance of SupercedenceResolver
        /// </summary>
        /// <param name="parent">The parent software delivery item (target SWD)</param>
        /// <param name="mode">The mode to work with (superceding or superceded)</param>
        public SupercedenceResolver(SoftwareDeliveryItem parent, WorkingMode mode)
        {
            Validate(parent);

            _swdi = parent;
            _swcGuid = parent.SoftwareComponent.Guid;
            _mode = mode;
        }

        /// <summary>
        /// Creates a flat list of all components that supercede or are superceded for consumption by the Delivery process
        /// This method modifies SoftwareDeliveryItem targeted for the process by setting the SupercededComponents
        /// or SupercedingComponents depending on the selected Working Mode.  If the Mode is Superceded, the Supercededcomponents
        /// is set, otherwise, the SupercedingComponents is be set.  
        /// </summary>
        public void CreateSupercededComponentsList()
        {
            using (CodeProfiler cp = CodeProfiler.StartProfiling(LogCategory, "CreateSupercededComponentsList"))
            {
                if (cp != null)
                {
                    CodeProfiler.AttachFunctionParameter(cp, "SoftwareComponent", _swcGuid);
                    CodeProfiler.AttachFunctionParameter(cp, "mode", _mode);
                }
                // Resolve must run first because it rebuilds the graph that the loop below reads;
                // each call replaces the graph from the previous call.
                Resolve();


                List<DeliveryItem> ret = new List<DeliveryItem>();
                foreach (Guid g in _si.SupercedenceTree)
                {
                    //get a new software delivery item for every supercede-d item
                    SoftwareDeliveryItem di = CreateDeliveryItemFromTemplate(_swdi, g);
                    ret.Add(di);
                }
                // Only one of the two lists on the parent is replaced, chosen by mode; the other
                // is left as it was.
                if (_mode == WorkingMode.Superceded)
                    _swdi.SupercededComponents = ret;
                else
                    _swdi.SupercedingComponents = ret;
                if (cp != null)
                {
                    CodeProfiler.AttachFunctionParameter(cp, "Count", ret.Count);
                }
            }
        }

        /// <summary>
        /// Constructs a new software delivery item from a template
        /// </summary>
        /// <param name="template">The template to copy from</param>
        /// <param name="softwareComponentGuid">The software component guid to deliver</param>
        /// <returns>A new instance of SoftwareDeliveryItem</returns>
        private SoftwareDeliveryItem CreateDeliveryItemFromTemplate(SoftwareDeliveryItem template, Guid softwareComponentGuid)
        {
            // Every generated item uses the Uninstall command line and starts with empty related
            // lists, so the items created here are not expanded further.
            SoftwareDeliveryItem itm = new SoftwareDeliveryItem(softwareComponentGuid, CommandLineTypes.Uninstall)
            {
                DoNotInstallIfSuperceded = false,
                Dependencies = new List<DeliveryItem>(),
                ServicePacksAndUpdates = new List<DeliveryItem>(),
                SupercededComponents = new List<DeliveryItem>(),
                SupercedingComponents = new List<DeliveryItem>()
            };
            // Settings are copied after the initializer runs, so any values CopySettingsFrom sets
            // take precedence over those assigned above.
            itm.CopySettingsFrom(template);
            return itm;
        }

        private void Resolve()
        {
            // The whole recursive walk runs inside a single database context scope.
            using (AdminDatabaseContext.GetTopContext())
            {
                _si = new SupercedenceGraph(_swcGuid);
                ResolveRecursive(_swcGuid);
            }
        }
        /// <summary>
        /// This method recursively builds a map of supercedent relationship.
        /// </summary>
        /// <param name="currentComponent">The node that shows direct supercedent components</param>
        /// <param name="level">The number of iterations executed so far </param>
        private void ResolveRecursive(Guid currentComponent, int level = 0)
        {
            // A component is skipped if it was never added to the graph or was already expanded,
            // so each node's children are queried once and a cycle in the supercedence data cannot
            // recurse forever.
            if (!_si.ContainsKey(currentComponent) || _si[currentComponent].ProcessingComplete)
                return;
            // The second argument follows the working mode, so the same association is walked in
            // one direction or the other depending on whether superceded or superceding components
            // are wanted.
            IResourceAssociations supercedes = _supercedeRa.GetResourceAssociations(currentComponent, _mode == WorkingMode.Superceded);
            foreach (Guid supercededGuid in supercedes.Resources)
            {
                // Empty guids in the association result are dropped and never become nodes or
                // delivery items.
                if (supercededGuid == Guid.Empty)
                    continue;
                //add supercedence at a new level or existing level and adjust level(s) if necessary
                if (_si.ContainsKey(supercededGuid))
                {
                    // A component already placed at a shallower level than the one being reached
                    // is not linked again or descended into. Example: if B sits at level 1 and is
                    // reached again from a node at level 2, that path is ignored.
                    if (_si[supercededGuid].Level < level)
                        continue;
                    // A component found at exactly the current level is pushed one level deeper so
                    // it sits below the node now linking to it.
                    if (_si[supercededGuid].Level == level)
                        _si[supercededGuid].Level++;
                }
                else
                    _si.Add(supercededGuid, new SupercendenceNode() { Level = level + 1 });
                //add this guid to child nodes list
                _si[currentComponent].AddChild(supercededGuid);
                //go down a level
                ResolveRecursive(supercededGuid, level + 1);
            }
            // Marked complete only after all children have been visited; a node reached again
            // while still being expanded is not yet marked and will be queried again.
            _si[currentComponent].ProcessingComplete = true;
        }

        /// <summary>
        /// Validates input parameter
        /// </summary>
        /// <param name="swd">SoftwareDeliveryItem to validate</param>
        /// <exception cref="BrireRenException">Error message if input parameter is not valid</exception>
        private void Validate(SoftwareDeliveryItem swd)
        {
            // An empty ItemGuid is rejected just like a null item.
            if (swd == null || swd.ItemGuid == Guid.Empty)
                throw new BrireRenException("SoftwareDeliveryItem is null or empty");
            if (swd.SoftwareComponent == null)
                throw new BrireRenException("Software Component not found for Software Delivery Item " + swd.ItemGuid.ToString());
        }
    }
}
