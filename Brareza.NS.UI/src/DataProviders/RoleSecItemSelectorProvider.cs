/*
 * Lists folder contents for a picker that shows only items a given role cannot already read.
 * GetGridData picks one of two paths. For the synthetic root folder it takes the top nodes of the
 * role security tree through GetItems; for any other folder it queries the folder's children
 * directly through the folder overload of Load. Both paths pass the Guids through Filter, which
 * applies a Read check for the caller and removes what the role already reads. The Guid overload
 * of Load then fetches names, images and folder flags and hands each row to a callback. Settings
 * reach an instance through the base64 state string written by GetStateString and read by
 * InitializeWithState.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Resources;
using System.Runtime.InteropServices;
using Brareza.Common;
using Brareza.Diagnostics.Utility;
using Brareza.NS.Exceptions;
using Brareza.NS.Tree;
using Brareza.NS.ItemManagement;
using Brareza.NS.Security;
using Brareza.NS.Utilities;
using Brareza.Resource.AccountManagement;
using Brareza.WebControls;
using DataAccessLayer = Brareza.NS.DataAccessLayer;

namespace Brareza.NS.UI.DataProviders {
	using System.Data.SqlClient;
	using Brareza.Common.Collections.Generic;
	using Profiling.CodeProfiling;

	/// <summary>
	/// This class is based off of ItemSelectorProvider, but adapted for our needs.
	/// </summary>
	[Guid("a0825e6b-bc59-4d6b-96fe-2cbdddb4486e")]
	public class RoleSecItemSelectorProvider : ItemSelectorProvider {
		#region enum
		/// <summary>
		/// Bit flags that shape the SQL criteria. ExcludeResources only takes effect when
		/// FoldersOnly is not also set.
		/// </summary>
		[Flags]
		internal enum EQueryFlags {
			None = 0,
			SkipHidden = 1,
			FoldersOnly = 2,
			ExcludeResources = 4
		}
		#endregion enum

		#region ctor
		public RoleSecItemSelectorProvider() : base() {}

		public RoleSecItemSelectorProvider(Guid startNodeGuid, Guid classGuid) : base(startNodeGuid, classGuid) {}
		#endregion ctor

		#region Implementation of ItemSelectorProvider
		/// <summary>
		/// Force nobody to be selected.
		/// </summary>
		public override IGridProvider GridDataProvider {
			get {
				// SelectedId is set to the empty Guid string so the grid starts with no row
				// selected.
				IGridProvider retval = new ItemSelectorProvider.GridProvider(this);
				retval.SelectedId = Guid.Empty.ToString();
				return retval;
			}
		}

		/// <summary>
		/// Tree provider whose selection starts at the role security root folder.
		/// </summary>
		public override Brareza.WebControls.ITreeViewProvider TreeDataProvider {
			get {
				// The tree opens on the synthetic root node. ShowHiddenItems picks the empty-node
				// mode: true gives HiddenOnEmptyItems, false gives Always.
				var retval = new RoleSecSelectorTreeViewProvider {
					TreeGuid = TreeGuid,
					ShowHiddenItems = ShowHiddenItems,
					ShowFoldersOnly = ShowFoldersOnly,
					ExcludeResources = ExcludeResources,
					SelectedNodeGuid = RoleSecSelectorTreeViewProvider.RootFolderGuid,
					HideOnEmptyMode = ShowHiddenItems ? HideOnEmpty.HiddenOnEmptyItems : HideOnEmpty.Always
				};
				return retval;
			}
		}

		/// <summary>
		/// Combines three booleans into EQueryFlags. For example, (true, false, true) gives
		/// SkipHidden|ExcludeResources, value 5.
		/// </summary>
		internal static EQueryFlags GetFlags(bool skipHidden, bool showFolderOnly, bool excludeResources) {
			var flags = EQueryFlags.None;

			if (skipHidden) {
				flags |= EQueryFlags.SkipHidden;
			}

			if (showFolderOnly) {
				flags |= EQueryFlags.FoldersOnly;
			}

			if (excludeResources) {
				flags |= EQueryFlags.ExcludeResources;
			}

			return flags;
		}

		private const string LogCategory = "RoleSecItemSelectorProvider";
		/// <summary>
		/// Takes the guid of the parent folder and returns a datatable of items/folders.
		/// </summary>
		/// <param name="guidCurrentFolder">guid of parent folder</param>
		/// <returns>a datatable of the sub-items of the folder</returns>
		public override DataTable GetGridData(Guid guidCurrentFolder) {
			using (var cp = CodeProfiler.StartProfiling(LogCategory, "GetGridData")) {
				if (cp != null) {
					CodeProfiler.Attach(cp, "folder", guidCurrentFolder);
				}

				DataTable dt = new DataTable("itemTable");
				dt.Columns.Add("ItemGuid", typeof(Guid));
				dt.Columns.Add("Name", typeof(string));
				// _IsFolder is 0 for folders and 1 for items (see AddRow), so an ascending sort on
				// it puts folders first.
				dt.Columns.Add("_IsFolder", typeof(int));
				dt.Columns.Add("_ItemImage", typeof(string));

				// An empty folder Guid returns the column-only table without touching the
				// database.
				if (guidCurrentFolder != Guid.Empty) {
					dt.BeginLoadData();

					// The root Guid is not a real folder, so its contents come from the role
					// security tree through GetItems rather than from a parent-folder query.
					if (guidCurrentFolder == RoleSecSelectorTreeViewProvider.RootFolderGuid) {
						// fake the root folder to contain the role security tree contents
						GetItems(TreeGuid, RoleGuid, guidCurrentFolder, GetFlags(! ShowHiddenItems, false, ExcludeResources), (guid, name, image, isFolder) => AddRow(dt, guid, name, image, isFolder));
					} else {
						// Both branches pass false for FoldersOnly, so the grid lists items and
						// folders whatever ShowFoldersOnly says. Hidden items are skipped when
						// ShowHiddenItems is false.
						Load(RoleGuid, guidCurrentFolder, GetFlags(! ShowHiddenItems, false, ExcludeResources), (guid, name, image, isFolder) => AddRow(dt, guid, name, image, isFolder));
					}

					dt.EndLoadData();
					// The PreSortBy marker is only added when a folder was actually queried.
					dt.ExtendedProperties.Add("PreSortBy", "_IsFolder");
				}

				return dt;
			}
		}

		private void AddRow(DataTable dt, Guid guid, string name, string image, bool isFolder) {
			// Folders always get the folder icon. Items use their own image, with the generic item
			// icon as the alternative handed to StringOps.Choose.
			image = isFolder ? @"/Brareza/images/icn20Folder.gif" : StringOps.Choose(image, @"/Brareza/images/icn20Item.gif");

			if (string.IsNullOrEmpty(name)) {
				// A nameless row shows its Guid in braces form only when ShowGuidOnEmptyName is
				// set. Otherwise its name stays empty.
				name = ShowGuidOnEmptyName ? guid.ToString("B") : string.Empty;
			}

			// Values follow the column order ItemGuid, Name, _IsFolder, _ItemImage.
			dt.Rows.Add(guid, name, isFolder ? 0 : 1, image);
		}

		public Guid TreeGuid { get; set; }
		public bool ShowHiddenItems { get; set; }
		public virtual bool ShowFoldersOnly { get; set; }
		public virtual bool ExcludeResources { get; set; }
		/// <summary>
		/// The role whose existing read access removes items from the list (see Filter).
		/// </summary>
		public Guid RoleGuid { get; set; }
		/// <summary>
		/// Whether to show the guid when the item has no name, e.g. some Collection files.
		/// </summary>
		internal bool ShowGuidOnEmptyName { get; set; }

		/// <summary>
		/// Load the named folder.
		/// </summary>
		/// <param name="role">filter using what style of role requirement</param>
		/// <param name="guidFolder">containing folder</param>
		/// <param name="mode">what filter should be applied</param>
		/// <param name="onItem">arg1=guid, arg2=name, arg3=image, arg4=is-folder</param>
		internal static void Load(
			Guid role,
			Guid guidFolder,
			EQueryFlags mode,
			Action<Guid, string, string, bool> onItem
		) {
			using (var cp = CodeProfiler.StartProfiling(LogCategory, "GetGridDataBySql")) {
				if (cp != null) {
					CodeProfiler.Attach(cp, "folder", guidFolder);
					CodeProfiler.Attach(cp, "mode", mode);
				}

				// crit starts null and each += appends one clause. Concatenating null with a
				// string yields the string, so with no flags set crit stays null and adds nothing
				// to the query.
				string crit = null;

				// make sure doing it this way acts right for any of the flags.
				if ((mode & EQueryFlags.FoldersOnly) != 0) {
					crit += " and ifo.IsFolder != 0";
				}

				if ((mode & EQueryFlags.SkipHidden) != 0) {
					crit += " and (iv.Attributes & 1) = 0";
				}

				// Resource exclusion depends on the left join to ItemResourceType built below; a
				// null rt.Guid means the item has no resource type row. When FoldersOnly is set,
				// both the join and this clause are left out.
				if (((mode & EQueryFlags.ExcludeResources) != 0) && ((mode & EQueryFlags.FoldersOnly) == 0)) {
					crit += " and rt.Guid is null";
				}

				// Only the Guids of direct children of @folder are used from this query. Names and
				// images come from the Guid overload of Load after filtering.
				string sqlCmd =
						"select ifo.ItemGuid as [Guid], iv.Name, ipre.ImageUrl, ifo.IsFolder from ItemFolder ifo\n" +
						" join Item iv on iv.Guid = ifo.ItemGuid\n" +
						" left join ItemPresentation ipre on ipre.Guid = iv.Guid" +
						(((mode & EQueryFlags.ExcludeResources) != 0) && ((mode & EQueryFlags.FoldersOnly) == 0)
							 ? "\n left join ItemResourceType rt on rt.Guid = iv.Guid" : null
						) + " where ifo.ParentFolderGuid = @folder\n"
						+ crit;

				var guids = Brareza.NS.DataAccessLayer.DatabaseAbilities.ExecuteGuidSet(sqlCmd, 15, "@folder", guidFolder);

				if (cp != null) {
					CodeProfiler.AttachCountOf<Guid>(cp, "guids", guids);
				}

				// Filtering runs before the detail query, so only the remaining candidates are
				// loaded.
				guids = Filter(guids, role);

				if (guids != null && guids.Count > 0) {
					// No flags are passed on, because the criteria were already applied in the
					// folder query above.
					Load(guids, EQueryFlags.None, onItem);
				}
			}
		}

		/// <summary>
		/// Loads names, images and folder flags for an explicit Guid set. It calls onItem once per
		/// row in query order: folders first, then by database name. A null or empty set returns
		/// before any query runs.
		/// </summary>
		internal static void Load(
			ICollection<Guid> guids,
			EQueryFlags mode,
			Action<Guid, string, string, bool> onItem
		) {
			using (var cp = CodeProfiler.StartProfiling(LogCategory, "Load")) {
			if (cp != null) {
				CodeProfiler.AttachCountOf<Guid>(cp, "guids", guids);
				CodeProfiler.Attach(cp, "mode", mode);
			}

			if (guids == null || guids.Count <= 0) return;

			string crit = null;

			// make sure doing it this way acts right for any of the flags.
			if ((mode & EQueryFlags.FoldersOnly) != 0) {
				crit += " and ifo.IsFolder != 0";
			}

			if ((mode & EQueryFlags.SkipHidden) != 0) {
				crit += " and (iv.Attributes & 1) = 0";
			}

			if (((mode & EQueryFlags.ExcludeResources) != 0) && ((mode & EQueryFlags.FoldersOnly) == 0)) {
				crit += " and rt.Guid is null";
			}

			// Localized names are fetched once for the whole set before the query, so each row can
			// look up its name by Guid.
			var names = StringManager2.GetItemStringsAsSimpleMap(guids, "item.name", CultureChain.LocalizationCultureInfo, true);

					// The Guids travel as one comma-joined parameter that a database function
					// turns back into a table, so the statement text does not grow with the size
					// of the set.
					string sqlCmd =
						"select ifo.ItemGuid as [Guid], iv.Name, ipre.ImageUrl, ifo.IsFolder from dbo.fnListToGuidTableDal2(@guids) t\n" +
						" join ItemFolder ifo on ifo.ItemGuid=t.ui\n" +
						" join Item iv on iv.Guid = ifo.ItemGuid\n" +
						" left join ItemPresentation ipre on ipre.Guid = iv.Guid";

				if (((mode & EQueryFlags.ExcludeResources) != 0) && ((mode & EQueryFlags.FoldersOnly) == 0)) {
					sqlCmd +=
						"\n left join ItemResourceType rt on rt.Guid = iv.Guid";
				}

				if (crit != null) {
					// (1=1) lets every collected criterion keep its leading "and".
					sqlCmd += " where (1=1)" + crit;
				}

				// IsFolder desc puts folders ahead of items. The name ordering uses the database
				// name, not the localized one passed to onItem.
				sqlCmd += "\n order by ifo.IsFolder desc, iv.Name";

				Brareza.NS.DataAccessLayer.DatabaseAbilities.ExecuteContainer<int>(
					sqlCmd,
					0,
					(SqlDataReader reader, int dummy) => {
						var guid = reader.GetGuid(0);

						// prefer the localized name, else fall back to the name in the database.
						string name = names[guid] ?? (reader.IsDBNull(1) ? null : reader.GetString(1));

						// Column 3 is read with GetBoolean, so IsFolder has to come back as a bit
						// value. Nulls in the name and image columns become null strings.
						onItem(
							guid,
							name,
							reader.IsDBNull(2) ? null : reader.GetString(2),
							reader.GetBoolean(3)
							);
					},
					"@guids",
					GuidOps.Glue(guids, ',')
				);
			}
		}

		/// <summary>
		/// Collects a folder's child Guids and icons from the tree. For the synthetic root it uses
		/// the top-level nodes of a RoleSecTreeViewProvider configured from the flags; otherwise it
		/// uses the one-level fragment under the folder. The Guids are then filtered for the role
		/// and loaded, and each row's image is replaced by the tree's icon where one was recorded.
		/// </summary>
		internal static void GetItems(
			Guid treeGuid,
			Guid role,
			Guid guidCurrentFolder,
			EQueryFlags mode,
			Action<Guid, string, string, bool> onItem
		) {
			Guid guidId;

			using (var cp = CodeProfiler.StartProfiling(LogCategory, "GetItems")) {
				if (cp != null) {
					CodeProfiler.Attach(cp, "folder", guidCurrentFolder);
					CodeProfiler.Attach(cp, "mode", mode);
				}

				NullableDictionary<Guid, string> dicItemImages = null;

				ISet<Guid> keepers = null;

				if (guidCurrentFolder == RoleSecSelectorTreeViewProvider.RootFolderGuid) {
					var treeProvider = new RoleSecTreeViewProvider {
						TreeGuid = treeGuid,
						ShowHiddenItems = (mode & EQueryFlags.SkipHidden) == 0,
						ShowFoldersOnly = (mode & EQueryFlags.FoldersOnly) != 0,
						ExcludeResources = (mode & EQueryFlags.ExcludeResources) != 0,
					};

					// Depth 0 requests the top-level nodes. Node Ids that do not parse as Guids
					// are skipped.
					var treeNodes = treeProvider.GetTreeNodes(0);
					foreach (var node in treeNodes) {
						if (GuidOps.TryParse(node.Id, out guidId)) {
							// The set and the image map are created lazily. If no node qualifies,
							// both stay null, and Filter and Load receive nothing to work on.
							if (keepers == null) {
								keepers = new Set<Guid>(5);
							}
							keepers.Add(guidId);

							if (dicItemImages == null) {
								dicItemImages = new NullableDictionary<Guid, string>(5);
							}

							dicItemImages[guidId] = node.ImageUrl;
						}
					}
				} else {
					// The folder is loaded ignoring security, and only when it exists is the tree
					// consulted. An unknown Guid yields no rows.
					var item = Item.GetItem<Folder>(guidCurrentFolder, ItemLoadFlags.IgnoreSecurity);

					if (item != null) {
						var tb = GetTreeBuilder(treeGuid, mode);

						// A fragment one level deep holds the folder's direct children. The
						// folder's node is looked up by folder Guid and tree Guid together.
						var tf = tb.RetrieveFragment(guidCurrentFolder, 1 /* kLevel */);
						TreeNode tn;
						tf.NodeLookup.TryGetValue(new TreeNodeId(guidCurrentFolder, treeGuid), out tn);

						if (tn != null && tn.Children.Count != 0) {
							foreach (TreeNode child in tn.Children) {
								if (keepers == null) {
									keepers = new Set<Guid>(tn.Children.Count);
								}
								keepers.Add(child.Id.EntityId);

								if (dicItemImages == null) {
									dicItemImages = new NullableDictionary<Guid, string>(5);
								}

								dicItemImages[child.Id.EntityId] = child.Image;
							}
						}
					}
				}

				keepers = Filter(keepers, role);

				if (keepers != null && keepers.Count > 0) {
					// A recorded tree icon takes precedence over the database image. Here mode is
					// passed on, so the detail query applies the same criteria again.
					Load(keepers, mode, (guid, name, image, isFolder) => onItem(guid, name, StringOps.Choose(dicItemImages != null ? dicItemImages[guid] : null, image), isFolder));
				}
			}
		}

		/// <summary>
		/// Configures the tree builder for the given tree. When it is a query-based builder,
		/// resources are always excluded whatever the ExcludeResources flag says, and hidden items
		/// are excluded only with SkipHidden.
		/// </summary>
		private static TreeBuilder GetTreeBuilder(Guid treeGuid, EQueryFlags mode) {
			TreeBuilder retval = TreeBuilder.GetBuilder(treeGuid, new Hashtable());

			var queryItemTreeBuilder = retval as QueryItemTreeBuilder;
			if (null != queryItemTreeBuilder) {
				queryItemTreeBuilder.ExcludeResources = true;
				queryItemTreeBuilder.ExcludeHidden = ((mode & EQueryFlags.SkipHidden) != 0);
				queryItemTreeBuilder.ExcludeWithoutPresentation = false;
			}

			retval.ShowGuidOnEmptyName = true;
			// The empty-node mode follows SkipHidden in the same way TreeDataProvider follows
			// ShowHiddenItems.
			retval.HideOnEmptyMode = ((mode & EQueryFlags.SkipHidden) == 0) ? HideOnEmpty.HiddenOnEmptyItems : HideOnEmpty.Always;
			return retval;
		}

		/// <summary>
		/// Returns the Guids that pass a Read demand for the caller and that the role cannot
		/// already read; administrators skip the caller demand. With an empty role Guid only the
		/// caller demand applies. Null or empty input is returned as is.
		/// </summary>
		internal static ISet<Guid> Filter(
			ISet<Guid> guids,
			Guid role
		) {
			using (var cp = CodeProfiler.StartProfiling(LogCategory, "Filter")) {
				if (cp != null) {
					CodeProfiler.AttachCountOf<Guid>(cp, "guids", guids);
					CodeProfiler.AttachNotEmpty(cp, "role", role);
				}

				// if we have guids
				if (guids != null && guids.Count > 0) {
					// and we are not admin
					if (! SecurityTrusteeManager.IsAlvovioAdministrator) {
						guids = SecurityCache.Demand(
							guids,
							SecurityConstantSets.Read
						);
						if (cp != null) {
							CodeProfiler.Attach(cp, "demanded", guids);
						}
					}

					// and we have items and a role to demand for
					if (guids != null && guids.Count >= 0 && role != Guid.Empty) {
						// The role is passed as the only trustee, as its Guid in upper-case braces
						// form.
						var trustees = new Set<string> { role.ToString("B").ToUpperInvariant() };
						ISet<Guid> _guids = SecurityCache.Demand(
							guids,
							SecurityConstantSets.Read,
							trustees
						);
						if (null != cp) {
							CodeProfiler.AttachCountOf<Guid>(cp, "readable", _guids);
						}

						// If the role can read at least as many Guids as remain, the result is the
						// empty set. Otherwise the result is the remaining Guids minus those the
						// role reads. For example, 5 candidates with 2 readable by the role leaves
						// 3.
						if (null != _guids && null != guids && _guids.Count >= guids.Count) {
							guids = EmptySet<Guid>.Instance;
						} else {
							guids = Set<Guid>.Difference(guids, _guids);
						}
						if (null != cp) {
							CodeProfiler.AttachCountOf<Guid>(cp, "candidates", guids);
						}
					}
				}

				return guids;
			}
		}

		#endregion

		#region Overrides of DataProviderBase
		/// <summary>
		/// This gets called when your dataprovider is instantiated and readied for use.  The stateString
		/// is what GetStateString() returns
		/// </summary>
		/// <param name="stateString"></param>
		public override void InitializeWithState(string stateString) {
			// Reads the array GetStateString writes: six required entries in fixed order, plus an
			// optional seventh for ShowGuidOnEmptyName.
			object[] ary;

			try {
				// A payload that is not an object array is rethrown as a BrireRenException that
				// keeps the cast error.
				ary = (object[])ActivationHelper.DeserializeStateDataFromBase64String(stateString);
			} catch (InvalidCastException ex) {
				throw new BrireRenException("Could not cast state data to an object array.", ex);
			}

			if (ary.Length < 6) {
				throw new BrireRenException("There should be 6 items in the state string data.");
			}

			try {
				TreeGuid = (Guid)ary[0];
				ItemClassGuid = (Guid)ary[1];
				ShowHiddenItems = (bool)ary[2];
				ShowFoldersOnly = (bool)ary[3];
				ExcludeResources = (bool)ary[4];
				RoleGuid = (Guid)ary[5];
				// The length check short-circuits, so state from the six-argument overload leaves
				// ShowGuidOnEmptyName false.
				ShowGuidOnEmptyName = ary.Length > 6 && (bool)ary[6];
			} catch (Exception) {
				// A wrong type in any slot becomes one BrireRenException. Properties assigned
				// before the failing slot keep their new values.
				throw new BrireRenException("Found unexpected value types in state string. Should be (Guid, Guid, bool, bool, bool, Guid).");
			}
		}

		/// <summary>
		/// Gets the state string.
		/// </summary>
		/// <param name="guidTree">The tree GUID.</param>
		/// <param name="classGuid">The class GUID.</param>
		/// <param name="bShowHiddenItems">if set to <c>true</c> [b show hidden items].</param>
		/// <param name="bShowFoldersOnly">if set to <c>true</c> [b show folders only].</param>
		/// <param name="bExcludeResources">if set to <c>true</c> [b exclude resources].</param>
		/// <param name="guidRoleToExclude"></param>
		public static string GetStateString(Guid guidTree, Guid classGuid, bool bShowHiddenItems, bool bShowFoldersOnly, bool bExcludeResources, Guid guidRoleToExclude) {
			// The entry order must match the indexes InitializeWithState reads back.
			return ActivationHelper.SerializeStateDataToBase64String(new object[] {guidTree, classGuid, bShowHiddenItems, bShowFoldersOnly, bExcludeResources, guidRoleToExclude});
		}

		/// <summary>
		/// Gets the state string.
		/// </summary>
		/// <param name="guidTree">The tree GUID.</param>
		/// <param name="classGuid">The class GUID.</param>
		/// <param name="bShowHiddenItems">if set to <c>true</c> [b show hidden items].</param>
		/// <param name="bShowFoldersOnly">if set to <c>true</c> [b show folders only].</param>
		/// <param name="bExcludeResources">if set to <c>true</c> [b exclude resources].</param>
		/// <param name="guidRoleToExclude"></param>
		/// <param name="showGuidOnEmptyName"></param>
		public static string GetStateString(Guid guidTree, Guid classGuid, bool bShowHiddenItems, bool bShowFoldersOnly, bool bExcludeResources, Guid guidRoleToExclude, bool showGuidOnEmptyName) {
			// The seventh entry is read back into ShowGuidOnEmptyName.
			return ActivationHelper.SerializeStateDataToBase64String(new object[] {guidTree, classGuid, bShowHiddenItems, bShowFoldersOnly, bExcludeResources, guidRoleToExclude, showGuidOnEmptyName});
		}

		#endregion
	}
}
