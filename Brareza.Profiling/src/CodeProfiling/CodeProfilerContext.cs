/*
 * Keeps a synchronized stack of the profilers active on a logical call, and keeps the current
 * top-level profiler ID in step with it. Sub-operations never change that ID. Popping a top-level
 * profiler restores its parent's ID, and emptying the stack resets the ID to Guid.Empty.
 * GetCodeBlocks flattens the stack into an ID array, and a compare-exchange flag admits one
 * critical section at a time.
 */
using System;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;

namespace Brareza.Profiling.CodeProfiling
{
	[Serializable]
	public class CodeProfilerContext
	{
		private Guid						codeProfilerID;
		private System.Collections.Stack	m_codeProfilerObjects = System.Collections.Stack.Synchronized (new System.Collections.Stack());
		private System.Collections.ArrayList m_stackBuilder = new System.Collections.ArrayList();
		private int							criticalSectionCount;
		private static readonly Guid[]		EmptyGuids = new Guid[0];

		public CodeProfilerContext ()
		{
		}

		public System.Collections.Stack CodeProfilerObjects
		{
			get
			{
				return m_codeProfilerObjects;
			}
		}

		public void Push (CodeProfiler profiler)
		{
			if (!profiler.IsSubOperation)
				codeProfilerID = profiler.ProfilerID;
			m_codeProfilerObjects.Push (profiler);
		}

		public CodeProfiler Pop ()
		{
			if (m_codeProfilerObjects.Count == 0)
				return null;
			CodeProfiler result = (CodeProfiler) m_codeProfilerObjects.Pop ();
			if (m_codeProfilerObjects.Count == 0)
				codeProfilerID = Guid.Empty;
			else if (!result.IsSubOperation)
				codeProfilerID = result.ParentProfilerID;
			return result;
		}

		public Guid CodeProfilerID {
			get { return codeProfilerID; }
			set { codeProfilerID = value; }
		}

		internal Guid[] GetCodeBlocks (bool includeSubOperations)
		{
			try
			{
				// The lock keeps the stack from changing during enumeration and serializes use of
				// the shared m_stackBuilder buffer; any failure inside returns null.
				lock (m_codeProfilerObjects.SyncRoot)
				{
					int stackLength = m_codeProfilerObjects.Count;
					if (stackLength == 0)
						return EmptyGuids;

					if (m_stackBuilder.Capacity < stackLength)
						m_stackBuilder.Capacity = stackLength;

					CodeProfiler previousProfiler = null;
					// Enumeration runs from the top down. After pushing A, sub-operation B and
					// then C, a call without sub-operations builds [C, A], and A, the oldest entry
					// kept, decides whether a remote stack is prepended.
					foreach (CodeProfiler profiler in m_codeProfilerObjects)
					{
						if (includeSubOperations || !profiler.IsSubOperation)
						{
							m_stackBuilder.Add (profiler.ProfilerID);
							previousProfiler = profiler;
						}
					}

					if (previousProfiler != null && previousProfiler.IsRemotingEntryPoint)
					{
						Guid[] remoteCallStack = previousProfiler.RemoteCallStack;
						if (remoteCallStack != null)
							m_stackBuilder.InsertRange (0, remoteCallStack);
					}

					Guid[] stack = (Guid[]) m_stackBuilder.ToArray (typeof (Guid));
					m_stackBuilder.Clear ();
					// The capacity is reset so that one deep stack does not keep a large buffer
					// alive.
					m_stackBuilder.Capacity = 10;

					return stack;
				}
			}
			catch
			{
			}

			return null;
		}

		internal bool BeginCriticalSection ()
		{
			// Only the caller that moves the flag from 0 to 1 gets true; others get false until
			// EndCriticalSection sets it back to 0.
			return System.Threading.Interlocked.CompareExchange (ref criticalSectionCount, 1, 0) == 0;
		}

		internal void EndCriticalSection ()
		{
			System.Threading.Interlocked.CompareExchange (ref criticalSectionCount, 0, 1);
		}
	}
}
