/*
 * Summarises the status of a task execution instance's child instances. Raw counts per state are
 * copied in, turned into whole-number percentages through UiOps.CalculatePercents, and reduced to
 * one of the status icon paths. Extension methods build the summary from an instance's
 * ChildInstances* counters and render it as localized text, either as counts or as percentages,
 * with the parts joined by commas. All values are fixed when the object is built, so each object
 * is a snapshot. A further helper queries the database to compare the number of child rows that
 * actually exist with CountTotal.
 */
using System;
using System.Linq;
using System.Runtime;
using System.Runtime.CompilerServices;
using Brareza.DotNetLib;
using Brareza.DotNetLib.Logging;
using Brareza.DotNetLib.Threading;
using Brareza.DotNetLib.UI;
using Brareza.NS.DataAccessLayer;

namespace Brareza.TaskManagement.Data
{
	/// <summary>
	/// Entry points used on task instances; the overloads that take arguments null-check their
	/// receiver and then delegate to TaskExecutionInstanceChildrenStatusInfo.
	/// </summary>
	internal static class TaskExecutionInstanceExtensions
	{
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[TargetedPatchingOptOut("Performance critical")]
		public static TaskExecutionInstanceChildrenStatusInfo GetChildInstancesStatusInfo( this ITaskExecutionInstance me)
		{
			if (me == null)
				throw new ArgumentNullException("me");

			return new TaskExecutionInstanceChildrenStatusInfo(me);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[TargetedPatchingOptOut("Performance critical")]
		public static string GetChildInstancesStatusInPercentsText(this TaskExecutionInstance me)
		{
			// Defaults are long form, no resource count and original casing.
			return me.GetChildInstancesStatusInPercentsText(false, false, false);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[TargetedPatchingOptOut("Performance critical")]
		public static string GetChildInstancesStatusInPercentsText(this TaskExecutionInstance me, bool isShort, bool includeResourcesCount, bool isLowerCase)
		{
			if (me == null)
				throw new ArgumentNullException("me");

			TaskExecutionInstanceChildrenStatusInfo status = new TaskExecutionInstanceChildrenStatusInfo(me);
			// useNameOther and onlyCompleted are passed as false, so the running part is always
			// written; with isShort false every part is written, even at 0%.
			return status.GetChildInstancesStatusInPercentsText(isShort, false, false, includeResourcesCount, isLowerCase);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[TargetedPatchingOptOut("Performance critical")]
		public static string GetChildInstancesCountsStatusText(this TaskExecutionInstance me)
		{
			return me.GetChildInstancesCountsStatusText(false, false);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[TargetedPatchingOptOut("Performance critical")]
		public static string GetChildInstancesCountsStatusText(this TaskExecutionInstance me, bool includeTotalCount, bool isloweCase)
		{
			if (me == null)
				throw new ArgumentNullException("me");

			// Not-started and stop-requested children are folded into the running figure, matching
			// CountInProgress: 2 running, 5 not started and 1 stop requested show as 8 running.
			return TaskExecutionInstanceChildrenStatusInfo.GetChildInstancesCountsStatusText(me.ChildInstancesTotal, me.ChildInstancesSucceded, me.ChildInstancesFailed, me.ChildInstancesRunning + me.ChildInstancesNotStarted + me.ChildInstancesStopRequested, me.ChildInstancesReplicated, includeTotalCount, isloweCase);
		}

		/// <summary>
		/// Compares CountTotal, taken from the instance counters, with the number of child rows
		/// actually present in the database; found receives that row count.
		/// </summary>
		internal static bool AllChildInstancesExist(this TaskExecutionInstanceChildrenStatusInfo me, Guid taskInstance, out int found)
		{
			// When no children are expected there is nothing to check, so no query runs and the
			// result is true with found set to 0.
			if (me.CountTotal <= 0)
			{
				found = 0;
				return true;
			}

			// Only children that are linked through TaskInstanceParents and also have a row in
			// TaskInstances are counted.
			found = DatabaseAbilities.ExecuteScalarInt("select count(ti.TaskInstanceGuid) from TaskInstanceParents tp join TaskInstances ti on ti.TaskInstanceGuid = tp.TaskInstanceGuid where tp.ParentTaskInstanceGuid = @guid", 0, "@guid", taskInstance);
			// More rows than expected still counts as complete: 12 found for a CountTotal of 10
			// returns true, and 9 found returns false.
			return found >= me.CountTotal;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[TargetedPatchingOptOut("Performance critical")]
		internal static bool AllChildInstancesExist(this TaskExecutionInstanceChildrenStatusInfo me, ITaskExecutionInstance instance, out int found)
		{
			// SafeGuid is applied to the instance's TaskInstanceGuid before the query runs.
			return AllChildInstancesExist(me, instance.TaskInstanceGuid.SafeGuid(), out found);
		}

		/// <summary>
		/// Every property setter is private, so values are assigned only by Initialize and the
		/// percentage calculation it calls.
		/// </summary>
		internal class TaskExecutionInstanceChildrenStatusInfo: IDisposable
		{
			internal const string PathIconTaskPending = "/Brareza/TaskManagement/images/task-pending.gif";
			internal const string PathIconTaskRunning = "/Brareza/TaskManagement/images/task-running.gif";
			internal const string PathIconTaskSuccess = "/Brareza/TaskManagement/images/task-success.gif";
			internal const string PathIconTaskFailure = "/Brareza/TaskManagement/images/task-failure.gif";

			/// <summary>
			/// Starts as the running icon and is switched only to the success or failure icon,
			/// inside Initialize.
			/// </summary>
			internal string StatusIconPath { get; private set; }

			internal int CountStarted { get; private set; }
			internal int CountNotStarted { get; private set; }
			internal int CountStopRequested { get; private set; }
			internal int CountSucceeded { get; private set; }
			internal int CountReplicated { get; private set; }
			internal int CountFailed { get; private set; }
			/// <summary>
			/// Sum of the started, not-started and stop-requested counts.
			/// </summary>
			internal int CountInProgress { get; private set; }
			/// <summary>
			/// Sum of the succeeded, replicated and failed counts.
			/// </summary>
			internal int CountFinished { get; private set; }
			internal int CountTotal { get; private set; }

			/// <summary>
			/// Includes the stop-requested share as well as the started share. When CountTotal is 0
			/// or less, every percentage stays 0 except PercentInProgress, which is then 100.
			/// </summary>
			internal int PercentStarted { get; private set; }
			internal int PercentNotStarted { get; private set; }
			internal int PercentSucceeded { get; private set; }
			internal int PercentReplicated { get; private set; }
			internal int PercentFailed { get; private set; }
			internal int PercentInProgress { get; private set; }
			internal int PercentFinished { get; private set; }

			/// <summary>
			/// Entries are in the same order as the counts array built in
			/// CalculateChildrentInstancesStatusCountInPercents, and the two arrays are passed to
			/// UiOps.CalculatePercents together.
			/// </summary>
			private static readonly int[] DefaultChildrenInstancesPercentages =
				new[]
					{
						0, // succeded
						0, // replicated
						0, // failed
						0, // started
						100, // notStarted
						0  // stopRequested
					};

			/// <summary>
			/// Arguments are stored as given; nothing checks that countTotal equals the sum of the
			/// other counts.
			/// </summary>
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			[TargetedPatchingOptOut("Performance critical")]
			public TaskExecutionInstanceChildrenStatusInfo(Int32	countTotal,
												Int32	countSucceeded,
												Int32	countReplicated,
												Int32	countFailed,
												Int32	countStarted,
												Int32	countNotStarted,
												Int32	countStopRequested
				)
			{
				Initialize(countTotal, countSucceeded, countReplicated, countFailed, countStarted, countNotStarted, countStopRequested);
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			[TargetedPatchingOptOut("Performance critical")]
			public TaskExecutionInstanceChildrenStatusInfo(ITaskExecutionInstance i)
			{
				if (i == null)
					throw new ArgumentNullException("i");

				// ChildInstancesRunning becomes the started count.
				Initialize(	i.ChildInstancesTotal,
							i.ChildInstancesSucceded,
							i.ChildInstancesReplicated,
							i.ChildInstancesFailed,
							i.ChildInstancesRunning,
							i.ChildInstancesNotStarted,
							i.ChildInstancesStopRequested);
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			[TargetedPatchingOptOut("Performance critical")]
			private void Initialize(Int32 countTotal,
									Int32 countSucceeded,
									Int32 countReplicated,
									Int32 countFailed,
									Int32 countStarted,
									Int32 countNotStarted,
									Int32 countStopRequested)
			{
				// These presets apply when no percentages are calculated: the running icon and
				// 100% in progress.
				StatusIconPath = PathIconTaskRunning;
				PercentInProgress = 100;

				CountTotal = countTotal;
				CountSucceeded = countSucceeded;
				CountReplicated = countReplicated;
				CountFailed = countFailed;
				CountStarted = countStarted;
				CountNotStarted = countNotStarted;
				CountStopRequested = countStopRequested;

				// Aggregates
				CountInProgress = CountStarted + CountNotStarted + CountStopRequested;
				CountFinished = CountSucceeded + CountReplicated + CountFailed;

				// Must run after the counts are set, because it reads CountTotal and the Count
				// properties.
				CalculateChildrentInstancesStatusCountInPercents();

				// The success share is the succeeded percentage plus the replicated percentage.
				var s = PercentSucceeded + PercentReplicated;

				// Ties with something finished count as success: 40% succeeded plus 10% replicated
				// against 50% failed gives the success icon.
				if (s >= PercentFailed && (s > 0 || CountTotal <= 0))
				{
					// This branch is also reached with no children at all: a CountTotal of 0
					// leaves every percentage at 0, so s and PercentFailed are both 0.
					StatusIconPath = PathIconTaskSuccess;
				}
				else if (PercentFailed > s)
				{
					// When neither branch applies, the running icon set at the start of Initialize
					// stays. For example, with 10 children all not started, s and PercentFailed
					// are both 0 but CountTotal is positive.
					StatusIconPath = PathIconTaskFailure;
				}
			}

			private void CalculateChildrentInstancesStatusCountInPercents()
			{
				// Leaves the Initialize presets in place and skips CalculatePercents when there
				// are no children.
				if (CountTotal <= 0) return;

				// The result is read by position, in the same order as the counts array.
				int[] r = UiOps
					.CalculatePercents(
						new[]
							{
								CountSucceeded,
								CountReplicated,
								CountFailed,
								CountStarted,
								CountNotStarted,
								CountStopRequested
							},
						DefaultChildrenInstancesPercentages);

				PercentSucceeded = r[0];
				PercentReplicated = r[1];
				PercentFailed = r[2];
				// The stop-requested share r[5] is folded into PercentStarted; no separate
				// stop-requested percentage is kept.
				PercentStarted = r[3] + r[5];
				PercentNotStarted = r[4];

				// Aggregates
				PercentFinished = PercentSucceeded + PercentReplicated + PercentFailed;
				// Replaces the 100 that Initialize preset.
				PercentInProgress = PercentStarted + PercentNotStarted;
			}
			
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			[TargetedPatchingOptOut("Performance critical")]
			internal string GetChildInstancesCountsStatusText(bool includeTotalCount = false, bool isLowerCase = false)
			{
				// CountInProgress is passed as the running count, so not-started and
				// stop-requested children are shown as running.
				return GetChildInstancesCountsStatusText(CountTotal, CountSucceeded, CountFailed, CountInProgress, CountReplicated, includeTotalCount, isLowerCase);
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			[TargetedPatchingOptOut("Performance critical")]
			internal static string GetChildInstancesCountsStatusText(int countTotatal, int countSucceeded, int countFailed, int countRunning, int countReplicated, bool includeTotalCount = false, bool isLowerCase = false)
			{
				string r;
				string c;
				string rc;

				// r and rc are computed inside the using block, so the builder's text is read
				// before the builder is disposed.
				using( ICachedStringBuilder sb = StringBuilderCache.Get() )
				{
					// Parts are written in the order succeeded, failed, replicated, running. Each
					// appears only when its count is above 0, and every part after the first is
					// preceded by ", ".
					if (countSucceeded > 0)
					{
						sb.Append((sb.Length > 0 ? ", " : string.Empty) + countSucceeded + " " + Resources.GetString("succeeded"));
					}

					if (countFailed > 0)
					{
						sb.Append((sb.Length > 0 ? ", " : string.Empty) + countFailed + " " + Resources.GetString("failed"));
					}

					if (countReplicated > 0)
					{
						sb.Append((sb.Length > 0 ? ", " : string.Empty) + countReplicated + " " + Resources.GetString("replicated"));
					}

					if (countRunning > 0)
					{
						sb.Append((sb.Length > 0 ? ", " : string.Empty) + countRunning + " " + Resources.GetString("running"));
					}

					// Fallback when there are no children or every count is 0: a single zero part
					// using the "Running" resource. With includeTotalCount the prefix shows 0
					// tasks rather than countTotatal.
					if ( countTotatal <= 0 || sb.Length <= 0 )
					{
						c = 0 + " " + Resources.GetString("Running");
						r = includeTotalCount ? 0 + " " + Resources.GetString("tasks") + " - " + c : c;
					}
					else
					{
						// Example: total 10 with 6 succeeded, 1 failed and 3 running, with
						// includeTotalCount, gives "10 ", the "tasks" resource and " - ", followed
						// by the three parts joined by ", ".
						r = includeTotalCount ? countTotatal + " " + Resources.GetString("tasks") + " - " + sb : sb.ToString();
					}

					// ToLower uses the current culture.
					rc = isLowerCase ? r.ToLower() : r;
				}

				return rc;
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			[TargetedPatchingOptOut("Performance critical")]
			internal string GetChildInstancesStatusInPercentsText(bool isShort = true, bool useNameOther = false, bool onlyCompleted = false, bool includeResourcesCount = false, bool isLowerCase = false)
			{
				// Looks up the default replicated format from the resources and delegates to the
				// overload that takes a format.
				var rp = Resources.GetString("percentReplicated");
				return GetChildInstancesStatusInPercentsText(rp, isShort, useNameOther, onlyCompleted, includeResourcesCount, isLowerCase);
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			[TargetedPatchingOptOut("Performance critical")]
			internal string GetChildInstancesStatusInPercentsText(string formatPercentReplicated, bool isShort = true, bool useNameOther = false, bool onlyCompleted = false, bool includeResourcesCount = false, bool isLowerCase = false)
			{
				// PercentInProgress is used as the running share, so it covers started,
				// stop-requested and not-started children.
				return GetChildInstancesStatusInPercentsText(CountTotal, PercentSucceeded, PercentFailed, PercentInProgress, PercentReplicated, formatPercentReplicated, isShort, useNameOther, onlyCompleted, includeResourcesCount, isLowerCase);
			}


			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			[TargetedPatchingOptOut("Performance critical")]
			internal static string GetChildInstancesStatusInPercentsText(int countTotal, int percentSucceeded, int percentFailed, int percentRunning, int percentReplicated, string formatPercentReplicated, bool isShort = true, bool useNameOther = false, bool onlyCompleted = false, bool includeResourcesCount = false, bool isLowerCase = false)
			{
				string r;
				string d;
				string pr;
				string rc;

				using( ICachedStringBuilder sb = StringBuilderCache.Get() )
				{
					// With isShort a zero percentage is left out. Without it every part is
					// written, so the builder is never empty and the fallback below then depends
					// only on countTotal.
					if (percentSucceeded > 0 || !isShort)
					{
						sb.Append((sb.Length > 0 ? ", " : string.Empty) + string.Format(Resources.GetString("percentSucceeded"), percentSucceeded));
					}

					if (percentFailed > 0 || !isShort)
					{
						sb.Append((sb.Length > 0 ? ", " : string.Empty) + string.Format(Resources.GetString("percentFailed"), percentFailed));
					}

					if (percentReplicated > 0 || !isShort)
					{
						// The caller's format is tried first. Any failure, such as a null or
						// malformed format, is logged as a warning, and the "percentReplicated"
						// resource format is used instead.
						try
						{
							pr = string.Format(formatPercentReplicated, percentReplicated);
						}
						catch (Exception ex)
						{
							SellarixLog.ReportWarning(
								SellarixLog.ExceptionMessage("Unable to build the text representing the status of replicated child task instances using the text format: " + (formatPercentReplicated ?? "<null>"), ex));

							pr = string.Format(Resources.GetString("percentReplicated"), percentReplicated);
						}

						sb.Append((sb.Length > 0 ? ", " : string.Empty) + pr);
					}

					// onlyCompleted drops the running part entirely, whatever isShort is set to.
					if (!onlyCompleted)
					{
						if (percentRunning > 0 || !isShort)
						{
							// useNameOther only swaps the label resource; the value shown is still
							// percentRunning.
							sb.Append((sb.Length > 0 ? ", " : string.Empty) + string.Format(Resources.GetString(!useNameOther ? "percentRunning" : "percentOther"), percentRunning));
						}
					}

					// Same fallback as the counts text: a 0% running part, with a "0" resources
					// prefix when includeResourcesCount is set.
					if (countTotal <= 0 || sb.Length <= 0)
					{
						d = string.Format(Resources.GetString("percentRunning"), 0);
						r = includeResourcesCount ? 0 + " " + Resources.GetString("resources") + " - " + d : d;
					}
					else
					{
						r = includeResourcesCount ? countTotal + " " + Resources.GetString("resources") + " - " + sb : sb.ToString();
					}

					rc = isLowerCase ? r.ToLower() : r;
				}

				return rc;
			}

			protected virtual void Dispose(bool disposing)
			{

			}

			/// <summary>
			/// This is an explicit implementation, so it is reached only through an IDisposable
			/// reference or a using statement; Dispose(bool) has no work to do.
			/// </summary>
			void IDisposable.Dispose()
			{
				Dispose(true);
				GC.SuppressFinalize(this);
			}
		}
	}
}
