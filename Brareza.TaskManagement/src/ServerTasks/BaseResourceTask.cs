using System.Collections;
using System.Collections.Generic;
using System;
using Brareza.Common.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime;
using Brareza.DotNetLib.Collections;
using Brareza.DotNetLib.Xml;
using Brareza.NS;
using Brareza.NS.ContextManagement;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.ItemManagement;
using Brareza.NS.Scoping;
using Brareza.NS.Security;
using Brareza.NS.StandardItems.Collection.Scoping;
using Brareza.NS.Targeting;
using Brareza.TaskManagement;
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.Common.Execution;
using Brareza.TaskManagement.Data;
using Brareza.TaskManagement.DisplayTypes;
using Brareza.TaskManagement.UI;
using Brareza.TaskManagement.UI.Attributes;
using Brareza.TaskManagement.UI.ParamControls;
using Brareza.Common;
using Brareza.Diagnostics.Logging;
using Brareza.Diagnostics.Utility;
using Brareza.Profiling.CodeProfiling;

namespace Brareza.TaskManagement.ServerTasks
{
	/// <summary>
	/// Base for server tasks that act on computers. Groups, targets and scope collections are
	/// expanded first, then ExecuteForResource runs once per resulting resource guid.
	/// </summary>
	[Guid("c129604d-747b-40d1-b3c9-5c5ac737cfb8")]
	public abstract class BaseResourceTask : BaseServerTask
	{
		/// <summary>
		/// Must Implemented by child classes and will be called once for each resource
		/// assigned to the task.
		/// </summary>
		public abstract ExecutionResult ExecuteForResource (Guid resourceGuid, ITaskExecutionInstance instance, Hashtable currentState);
		
		/// <summary>
		/// Adds the resources input parameter.
		/// </summary>
		protected override  void OnGetInputParameters (TaskPropertyInfoCollection inputParams)
		{
			var presentationAttribute = new PresentationAttribute (new Guid("86b4660b-6c33-4f90-8099-4f0927db6cfa"), typeof(ComputerPickerControl).GUID, 100);
			// Every derived task gets this resources input. OnExecute reads it back through
			// ResolveResourcesParameter.
			inputParams.Add (new TaskPropertyInfo (InputParamConstants.ResourcesParameterName, ComputerListDisplayType.DisplayTypeItemGuid, presentationAttribute));
		}
		
		#region Execute child-class interface

		/// <summary>
		/// Order is resolve, pre-process, per-resource calls, post-process. The same currentState
		/// table is passed to every call. A non-null result from any resource ends the run at once:
		/// later resources are skipped, OnPostProcess is not called, and that result is returned.
		/// </summary>
		protected override ExecutionResult OnExecute (IServerTaskExecutionInstance instance)
		{
			var assignedResources = instance.InputParameterValues.ResolveResourcesParameter (true);
			var currentState = instance.CurrentState.State;
			var resolvedResources = OnPreProcessResources(assignedResources, instance as ITaskExecutionInstance, currentState);
			
			foreach (var resourceGuid in resolvedResources.Keys)
			{
				ExecutionResult result = ExecuteForResource (resourceGuid, instance as ITaskExecutionInstance, currentState);
				if (result != null) return result;
			}

			return OnPostProcess(resolvedResources, instance as ITaskExecutionInstance, currentState);
		}
		
		/// <summary>
		/// This method is called with the list of assigned resources and collections before the calls to ExecuteForResource are made.
		/// Override this method to change the list of resources to be processed.
		/// This method should return a full list of resources to be processed.
		/// </summary>
		public virtual UniqueGuidCollection OnPreProcessResources (GuidCollection resourcesAndCollections, ITaskExecutionInstance instance, Hashtable currentState)
		{
			return ExpandCollections(resourcesAndCollections);
		}
		
		/// <summary>
		/// Takes a AssignedResources value and adds the contents of it to the given UniqueGuidCollection. If the value is
		/// a regular resource, then the resource's guid will be added. If the value is a collection, then the member
		/// guids will be added.
		/// </summary>
		/// <param name="coll"> the coll to add resources from the given value</param>
		protected static void AddResourceOrCollection (UniqueGuidCollection coll, Guid next)
		{
			IItem ritem = Item.GetItem(next);

			// The first matching kind wins, so the order of these checks decides how an item that
			// is several kinds gets expanded.
			if (ritem is IResourceCollection)
			{
				IResourceCollection collection = ritem as IResourceCollection;
				coll.Add(collection.GetMembers());
			}
			else if (ritem is IResourceTarget)
			{
				IResourceList rlist = ((IResourceTarget)ritem).Evaluate();
				coll.Add(rlist.Keys);
			}
			else if (ritem is ScopeCollection)
			{
				coll.Add( ((ScopeCollection) ritem).Members.Keys);
			}
			else
			{
				// Anything that is not one of the three kinds is treated as a plain resource and
				// added as itself.
				coll.Add(next);
			}
		}
		
		/// <summary>
		/// Takes a set of guids that represent resources or collections and resolves the collections to the list of
		/// resources that those collections represent and then returns the list of all resources that the original
		/// set represented.
		/// </summary>
		/// <param name="guids"> the list of guids to resolve</param>
		/// <returns> the list of resources that the original set represents</returns>
		public static Set<Guid> ResolveResources (ICollection<Guid> guids)
		{		
			// Null or empty input returns an empty set without touching the database.
			if (guids == null || guids.Count <= 0)
			{
				return new Set <Guid>();
			}
			using (var code = CodeProfiler.StartProfiling("BaseResourceTask", "ResolveResources")) {
				if (code != null) {
					code.AttachCountOf("guids", guids);
				}
				using (AdminDatabaseContext.GetTopContext ()) {
					// Do not get ALL guids based on NSItem table, as that will be in the millions for some installations.
					// Instead, just get the set of guids that are actually relevant to this particular plan, which we'll glue it
					// into a delimited string, call the database to convert to a table, and inner join against it allowing
					// the set to cross-reference the view without a table scan through *that* view.
				    var resources = new Set<Guid> (Math.Min (15, guids.Count));
				    // Only guids found in vNonResourceItem are looked up as items. Every other
				    // guid skips the lookup and goes straight into the result as a resource.
				    var actuallyGuids = DatabaseAbilities.ExecuteGuidSet ("select v.[Guid] from dbo.fnListToGuidTableDal2(@guids) t join vNonResourceItem v on v.[Guid]=t.[ui]", 5, "@guids", guids.Glue (','));
				    if (code != null) {
					    code.AttachPositiveCountOf ("items", actuallyGuids);
				    }
					// Walking the input in order keeps members in first-seen order.
					foreach (Guid next in guids)
					{
						if (actuallyGuids.Contains(next)) {
							try
							{
								IItem ritem;
								// An item that cannot be loaded is dropped entirely. The continue
								// also skips the Add below.
								if (!Item.TryGetItem<IItem>(next, out ritem)) {
									continue;
								}
								var collection = ritem as IResourceCollection;
								if (collection != null) {
									resources.AddRange(collection.GetMembers());
									continue;
								}
								var target = ritem as IResourceTarget;
								if (target != null) {
									var rlist = target.Evaluate ();
									resources.AddRange(rlist.Keys);
									continue;
								}
								var coll = ritem as ScopeCollection;
								if (coll != null) {
									resources.AddRange (coll.Members.Keys);
									continue;
								}
							}
							catch (Exception ex) {
								// A failed expansion is logged, and the guid itself is then added
								// as if it were a plain resource.
								EventLog.ReportException ($"Failed to expand resource/collection: {next}", ex);
							}
						}
						// Reached for guids not found in the item query, for items of none of the
						// three kinds, and after a failed expansion.
						resources.Add(next);
					}
					if (code != null) {
						code.AttachPositiveCountOf ("resources", resources);
					}
			        return resources;
				}
			}
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining), TargetedPatchingOptOut("Performance critical")]
		public static UniqueGuidCollection ExpandCollections(GuidCollection assignedResources)
		{
			// remove duplicates but preserve ordering
			var actualAssignedResources = ResolveResources(assignedResources);
			UniqueGuidCollection resolvedResources = new UniqueGuidCollection (actualAssignedResources.Count);
			resolvedResources.Add (actualAssignedResources);
			return resolvedResources;
		}

		/// <summary>
		/// By default, reports completion with the number of resources processed and an empty set
		/// of output values.
		/// </summary>
		public virtual ExecutionResult OnPostProcess (UniqueGuidCollection resources, ITaskExecutionInstance instance, Hashtable currentState)
		{
			ParameterValueCollection outputParameterValues = new ParameterValueCollection();
			return ExecutionResult.Completed(resources.Count, true, outputParameterValues);
		}
		
		#endregion
	}
}
