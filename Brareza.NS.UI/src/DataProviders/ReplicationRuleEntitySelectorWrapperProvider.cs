/*
 * Checks and names the guids picked for a replication rule filter, by item, role or privilege.
 * ValidateSelection keeps only guids that exist; items also go through the security cache with the
 * Read permission. GetSelection pairs guids with display names. Role and privilege lists are
 * loaded from the security data layer on first use and kept in the instance. The rule type fixed
 * in the constructor picks the branch, and types without a branch reach the default case and
 * throw.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using Brareza.Common.Collections.Generic;
using Brareza.NS.ContextManagement;
using Brareza.NS.ItemManagement;
using Brareza.NS.Replication;
using Brareza.NS.Security;
using Brareza.NS.UI.Controls.SelectorWrappers.Selection;
using Brareza.NS.Utilities;

namespace Brareza.NS.UI.DataProviders
{
	public class ReplicationRuleEntitySelectorWrapperProvider : ISelectorWrapperSelectionProvider
	{
		#region Constructors

		/// <summary>
		/// Only the four filter rule types are accepted; any other throws ArgumentException at
		/// construction.
		/// </summary>
		public ReplicationRuleEntitySelectorWrapperProvider(ReplicationRuleType ruleType)
			: base()
		{
			if (ruleType != ReplicationRuleType.FilterByOrganization
				&& ruleType != ReplicationRuleType.FilterByItem
				&& ruleType != ReplicationRuleType.FilterByPrivileges
				&& ruleType != ReplicationRuleType.FilterByRole)
			{
				throw new ArgumentException(string.Format("This provider does not support replication rule type: {0}.", ruleType));
			}
			_ruleType = ruleType;
		}

		#endregion

		#region Members
			
		private ReplicationRuleType _ruleType;
		/// <summary>
		/// Loaded together with _privilegeGuids; if either is null, the next access reloads both.
		/// </summary>
		private List<BrarezaString> _privilegeStrings;
		private List<Guid> _privilegeGuids;
		private Dictionary<Guid, string> _rolesDict;	/* no need to pair with LangIndValue, unique list. */
		private List<Guid> _roleGuids;

		#endregion

		#region Properties

		/// <summary>
		/// Each read triggers the lazy load, so callers never get null.
		/// </summary>
		private List<BrarezaString> PrivilegeStrings
		{
			get
			{
				InitPrivilegeStrings();
				return _privilegeStrings;
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Queries privileges under a database context only when a cached list is missing. A null
		/// or empty table still leaves both fields as empty lists, so the query is not repeated.
		/// </summary>
		private void InitPrivilegeStrings()
		{
			if( (_privilegeStrings == null) || (_privilegeGuids == null) )
			{
				List<BrarezaString> strings = new List<BrarezaString>();
				List<Guid> guids = new List<Guid>();
				DataTable table = null;

				using (DatabaseContext.GetContext(false))
				{
					table = Brareza.NS.Security.DataAccessLayer.SecurityDataAccessLayer.Instance.spGetSecurityPrivileges();
				}
				if( table != null )
				{
					foreach( DataRow row in table.Rows )
					{
						Guid guid = (Guid)row["Guid"];
						string privilegeName = (string)row["Name"]; 
						// A null name becomes an empty string, so every row gets a BrarezaString.
						strings.Add(new BrarezaString(guid, (privilegeName == null ? string.Empty : privilegeName)));
						guids.Add(guid);
					}
					// Localizing and sorting work on the strings, while the guid list keeps table
					// order for existence checks.
					LocalizeAndSortPrivilegeStrings(ref strings);
				}
				_privilegeStrings = strings;
				_privilegeGuids = guids;
			}
		}

		/// <summary>
		/// Returns the input guids found in the loaded list, in input order. Duplicates in the
		/// input are kept and unknown guids are dropped; each check is a linear scan.
		/// </summary>
		private List<Guid> PrivilegesExist(IEnumerable<Guid> privilegeGuidsToCheck)
		{
			InitPrivilegeStrings();

			List<Guid> privilegeGuids = new List<Guid>();
			foreach (Guid privilegeGuid in privilegeGuidsToCheck)
			{
				if (_privilegeGuids.Contains(privilegeGuid))
				{
					privilegeGuids.Add(privilegeGuid);
				}
			}
			return privilegeGuids;
		}


		private Dictionary<Guid, string> RolesDict
		{
			get
			{
				InitRolesDict();
				return _rolesDict;
			}
		}

		/// <summary>
		/// Same lazy pattern as the privileges. A role guid seen twice keeps the last name in the
		/// dictionary but appears twice in _roleGuids.
		/// </summary>
		private void InitRolesDict()
		{
			if( (_rolesDict == null) || (_roleGuids == null) )
			{
				Dictionary<Guid, string> dict = new Dictionary<Guid, string>();
				List<Guid> guids = new List<Guid>();
				DataTable table = null;

				using (DatabaseContext.GetContext(false))
				{
					table = Brareza.NS.Security.DataAccessLayer.SecurityDataAccessLayer.Instance.spGetSecurityRoles();
				}
				if( table != null )
				{
					foreach( DataRow row in table.Rows )
					{
						Guid roleGuid = (Guid)row["Guid"];
						string roleName = (string)row["Name"]; 
						dict[roleGuid] = (roleName == null ? string.Empty : roleName);
						guids.Add(roleGuid);
					}
				}
				_roleGuids = guids;
				_rolesDict = dict;
			}
		}

		/// <summary>
		/// Filters against the role guid list the same way PrivilegesExist does.
		/// </summary>
		private List<Guid> RolesExist(IEnumerable<Guid> roleGuidsToCheck)
		{
			InitRolesDict();

			List<Guid> roleGuids = new List<Guid>();
			foreach (Guid roleGuid in roleGuidsToCheck)
			{
				if (_roleGuids.Contains(roleGuid))
				{
					roleGuids.Add(roleGuid);
				}
			}
			return roleGuids;
		}

		#endregion

		#region ISelectorWrapperSelectionProvider Members

		public Brareza.Common.Collections.Generic.ISet<Guid> ValidateSelection(IEnumerable<Guid> guids)	// UUID == GUID
		{
			if (guids == null)
			{
				throw new ArgumentNullException("guids");
			}

			// An empty input returns an empty set without touching the database or the caches.
			if (IsGuidListEmpty(guids))
			{
				return new Set<Guid>();
			}

			switch (_ruleType)
			{
				// Items are first reduced to existing ones, then passed with the Read permission
				// constant to SecurityCache.DemandForItems, whose set is returned as it is.
				case ReplicationRuleType.FilterByItem:
					// items
					IList<Guid> itemGuids = Item.ItemsExist(guids);
					return SecurityCache.DemandForItems(itemGuids, new Guid[] { SecurityPermissionConstant.Read }, true);
				case ReplicationRuleType.FilterByRole:
					// roles
					IList<Guid> roleGuids = this.RolesExist(guids);
					// Wrapping the list in a set drops duplicate guids from the input.
					return new Set<Guid>(roleGuids);
				case ReplicationRuleType.FilterByPrivileges:
					// privileges
					IList<Guid> privilegeGuids = this.PrivilegesExist(guids);
					return new Set<Guid>(privilegeGuids);
				default:
					throw new InvalidOperationException("Selection entity type must be either 'Item', 'Privilege', or 'Role'.");
			}
		}
		
		/// <summary>
		/// Output order follows each branch: items as StringManager2 returns them, roles and
		/// privileges in input order.
		/// </summary>
		public IList<SelectorWrapperSelectedItem> GetSelection(IEnumerable<Guid> guids)
		{
			IList<SelectorWrapperSelectedItem> displayData = new List<SelectorWrapperSelectedItem>();
			if (IsGuidListEmpty(guids))
			{
				return new System.Collections.Generic.List<SelectorWrapperSelectedItem>();
			}
			switch (_ruleType)
			{
				case ReplicationRuleType.FilterByItem:
					// items
					List<BrarezaString> itemStringLookups = new List<BrarezaString>();
					foreach (Guid g in guids)
					{
						// Each lookup asks for the item.name string of the item guid; a null
						// result becomes an empty name.
						itemStringLookups.Add(new BrarezaString(g, "item.name"));
					}
					List<BrarezaString> itemStrings = StringManager2.GetStrings(itemStringLookups);
					foreach (BrarezaString asRef in itemStrings)
					{
						displayData.Add(new SelectorWrapperSelectedItem(asRef.BaseGuid, (asRef.String == null ? string.Empty : asRef.String)));
					}
					break;
				case ReplicationRuleType.FilterByRole:
					foreach (Guid g in guids)
					{
						// An unknown role guid throws KeyNotFoundException from the indexer, so
						// guids should pass ValidateSelection first.
						displayData.Add(new SelectorWrapperSelectedItem(g, this.RolesDict[g]));
					}
					break;
				case ReplicationRuleType.FilterByPrivileges:
					foreach (Guid g in guids)
					{
						// Scans the whole privilege list for each guid. Unknown guids add nothing,
						// and the name comes from StringRef rather than String.
						foreach (BrarezaString asRef in this.PrivilegeStrings)
						{
							if (g == asRef.BaseGuid)
							{
								displayData.Add(new SelectorWrapperSelectedItem(g, (asRef.StringRef == null ? string.Empty : asRef.StringRef)));
							}
						}
					}
					break;
				default:
					throw new InvalidOperationException("Selection entity type must be either 'Item', 'Privilege', or 'Role'.");
			}
			return displayData;
		}

		#endregion

		#region Private Methods

		private void LocalizeAndSortPrivilegeStrings(ref List<BrarezaString> lookups)
		{
			List<BrarezaString> localizedList = StringManager2.GetStrings(lookups);
			localizedList.Sort(
				delegate(BrarezaString left, BrarezaString right)
				{
					// Null strings sort first, then the rest compare case-insensitively in the
					// current UI culture, e.g. null, "alpha", "Beta".
					if (left.String == null && right.String == null)
					{
						return 0;
					}
					if (left.String == null)
					{
						return -1;
					}
					if (right.String == null)
					{
						return 1;
					}
					return string.Compare(left.String, right.String,
										  true,
										  System.Globalization.CultureInfo.CurrentUICulture);
				});
		}

		/// <summary>
		/// Reads at most one element, so a lazy sequence is only started, not enumerated in full.
		/// </summary>
		private static bool IsGuidListEmpty(IEnumerable<Guid> guids)
		{
			bool result = true;
			foreach (Guid g in guids)
			{
				result = false;
				break;
			}
			return result;
		}

		#endregion
	}
}
