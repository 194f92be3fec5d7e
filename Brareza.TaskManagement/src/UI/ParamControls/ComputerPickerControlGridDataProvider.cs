/*
 * Builds the rows of the computer picker's selected-items grid from a set of selected GUIDs, with
 * a name, a description and a drilldown URL for each. Each GUID is looked up first among the
 * target devices. Otherwise it is loaded as an item, and for a scope collection or a resource
 * target the members are summed up as a count plus the first five names. When a task version GUID
 * is given, the task is loaded lazily and its capable computers are fetched once. They are then
 * used to mark incapable devices or to count them. Resource strings are cached, and the cache is
 * cleared on each LoadData.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Web;
using Brareza.Common.Collections.Generic;
using Brareza.DotNetLib;
using Brareza.DotNetLib.Collections;
using Brareza.NS;
using Brareza.NS.Exceptions;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.Scoping;
using Brareza.NS.StandardItems.Collection.Scoping;
using Brareza.NS.Targeting;
using Brareza.NS.Utilities;
using Brareza.Profiling.CodeProfiling;
using Brareza.TaskManagement.ClientTask;
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.Data;
using Brareza.TaskManagement.UI.Controls.Grid;

namespace Brareza.TaskManagement.UI.ParamControls
{
	[Guid("8805381d-929d-4551-ad38-f1c993f3998c")]
	public class ComputerPickerControlGridDataProvider : Controls.Grid.IGridDataTableProvider
	{
		private const string LogCategory = "Brareza.TaskManagement.ComputerPickerControl";
		private static readonly BrarezaResourceManager _rm = BrarezaResourceManager.GetResourceManager(typeof(ComputerPickerControl));
		/// <summary>
		/// Task loads a version only when this value differs from Guid.Empty. Without a task,
		/// CapableComputers stays null and no capability checks run.
		/// </summary>
		protected TaskVersionGuid m_taskVersionGuid = TaskVersionGuid.EmptyTask;

		#region Task-specific
		protected IBaseTask m_task;
		internal object SyncRoot { get { return this; } }
		protected virtual IClientTask Task
		{
			get
			{
				// Double-checked lock on this instance. If the loaded version is not an
				// IClientTask it is still cached, and Task returns null on every call.
				if (m_task != null) return m_task as IClientTask;

				lock(SyncRoot)
				{
					if (m_task != null) return m_task as IClientTask;

					if (m_taskVersionGuid != Guid.Empty)
						m_task = (IBaseTask)VersionItem.GetVersion(m_taskVersionGuid);
					return m_task as IClientTask;
				}
			}
		}
		protected Brareza.Common.Collections.Generic.ISet<Guid> m_capableComputers;
		protected bool m_bCapableComputersLoaded;
		protected Brareza.Common.Collections.Generic.ISet<Guid> CapableComputers
		{
			get
			{
				// The separate loaded flag lets a null result (no task, or the task returned null)
				// be cached instead of fetched again. Callers treat null as meaning no capability
				// filter.
				if (m_bCapableComputersLoaded) return m_capableComputers;

				using (CodeProfiler profiler = CodeProfiler.StartProfiling(LogCategory, "GetCapableComputers"))
				{
					IClientTask itask = Task;
					if (itask != null)
						m_capableComputers = itask.GetComputersCapableOfRunningThisTask();

					m_bCapableComputersLoaded = true;
				}

				return m_capableComputers;
			}
		}
		#endregion

		[Obsolete("This class has features that require a TaskVersionGuid - please use the other constructor")]
		public ComputerPickerControlGridDataProvider() { }

		public ComputerPickerControlGridDataProvider(TaskVersionGuid taskVersionGuid)
		{
			m_taskVersionGuid = taskVersionGuid;
		}

		#region Selected Items

		[Obsolete("Do not use this property.  Use the Set SelectedItemSet")]
		public List<Guid> SelectedItems
		{
			get
			{
				EventLog.ReportWarning("ComputerPickerControlGridDataProvider.SelectedItems.get(): Accessing SelectedItems is not recommended.  Use SelectedItemSet instead");
				// The getter refills the existing legacy list in place from the set. If the list
				// was never assigned it stays null.
				if (m_selectedItems != null)
				{	// don't reinstantiate
					m_selectedItems.Clear();
					if (null != SelectedItemsSet) m_selectedItems.AddRange(SelectedItemsSet);
				}
				return m_selectedItems;
			}
			set
			{
				EventLog.ReportWarning("ComputerPickerControlGridDataProvider.SelectedItems.set(): Accessing SelectedItems is not recommended.  Use SelectedItemSet instead");
				m_selectedItems = value;
				// The setter replaces the set with a new one filled from the list, so later
				// changes to the list reach the set only through another set.
				SelectedItemsSet = new Set<Guid>();
				if (m_selectedItems != null) SelectedItemsSet.AddRange(m_selectedItems);
			}
		}
		[Obsolete("Do not use this property.  Use the Set m_selectedItemSet")]
		protected List<Guid> m_selectedItems;

		public Set<Guid> SelectedItemsSet
		{
			get => m_selectedItemsSet;
			// Null is refused so that AddSelectedItems, RemoveSelectedItems and LoadData can
			// enumerate the set without checks.
			set => m_selectedItemsSet = value ?? throw new ArgumentNullException("value");
		}
		protected Set<Guid> m_selectedItemsSet = new Set<Guid>();

		public virtual void AddSelectedItems(List<Guid> items)
		{
			SelectedItemsSet.AddRange(items);
		}

		public virtual void RemoveSelectedItems(List<Guid> items)
		{
			SelectedItemsSet.RemoveRange(items);
		}

		protected virtual DataTable CreateNewSelectedItemsDataTable()
		{
			// The column names here must match the ones AddItemToGrid writes.
			var selectedItemsDT = new DataTable
			{
				Columns =
				{
					"ItemGuid",
					"DrilldownUrl",
					"Name",
					"Description"
				}
			};
			return selectedItemsDT;
		}
		#endregion Selected Items

		#region Devices

		/// <summary>
		/// This dictionary stores both Computers and other Devices.
		/// </summary>
		[Obsolete("Avoid using 'wrapped guid constructs', use TargetDevices")]
		protected Dictionary<BrarezaResourceGuid, TaskTargetDeviceEntry> Devices
		{
			get { return m_devices ?? (m_devices = TaskTargetDeviceCache.GetAllDevices()); }
		}
		protected Dictionary<BrarezaResourceGuid, TaskTargetDeviceEntry> m_devices;

		protected IDictionary<System.Guid, TaskTargetDeviceEntry> TargetDevices => _tdevices ?? (_tdevices = TaskTargetDeviceCache.GetTargetDevices());
		private IDictionary<System.Guid, TaskTargetDeviceEntry> _tdevices;

		#endregion Devices

		#region Base-functionality overrides

		[Obsolete("This function should not be used.  Use the version that takes a set of GUIDs")]
		protected virtual void CreateNameAndDescriptionFromList(IResourceList resourceList, out string name, out string description)
		{
			using (CodeProfiler profiler = CodeProfiler.StartProfiling(LogCategory, "CreateNameAndDescriptionFromList"))
			{
				// The name is the formatted member count. The description is the count of
				// incapable members when there are any, and otherwise the first five member names
				// separated by commas.
				name = string.Format(GetResourceString("resourceTargetDescription"), resourceList.Count);
				description = string.Empty;

				// RTCS - check 'capable' count
				if (null != CapableComputers)
				{
					Set<Guid> candidates = new Set<Guid>(resourceList.Keys);
					// Removing the capable computers from the members leaves only the incapable
					// ones.
					candidates.RemoveRange(CapableComputers);

					if (candidates.Count > 0)
						description = string.Format(GetResourceString("notCapableOfRunningTaskFormat"), candidates.Count);
				}

				if (string.Empty == description)
				{
					StringWriter sw = new StringWriter();
					int i = 0;
					foreach (Guid guid in resourceList.Keys)
					{
						if (0 != i) sw.Write(", ");
						sw.Write(Item.GetName(guid));
						if (5 == ++i) break;
					}
					description = sw.ToString();
				}
			}
		}

		protected virtual void CreateNameAndDescriptionFromList(string baseText, Brareza.Common.Collections.Generic.ISet<Guid> resourceList, out string name, out string description)
		{
			using (CodeProfiler profiler = CodeProfiler.StartProfiling(LogCategory, "CreateNameAndDescriptionFromList"))
			{
				// Fetched once up front so that member names can be looked up by GUID below.
				var targets = TaskTargetDeviceCache.GetTargetDevices();

				// This first name uses the count from before filtering. It is replaced only when
				// some filtered resources are incapable. Example: 10 filtered resources of which 8
				// are capable give a name with 8 and a description counting 2.
				name = string.Format(baseText, resourceList.Count);
				description = string.Empty;

				// Filter the resources down - since we're not dealing with non-resources obviously, we just need the resource guids
				resourceList = TaskTargetDeviceCache.FilterResources(resourceList);
				if (profiler != null) CodeProfiler.AttachCountOf(profiler, "resources", resourceList);

				// RTCS - check 'capable' count
				if (null!=CapableComputers)
				{
					Brareza.Common.Collections.Generic.ISet<Guid> candidates = new Set<Guid>(resourceList);
					candidates.Intersect(CapableComputers);

					if (candidates.Count != resourceList.Count)
					{
						name = string.Format(baseText, candidates.Count);
						description = string.Format(GetResourceString("notCapableOfRunningTaskFormat"), resourceList.Count - candidates.Count);
					}
				}

				if (string.IsNullOrEmpty(description))
				{
					var sb = new StringBuilder(512);
					int i = 0;
					foreach (var guid in resourceList)
					{
						if (i>0) sb.Append(", ");
						// Every filtered GUID must be present in targets; a missing key throws
						// KeyNotFoundException, which AddItemToGrid does not catch.
						sb.Append(targets[guid].Name);
						if (5<=++i)
							break;
					}
					description = sb.ToString();
					// Above five resources, the listed names are wrapped in the "moreComputers"
					// format, or left as they are when that resource is missing.
					if (resourceList.Count>5)
						description = string.Format(_rm.GetString("moreComputers")??"{0}", description);
				}
			}
		}

		protected virtual string BuildDescription(TaskTargetDeviceEntry entry)
		{
			// Gives "prefix - (domain, ip)", "prefix - (domain)", "prefix - (ip)", or just the
			// prefix when neither value is present.
			string prefix = GetResourceString(entry.IsComputerResource ? "computer" : "otherDevice");

			var domain = entry.Domain;
			bool hasDomain = !string.IsNullOrEmpty(domain);

			var ip = entry.IPAddress;
			bool hasIp = !string.IsNullOrEmpty(ip);

			if (!hasDomain && !hasIp) return prefix;
			
			string result = prefix + " - (";
			if (hasDomain) result += domain;
			if (!hasIp) return result + ")";

			if (hasDomain) result += ", ";
			return result + ip + ")";
		}

		private string GetResourceString(string key)
		{
			try
			{
				// On a cache miss the string is read from Resources and stored, with a missing
				// resource stored as empty text so it is not looked up again. If the cache access
				// throws, the string is read directly and not cached.
				var s = _stringCache[key];
				if (s != null) return s;

				s = Resources.GetString(key) ?? string.Empty;
				_stringCache[key] = s;
				return s;
			}
			catch
			{
			}

			return Resources.GetString(key);
		}

		readonly NullableDictionary<string, string> _stringCache = new NullableDictionary<string, string>(128); 

		protected virtual void AddItemToGrid(DataTable dt, Guid itemGuid)
		{
			try
			{
				DataRow newRow = dt.NewRow();
				newRow["ItemGuid"] = itemGuid;

				string name, description;
				string drilldownurl = string.Empty;
				
				TaskTargetDeviceEntry entry;
				// Target devices take precedence; the item store is queried only for GUIDs that
				// are not devices.
				if (TargetDevices.TryGetValue(itemGuid, out entry))
				{
					name = entry.Name;
					description = BuildDescription(entry);
					
					drilldownurl = TaskExecutionInstance.GetResourceManagerUrl(entry.Guid);

					// RTCS - check 'capable' count
					if (null != CapableComputers && !CapableComputers.Contains(itemGuid))
						description = GetResourceString("notCapableOfRunningTask");
				}
				else
				{
					IItem item;
					if (Item.TryGetItem(itemGuid, out item))
					{
						if (item is IScopeCollection)
						{
							using (CodeProfiler profiler = CodeProfiler.StartProfilingNamedSubOperation(LogCategory, "AddScopeCollection", true))
							{
								// gather members of this itemguid				
								// update list of supported computers, if we're inside task context, which is marked by valid task guid
								CreateNameAndDescriptionFromList(
									GetResourceString("groupDescription"),
									CollectionMembershipCache.GetMembers(item.Guid),
									out name,
									out description);

								// set the drilldown url, if it's supported
								drilldownurl = string.Empty;

								IItemPresentation itemPresentation = item as IItemPresentation;
								if (null != itemPresentation) drilldownurl = itemPresentation.GetUrl(new System.Collections.Hashtable());
							}
						}
						else if (item is IResourceTarget)
						{
							using (CodeProfiler profiler = CodeProfiler.StartProfilingNamedSubOperation(LogCategory, "AddResourceTarget", true))
							{
								name = item.Name;
								// For a resource target the row name is the item name. The
								// formatted count lands in the description through the first out
								// parameter, and the generated description is discarded.
								var resources = new Set<Guid>(((IResourceTarget)item).Evaluate().Keys);
								// update list of supported computers, if we're inside task context, which is marked by valid task guid
								CreateNameAndDescriptionFromList(
									GetResourceString("resourceTargetDescription"),
									resources,
									out description,
									out _);

								// set the drilldown url, if it's supported
								drilldownurl = "/Brareza/TaskManagement/GroupSelectorDialog.aspx?TargetGuid=" + itemGuid + "&Mode=All";
							}
						}
						else // an item of a kind we don't recognize - show it as unknown
						{
							name = description = GetResourceString("unknown");
						}
					}
					else
						throw new BrireRenItemNotFoundException("Item not found: " + itemGuid);
				}

				newRow["Name"] = name;
				newRow["Description"] = description;
				newRow["DrilldownUrl"] = drilldownurl;
				dt.Rows.Add(newRow);
			}
			catch (BrireRenItemNotFoundException ex)
			{
				if (EventLog.IsVerbose)
					EventLog.ReportVerbose(ex.Message, LogCategory);
			}
		}
		#endregion

		#region IGridDataTableProvider required members

		public virtual DataTable LoadData(BrarezaGridControlOptions options, HttpRequest request)
		{
			using (CodeProfiler profiler = CodeProfiler.StartProfiling(LogCategory, "LoadData"))
			using (var _measureOperation =
				EventLog.MeasureOperation(EventLog.SEVERITY_PROFILE, () => DotNetLib.Logging.LogHelper.General > 1, "Loading computer picker UI data",
					nameof(ComputerPickerControlGridDataProvider), nameof(LoadData)))
			{
				// Clearing here means each load reads resource strings afresh.
				_stringCache.Clear();
				var selectedItemsDT = CreateNewSelectedItemsDataTable();

				// BeginLoadData turns off notifications and constraints while the rows are added;
				// the finally block restores them even if a row throws.
				selectedItemsDT.BeginLoadData();
				try
				{
					foreach (Guid guid in SelectedItemsSet)
						AddItemToGrid(selectedItemsDT, guid);
				}
				finally
				{
					selectedItemsDT.EndLoadData();
				}
				return selectedItemsDT;
			}
		}
		#endregion
	}
}
