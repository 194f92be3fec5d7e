using System;
using System.Collections;
using System.Runtime.Remoting.Messaging;
using System.Xml;

namespace Brareza.Profiling.CodeProfiling {
	/// <summary>
	/// Short forms for attaching parameters to a profiler; a null profiler takes nothing.
	/// The conditional forms attach only a value worth showing (non-empty, positive, true).
	/// </summary>
	public partial class CodeProfiler {
		// Severities at which a page's parts are profiled: information, and profile only for HEAD requests.
		public const int PagePart = 4;
		public const int HeadPagePart = 16;

		/// <summary>
		/// The severity names the log level of the operation; the profiler's own filters decide whether it is profiled.
		/// </summary>
		public static CodeProfiler StartProfiling(int severity, string category, string subCategory) {
			return StartProfiling(category, subCategory);
		}

		/// <summary>
		/// Starts a nested operation only while the enclosing one is profiled; otherwise null.
		/// </summary>
		public static CodeProfiler StartProfiling(CodeProfiler parent, string category, string subCategory) {
			return parent == null ? null : StartProfiling(category, subCategory);
		}

		public static CodeProfiler StartProfilingNamedSubOperation(CodeProfiler parent, string category, string operationName, bool local) {
			return parent == null ? null : StartProfilingNamedSubOperation(category, operationName, local);
		}

		public static CodeProfiler StartProfilingTopCategory(string category, string subCategory) {
			return StartProfiling(category, subCategory);
		}

		public static CodeProfiler StartProfilingSubCategory(string category, string operationName) {
			return StartProfilingNamedSubOperation(category, operationName);
		}

		/// <summary>
		/// Keeps the current profiling context from flowing into work started inside the using block.
		/// </summary>
		public static IDisposable SuppressFlow() {
			return new FlowSuppression(CallContext.GetData(ProfilerContextDataName));
		}

		private sealed class FlowSuppression : IDisposable {
			private object m_saved;

			public FlowSuppression(object saved) {
				m_saved = saved;
				if (saved != null) {
					CallContext.FreeNamedDataSlot(ProfilerContextDataName);
				}
			}

			public void Dispose() {
				if (m_saved != null) {
					CallContext.SetData(ProfilerContextDataName, m_saved);
					m_saved = null;
				}
			}
		}

		private static int CountOf(IEnumerable values) {
			if (values == null) {return 0;}
			ICollection collection = values as ICollection;
			if (collection != null) {return collection.Count;}
			XmlNodeList nodes = values as XmlNodeList;
			if (nodes != null) {return nodes.Count;}
			int count = 0;
			foreach (object o in values) {count++;}
			return count;
		}

		public static void Attach(CodeProfiler profiler, string name, object value) {
			AttachFunctionParameter(profiler, name, value);
		}

		public static void AttachCount(CodeProfiler profiler, string name, IEnumerable values) {
			if (profiler != null) {AttachFunctionParameter(profiler, name, CountOf(values));}
		}

		public static void AttachCountOf(CodeProfiler profiler, string name, IEnumerable values) {
			AttachCount(profiler, name, values);
		}

		public static void AttachPositive(CodeProfiler profiler, string name, long value) {
			if (value > 0) {AttachFunctionParameter(profiler, name, value);}
		}

		public static void AttachPositiveCount(CodeProfiler profiler, string name, IEnumerable values) {
			if (profiler != null) {AttachPositive(profiler, name, CountOf(values));}
		}

		public static void AttachPositiveCountOf(CodeProfiler profiler, string name, IEnumerable values) {
			AttachPositiveCount(profiler, name, values);
		}

		public static void AttachTrue(CodeProfiler profiler, string name, bool value) {
			if (value) {AttachFunctionParameter(profiler, name, true);}
		}

		public static void AttachNotNull(CodeProfiler profiler, string name, object value) {
			if (value != null) {AttachFunctionParameter(profiler, name, value);}
		}

		public static void AttachNotEmpty(CodeProfiler profiler, string name, object value) {
			if (value != null && !(value is Guid && (Guid)value == Guid.Empty) && value.ToString().Length != 0) {
				AttachFunctionParameter(profiler, name, value);
			}
		}

		public static void AttachGuid(CodeProfiler profiler, string name, Guid value) {
			if (value != Guid.Empty) {AttachFunctionParameter(profiler, name, value.ToString("B"));}
		}

		public static void AttachItemGuid(CodeProfiler profiler, Guid itemGuid) {
			AttachGuid(profiler, "itemGuid", itemGuid);
		}

		public void Attach(string name, object value) {Attach(this, name, value);}
		public void AttachCount(string name, IEnumerable values) {AttachCount(this, name, values);}
		public void AttachCount(string name, IEnumerable values, bool onlyPositive) {
			if (onlyPositive) {AttachPositiveCount(this, name, values);} else {AttachCount(this, name, values);}
		}
		public void AttachCountOf(string name, IEnumerable values) {AttachCount(this, name, values);}
		public void AttachPositive(string name, long value) {AttachPositive(this, name, value);}
		public void AttachPositiveCountOf(string name, IEnumerable values) {AttachPositiveCount(this, name, values);}
		public void AttachTrue(string name, bool value) {AttachTrue(this, name, value);}
		public void AttachNotNull(string name, object value) {AttachNotNull(this, name, value);}
		public void AttachNotEmpty(string name, object value) {AttachNotEmpty(this, name, value);}
		public void AttachGuid(string name, Guid value) {AttachGuid(this, name, value);}
		public void AttachItemGuid(Guid itemGuid) {AttachItemGuid(this, itemGuid);}
	}
}
