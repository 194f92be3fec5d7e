/*
 * Models a context menu as a tree: a ContextMenu holds an ordered ContextMenuItemCollection whose
 * entries are leaf items or further ContextMenu nodes, each identified by a Guid. Lookup and
 * insertion walk the tree depth-first through Find, which also reports the menu directly holding
 * the match. The purge methods first recurse into submenus and then prune each level, dropping
 * entries by target, by disabled state, by guid or as redundant separators. ToXml purges the whole
 * tree first, then writes nested contextMenu elements, with each entry serializing itself through
 * the shared writer; a menu with no enabled actionable child writes nothing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
using System.Linq;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Text;
using System.Xml;

namespace Brareza.NS.ItemManagement
{
    /// <summary>
    /// Used by IItemMangementEx for context menus
    /// </summary>
    [Serializable]
    public class ContextMenu : IContextMenuBase2
    {
        private readonly Guid _guid;
        private readonly bool _enabled;
        private readonly string _localisedName;
        /// <summary>
        /// Owned by this menu and exposed live through Items; entries may be ContextMenuItem leaves
        /// or nested ContextMenu nodes.
        /// </summary>
        private readonly ContextMenuItemCollection _items;

        /// <summary>
        /// Rejects Guid.Empty because guids are how Find, Insert and the purge methods identify
        /// entries; the name is stored as given, and the menu starts with no items.
        /// </summary>
        public ContextMenu(Guid guid, string strLocalisedName, bool bEnabled)
        {
            if (guid == Guid.Empty)
            {
                throw new ArgumentException("The Context menu Guid can not be set to Guid.Empty");
            }
            _localisedName = strLocalisedName;
            _enabled = bEnabled;
            _guid = guid;
            _items = new ContextMenuItemCollection();
        }

        public ContextMenuItemCollection Items
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            [TargetedPatchingOptOut("Performance critical")]
            get { return _items; }
        }

        /// <summary>
        /// Insert a new contextMenu before or after a specified (classification) contextMenu
        /// </summary>
        /// <param name="searchContextMenuGuid">Guid of the (classification) contextMenu </param>
        /// <param name="newContextMenu">Contextmenu or ContextmenuItem to insert</param>
        /// <param name="before">true = insert before, false = insert after IndexOf</param>
        /// <returns>Parent of the newly inserted contextMenu</returns>
        public ContextMenu Insert(Guid searchContextMenuGuid, IContextMenuBase newContextMenu, bool before)
        {
            ContextMenu parent = null;
            // Precondition: the searched guid must belong to an entry below this menu. If it
            // matches nothing, or matches this menu itself, parent stays null and the next line
            // throws NullReferenceException.
            Find(searchContextMenuGuid, ref parent);
            // The offset picks the slot within the parent that directly holds the match: IndexOf
            // returning 2 gives insertion at 2 when before is true, or at 3 when it is false.
            parent.Items.Insert(parent.Items.IndexOf(searchContextMenuGuid) + (before ? 0 : 1), newContextMenu);
            return parent;
        }

        /// <summary>
        /// Searches depth-first: this menu's own guid first, then each child in order, descending
        /// into a child menu only after that child's own guid failed to match. The ref parameter
        /// receives the menu that directly contains the match, or null when the match is this menu
        /// or nothing matched. Example: for root R holding submenu S holding item X, Find(X) called
        /// on R returns X with parent S.
        /// </summary>
        public IContextMenuBase Find(Guid guid, ref ContextMenu parentContextMenu)
        {
            // Cleared on entry so that a failed search leaves null rather than a parent set by an
            // earlier call.
            parentContextMenu = null;

            if (this.Guid == guid)
                return this;

            foreach (IContextMenuBase item in this.Items)
            {
                if (item.Guid == guid)
                {
                    parentContextMenu = this;
                    return item;
                }

                ContextMenu cMenu = item as ContextMenu;

                if (cMenu != null)
                {
                    // The nested call resets the parent and then sets it itself, so a hit deep in
                    // the tree reports its direct container rather than this menu.
                    IContextMenuBase cm = cMenu.Find(guid, ref parentContextMenu);

                    if (cm != null)
                        return cm;
                }
            }

            return null;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut("Performance critical")]
        public ContextMenu FindMenu(Guid guid)
        {
            // FindMenu returns null both when nothing matches and when the match is a leaf item
            // rather than a menu.
            ContextMenu parent = null;

            return Find(guid, ref parent) as ContextMenu;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut("Performance critical")]
        public void Sort(IComparer iComparer)
        {
            _items.Sort(iComparer);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut("Performance critical")]
        public void Sort(IComparer<IContextMenuBase> iComparer)
        {
            _items.Sort(iComparer);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut("Performance critical")]
        public void FromXml(string xml) { }

        /// <summary>
        /// Recurses into every submenu, then removes from this level only the leaf entries whose
        /// Target is not in targetSet; submenus themselves stay even if they end up empty.
        /// Separators count as leaves, so they are removed unless Separator is in the set.
        /// </summary>
        public void PurgeUnwantedMenuItems(ICollection<ContextMenuItemTarget> targetSet)
        {
            ICollection<IContextMenuBase> removeSet = null;

            foreach (IContextMenuBase cm in this._items)
            {
                ContextMenu cMenu = cm as ContextMenu;

                if (cMenu != null)
                {
                    cMenu.PurgeUnwantedMenuItems(targetSet);
                }
                else if (!targetSet.Contains(cm.Target))
                {
                    // The list is created lazily, so nothing is allocated when no entry is
                    // removed.
                    if (removeSet == null)
                    {
                        removeSet = new List<IContextMenuBase>(2);
                    }

                    removeSet.Add(cm);
                }
            }

            // Removal waits until the loop ends because the collection's enumerator walks by
            // index, and deleting entries mid-walk would shift later entries past it.
            if (removeSet != null)
            {
                this._items.RemoveRange(removeSet);
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut("Performance critical")]
        public void PurgeUnwantedMenuItems()
        {
            PurgeUnwantedMenuItems(PurgeFlags.All);
        }

        [Flags()]
        public enum PurgeFlags
        {
            None = 0,
            RedundantSeparators = 1,
            DisabledItems = 2,
            /// <summary>
            /// int.MaxValue sets every bit, so each flag test below passes.
            /// </summary>
            All = int.MaxValue
        }

        public void PurgeUnwantedMenuItems(PurgeFlags flags)
        {
            // Submenus are purged first through the parameterless overload, which always uses
            // PurgeFlags.All. This level then judges each submenu by its already-pruned contents.
            foreach (IContextMenuBase curCmb in this._items)
            {
                ContextMenu cMenu = curCmb as ContextMenu;

                if (cMenu != null)
                {
                    cMenu.PurgeUnwantedMenuItems();
                }
            }

            ICollection<IContextMenuBase> removeSet = null;

            // Disabled entries include any submenu whose IsEnabled is false, such as one left with
            // no enabled actionable child. Removing them before the separator pass lets that pass
            // collapse separators that the removal left adjacent.
            if ((PurgeFlags.DisabledItems & flags) == PurgeFlags.DisabledItems)
            {
                foreach (IContextMenuBase curCmb in this._items)
                {
                    if (!curCmb.IsEnabled)
                    {
                        if (removeSet == null)
                            removeSet = new List<IContextMenuBase>(2);

                        removeSet.Add(curCmb);
                    }
                }

                if (removeSet != null)
                {
                    _items.RemoveRange(removeSet);
                    // Cleared so the same list can collect the next batch without removing these
                    // entries again.
                    removeSet.Clear();
                }
            }

            if (PurgeFlags.RedundantSeparators == (PurgeFlags.RedundantSeparators & flags))
            {
                // Collects leading separators and stops at the first entry with another target; in
                // a menu of only separators, every entry is collected here.
                foreach (IContextMenuBase curCmb in this._items)
                {
                    if (curCmb.Target != ContextMenuItemTarget.Separator)
                        break;

                    if (removeSet == null)
                        removeSet = new List<IContextMenuBase>(2);

                    removeSet.Add(curCmb);
                }

                if (removeSet != null)
                {
                    _items.RemoveRange(removeSet);
                    removeSet.Clear();
                }

                // cutting leading separators effectively changes indexes
                // removing trailing separators can only start from Count-1.

                for (int i = _items.Count - 1; i > -1; i--)
                {
                    IContextMenuBase cmb = _items[i];

                    if (cmb.Target != ContextMenuItemTarget.Separator)
                        break;

                    if (removeSet == null)
                        removeSet = new List<IContextMenuBase>(2);

                    removeSet.Add(cmb);
                }

                if (removeSet != null)
                {
                    _items.RemoveRange(removeSet);
                    removeSet.Clear();
                }

                // Removes the second entry of each adjacent separator pair, judged against the
                // list as it stood before this pass, so a run of three separators keeps only its
                // first. Example after the edge passes: [A, S1, S2, S3, B] collects S2 at i=2 and
                // S3 at i=3, leaving [A, S1, B].
                for (int i = 1; i < _items.Count; i++)
                {
                    if (_items[i - 1].Target == ContextMenuItemTarget.Separator && _items[i].Target == ContextMenuItemTarget.Separator)
                    {
                        if (removeSet == null)
                            removeSet = new List<IContextMenuBase>(2);

                        removeSet.Add(_items[i]);
                    }
                }

                if (removeSet != null)
                {
                    _items.RemoveRange(removeSet);
                    removeSet.Clear();
                }
            }

        }

        /// <summary>
        /// Removes the entry with the given guid from every level of the tree: each submenu is
        /// handled first, then the first matching entry at this level. Each level then drops
        /// redundant separators, so removing an item does not leave separators doubled or at an
        /// edge.
        /// </summary>
        public void PurgeUnwantedMenuItem(Guid purgeItemGuid)
        {
            foreach (IContextMenuBase cmb in this._items)
            {
                ContextMenu cMenu = cmb as ContextMenu;

                if (cMenu != null)
                {
                    cMenu.PurgeUnwantedMenuItem(purgeItemGuid);
                }
            }

            _items.Remove(purgeItemGuid);

            PurgeUnwantedMenuItems(PurgeFlags.RedundantSeparators);
        }

        /// <summary>
        /// Purges the tree with all flags before writing, so calling this removes disabled entries
        /// and redundant separators from this menu itself, not just from the output. A menu left
        /// with no enabled actionable entry then returns an empty string rather than a document.
        /// </summary>
        public string ToXml()
        {
            PurgeUnwantedMenuItems();

            if (!this.IsEnabled)
            {
                return String.Empty;
            }

            // The buffer already holds the XML declaration, and the writer appends the elements
            // after it through the StringWriter.
            StringBuilder buffer = Profiling.Support.StringBuilderOps.Get("<?xml version=\"1.0\" encoding=\"utf-8\" ?>\n");

            using (StringWriter sw = new StringWriter(buffer))
            {
                using (XmlTextWriter writer = new XmlTextWriter(sw))
                {
                    ToXml(writer);
                }
            }

            return Profiling.Support.StringBuilderOps.Exit(ref buffer);
        }

        /// <summary>
        /// Writes nothing when the menu is disabled. Otherwise it writes one contextMenu element
        /// whose attributes mirror ContextMenuItem's, with data, targetName and postData always
        /// empty, and nests each child's own element inside it.
        /// </summary>
        public void ToXml(XmlTextWriter writer)
        {
            if (!this.IsEnabled)
            {
                return;
            }

            writer.WriteStartElement("contextMenu");
            writer.WriteAttributeString("name", this.LocalisedName);
            // The "B" format writes the guid in braces, as {xxxxxxxx-xxxx-xxxx-xxxx-xxxxxxxxxxxx}.
            writer.WriteAttributeString("guid", this.Guid.ToString("B"));
            writer.WriteAttributeString("data", this.Data);
            writer.WriteAttributeString("target", ((int)this.Target).ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("targetName", this.TargetName);
            writer.WriteAttributeString("postData", this.PostData);

            foreach (IContextMenuBase cmi in this.Items)
            {
                cmi.ToXml(writer);
            }

            writer.WriteEndElement();
        }

        public Guid Guid
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            [TargetedPatchingOptOut("Performance critical")]
            get { return _guid; }
        }

        public string Data
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            [TargetedPatchingOptOut("Performance critical")]
            get { return String.Empty; }
        }

        public string TargetName
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            [TargetedPatchingOptOut("Performance critical")]
            get { return String.Empty; }
        }

        public string PostData
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            [TargetedPatchingOptOut("Performance critical")]
            get { return String.Empty; }
        }

        /// <summary>
        /// True only when the menu's own flag is set and at least one non-null child, with a target
        /// other than None or Separator, reports enabled; for a child menu that check recurses. An
        /// empty menu, or one holding only separators, is therefore disabled.
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                if (!_enabled)
                    return false;

                foreach (IContextMenuBase item in this.Items)
                {
                    if (item != null)
                    {
                        switch (item.Target)
                        {
                            case ContextMenuItemTarget.None:
                            case ContextMenuItemTarget.Separator:
                                continue;

                            default:
                                if (item.IsEnabled)
                                    return true;
                                break;
                        }
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Fixed at ContextMenu, so IsEnabled on a parent treats this menu as an actionable child,
        /// and ToXml writes that enum's integer value.
        /// </summary>
        public ContextMenuItemTarget Target
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            [TargetedPatchingOptOut("Performance critical")]
            get { return ContextMenuItemTarget.ContextMenu; }
        }

        public string LocalisedName
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            [TargetedPatchingOptOut("Performance critical")]
            get { return _localisedName; }
        }
    }
}
