/*
 * Extension helpers on IBaseTaskExecutionInstance that read typed input parameters, build log text
 * and create stop or kill exceptions. The exceptions differ for jobs and tasks. Job status comes
 * from IBaseTaskExecutionInstanceV3.IsJob, which is read inside try/catch. An instance without
 * that interface, a null flag or a throwing getter all count as a task, or give "<unknown>" text.
 * The naming helpers build on InstanceName and NameInstanceGuid, and the ExpirationLog overloads
 * chain by verbosity. Most helpers return placeholder text, false or null for a null instance
 * rather than throwing.
 */
using System;
using System.Runtime;
using System.Runtime.CompilerServices;
using Brareza.DotNetLib;
using Brareza.TaskManagement.Common.Execution.Exceptions;

namespace Brareza.TaskManagement.Common.Data
{
	internal static class BaseTaskExecutionInstanceExtensions
	{
		/// <summary>
		/// The input parameter of that name when it holds a T; otherwise false and default(T).
		/// </summary>
		public static bool TryGetInputParameterValue<T>(this IBaseTaskExecutionInstance me, string name, out T value)
		{
			object o;
			// A stored null fails the `is T` test, so it returns false even when T is a reference
			// type.
			if (me != null && me.InputParameterValues != null && me.InputParameterValues.TryGetValue(name, out o) && o is T)
			{
				value = (T)o;
				return true;
			}
			value = default(T);
			return false;
		}

		public static string InstanceName(this IBaseTaskExecutionInstance me)
		{
			try
			{
				// The null check comes before the cast, so a null instance gives "<null>" rather
				// than "<unknown>".
				if (me == null) return "<null>";

				// Only V2 instances expose Name, so an instance without V2 reports "<unknown>".
				var v2 = me as IBaseTaskExecutionInstanceV2;
				var name = v2 != null ? v2.Name : "<unknown>";

				return string.IsNullOrEmpty(name) ? "<no name>" : name;
			}
			catch
			{
				// This catches a Name getter that throws, so building log text never fails.
				return "<unavailable>";
			}
		}

		public static string NameInstanceGuid(this IBaseTaskExecutionInstance me)
		{
			if (me == null) return "<null>";
			// For an instance named Nightly this gives 'Nightly' followed by the instance GUID in
			// parentheses.
			return "'" + InstanceName(me) + "' (" + me.TaskInstanceGuid + ")";
		}

		public static string NameInstanceVersionGuid(this IBaseTaskExecutionInstance me)
		{
			if (me == null) return "<null>";
			return "'" + InstanceName(me) + "' (" + me.TaskInstanceGuid + ", " + me.TaskVersionGuid + ")";
		}

		public static string NameHandlerTypeAbstract(this IBaseTaskExecutionInstance me)
		{
			if (me == null) return "<null>";
			return NameHandlerTypeAbstract(me, true);
		}

		public static bool IsJob(this IBaseTaskExecutionInstance me)
		{
			if (me == null) return false;

			var v3 = me as IBaseTaskExecutionInstanceV3;
			try
			{
				// IsJob is nullable, so an unset flag counts as not a job.
				return v3 != null && v3.IsJob != null && v3.IsJob.Value;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Each value is used as a row index into the two 4x2 tables, so its order must match their
		/// rows.
		/// </summary>
		public enum KnownExceptionType { Stopped, StoppedBeforeStart, Killed, KilledByTimeout };

		/// <summary>
		/// Column 0 holds the task variant and column 1 holds the job variant.
		/// </summary>
		private static readonly System.Type[,] KnownExceptionTypes =
			new Type[4, 2] {
			{ typeof(TaskStoppedException),			typeof(JobStoppedException) },
			{ typeof(TaskStoppedBeforeStartException),	typeof(JobStoppedBeforeStartException) },
			{ typeof(TaskKilledException),			typeof(JobKilledException) },
			{ typeof(TaskKilledByTimeoutException),		typeof(JobKilledByTimeoutException) }};

		/// <summary>
		/// Static initializers run in text order, so this table must stay below
		/// KnownExceptionTypes, which it reads.
		/// </summary>
		private static readonly string[,] KnownExceptionTypeNames =
			new String[4, 2] {
			{ KnownExceptionTypes[0 /*KnownExceptionType.Stopped*/, 0 /*false*/].Name,			KnownExceptionTypes[0, 1].Name },
			{ KnownExceptionTypes[1 /*KnownExceptionType.StoppedBeforeStart*/, 0 /*false*/].Name,	KnownExceptionTypes[1, 1].Name },
			{ KnownExceptionTypes[2 /*KnownExceptionType.Killed*/, 0 /*false*/].Name,		KnownExceptionTypes[2, 1].Name },
			{ KnownExceptionTypes[3 /*KnownExceptionType.KilledByTimeout*/, 0 /*false*/].Name,	KnownExceptionTypes[3, 1].Name }};

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[TargetedPatchingOptOut("Performance critical")]
		public static Exception GetExceptionInstance(
			this IBaseTaskExecutionInstance me, KnownExceptionType exceptionType)
		{
			// For example, Killed (2) on a job selects [2,1], JobKilledException. Activator needs
			// a public parameterless constructor.
			var exceptionClass = KnownExceptionTypes[(int)exceptionType, (me == null || me.IsJob() == false) ? 0 : 1];
			return (Exception)Activator.CreateInstance(exceptionClass);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[TargetedPatchingOptOut("Performance critical")]
		public static Exception GetExceptionInstance(
			this IBaseTaskExecutionInstance me, KnownExceptionType exceptionType, string message, Exception inner)
		{
			var exceptionClass = KnownExceptionTypes[(int)exceptionType, (me == null || me.IsJob() == false) ? 0 : 1];
			// Each listed type needs a public (string, Exception) constructor, or Activator
			// throws.
			return (Exception)Activator.CreateInstance(exceptionClass, message, inner);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[TargetedPatchingOptOut("Performance critical")]
		public static string GetExceptionName(
			this IBaseTaskExecutionInstance me, KnownExceptionType exceptionType)
		{
			// This gives the type name without creating an instance, using the same row and column
			// choice.
			return KnownExceptionTypeNames[(int)exceptionType, (me == null || me.IsJob() == false) ? 0 : 1];
		}

		public static string NameHandlerTypeAbstract(this IBaseTaskExecutionInstance me, bool firstLow)
		{
			if (me == null) return "<null>";

			var v3 = me as IBaseTaskExecutionInstanceV3;
			try
			{
				// With firstLow set to false the result is capitalised, as the ExpirationLog
				// brackets use.
				return
					v3 == null || v3.IsJob == null
						? "<unknown>"
						: v3.IsJob.Value == false
							? firstLow ? "task" : "Task"
							: firstLow ? "job" : "Job";
			}
			catch
			{
				return "<unknown>";
			}
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[TargetedPatchingOptOut("Performance critical")]
		public static Boolean IsExpiredClientInstance(this IBaseTaskExecutionInstance me)
		{
			// A null InstanceType compares unequal to "Server", so a non-completed instance of
			// unknown type counts as expired.
			return
				me.IsSucceededOrFailed() == false &&
				String.Compare(me.InstanceType, InstanceTypeNames.Server, StringComparison.OrdinalIgnoreCase) != 0;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[TargetedPatchingOptOut("Performance critical")]
		public static Boolean IsSucceededOrFailed(this IBaseTaskExecutionInstance me)
		{
			// A null instance counts as not completed.
			return me != null && me.InstanceStatus.IsCompleted();
		}

		public static String ExpirationLog(this IBaseTaskExecutionInstance me)
		{
			if (me == null) return null;
			return " [" + NameHandlerTypeAbstract(me, false) + "] " + NameInstanceGuid(me) + ", status: " + me.InstanceStatus;
		}

		public static String ExpirationLog(this IBaseTaskExecutionInstance me, DateTime expires)
		{
			if (me == null) return null;
			// ToLocalTime treats an Unspecified DateTime as UTC, so callers should pass UTC or
			// local kinds.
			return " [" + NameHandlerTypeAbstract(me, false) + "] " + NameInstanceGuid(me) +
				", type: " + me.InstanceType + ", resource: " + me.ResourceGuid + ", expiration: " + expires.ToLocalTime();
		}

		public static String ExpirationLog(this IBaseTaskExecutionInstance me, DateTime expires, Int32 verbosity)
		{
			if (me == null) return null;
			// Verbosity 2 or lower falls back to the short form. From 3 up, a second line adds the
			// task version. The job node and parent are added only when not Guid.Empty, because
			// concatenating null adds nothing.
			return verbosity <= 2
				? me.ExpirationLog(expires)
				: " [" + NameHandlerTypeAbstract(me, false) + "] " + NameInstanceGuid(me) + ", type: " + me.InstanceType +
					", resource: " + me.ResourceGuid +
					",\n task version: " + me.TaskVersionGuid + ((BrarezaGuid)me.JobNodeGuid != Guid.Empty ? ", job node: " + me.JobNodeGuid : null) +
					(me.ParentTaskInstanceGuid != Guid.Empty ? ", parent: " + me.ParentTaskInstanceGuid : null) +
					", expiration: " + expires.ToLocalTime();
		}
	}
}
