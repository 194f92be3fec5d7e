using System;
using System.Runtime;
using System.Runtime.CompilerServices;
using Brareza.NS.ItemManagement;
using Brareza.NS.Serialization;
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.Jobs;

namespace Brareza.TaskManagement
{
	/// <summary>
	/// Helpers for version items used in logging and replication decisions.
	/// </summary>
	static class VersionItemBaseExtensions
	{
// ReSharper disable once UnusedMethodReturnValue.Global (keep for debugging)
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[TargetedPatchingOptOut("Performance critical")]
		public static string NameGuid(this ManagementItem me)
		{
			// Null-tolerant for log text, e.g. "'Name' (guid)", and "<unknown name>" for a null
			// item.
			return me != null ? "'" + (!string.IsNullOrEmpty(me.Name) ? me.Name : "<unknown name>") + "' (" + me.Guid + ")" : "<unknown name>";
		}

// ReSharper disable once UnusedMethodReturnValue.Global (keep for debugging)
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[TargetedPatchingOptOut("Performance critical")]
		public static string NameType(this VersionItemBase me)
		{
			// Unlike NameGuid, this throws on a null item.
			return me.IsJob() ? "job" : "task";
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[TargetedPatchingOptOut("Performance critical")]
		public static bool IsJob(this VersionItemBase me)
		{
			return me is IBaseJob;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[TargetedPatchingOptOut("Performance critical")]
		public static bool CanExportInstances(this VersionItemBase me)
		{
			// Instances are exported only for replicable items, outside hashing, within
			// configuration or full scope, and only when the item does not depend on pending
			// replication.
			if (me == null) { throw new ArgumentNullException("me"); }

// ReSharper disable ConvertIfStatementToConditionalTernaryExpression
			// local conditions first...
			// should add task to export (contains intance) and not dependent on pending replication...
			if (!me.Is(Item.EInternalState.IsReplicable) || SerializationContext.IsHashing() || !SerializationContext.IsScope(SerializationScope.Configuration, SerializationScope.Full)) { return false; }
// ReSharper restore ConvertIfStatementToConditionalTernaryExpression

			// ReplicationHelper should take into consideration only dependent items during static serialization...
			return ReplicationContext.IsNotDependent(me.Guid);
		}

		/// <summary>Returns whether a task version is replicable or not to other servers</summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[TargetedPatchingOptOut("Performance critical")]
		public static bool IsReplicable(this VersionItemBase me)
		{
			if (me == null) { throw new ArgumentNullException("me"); }

			ItemAttributes attr = me.ItemAttributes;
			// Never replicable when marked no-replication; system items are excluded only when
			// they are also read-only.
			return !attr.IsNoReplication() && (!attr.IsSystem() || !attr.IsReadonly());
		}

		public static IItemVersion GetVersion(this ItemVersionGuid me)
		{
			return VersionItem.GetVersion(me);
		}

		public static bool ContainsInputParameterKey(this IBaseTask me, string name)
		{
			return me.InputParameters.ContainsKey(name);
		}
	}
}
