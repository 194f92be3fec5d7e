using System;
using System.Diagnostics;
using System.Threading;
using System.Collections;
using System.Web;
using System.Runtime.InteropServices;
using System.Runtime.Remoting.Messaging;
using Brareza.Profiling.Support;

namespace Brareza.Profiling.CodeProfiling {
	/// <summary>
	/// Each CodeProfiler object represents a method call
	/// </summary>
	public partial class CodeProfiler : IDisposable {
		private const string RemoteSubOperationsName = "RemoteSubOperations";
		private const string ProfilerContextDataName = "CodeProfilerData";
		private const int StatusRefreshPeriod = 5000;
		private const int MaxRefreshes = 12;

		/// <summary>
		/// Tracks one live profiler in the refresh table: the parameter count last seen and how
		/// many ticks it has been refreshed.
		/// </summary>
		private class PendingEventInfo {
			private int parameterCount;
			private int refreshTally;
			private CodeProfiler codeProfiler;

			public PendingEventInfo(CodeProfiler codeProfiler, int refreshTally) {
				this.codeProfiler = codeProfiler;
				this.refreshTally = refreshTally;
			}

			public bool StatusChanged() {
				int oldParameterCount = this.parameterCount;
				// Counts static and dynamic parameters together. Only a change in the count is
				// detected; a changed value inside an existing parameter does not trigger an
				// update.
				this.parameterCount = ((this.codeProfiler.m_params != null) ? this.codeProfiler.m_params.Length : 0) +
					((this.codeProfiler.m_dynamicParams != null) ? this.codeProfiler.m_dynamicParams.Count : 0);
				return !(oldParameterCount == this.parameterCount);
			}

			public int RefreshTally {
				get {return this.refreshTally;}
				set {this.refreshTally = value;}
			}

			public CodeProfiler CodeProfiler {
				get {return this.codeProfiler;}
			}
		}

		private static volatile bool discardData = false;
		private static double durationFilter = -1.0;
		private static bool captureTopLevel = false;
		private static volatile bool filterImplicit = false;
		private static volatile bool filterTopLevel = false;
		private static Hashtable allowFilters = Hashtable.Synchronized(new Hashtable());
		private static Hashtable disallowFilters = Hashtable.Synchronized(new Hashtable());
		private static object m_syncRoot = new object();
		private static ICodeProfilerServiceDataSink m_profilerService;
				
		private Guid m_profilerId = Guid.NewGuid();
		private Guid m_parentProfilerId = Guid.Empty;
		private StartProfilingEvent m_deferredStartEvent;
		private bool m_isRemotingEntryPoint;
		private Guid[] m_remoteCallStack;
		private bool m_disposed; //-V114 // Having this member explicitly dislosed
		private bool m_bIsNamedSubOperation; // True for virtual code profiler object representing named sub operation
		private bool m_bIsLocalSubOperation; // True for virtual code profiler object representing local named sub operation
		private string m_subOperationName = String.Empty; // Unique identifier for a named sub operation
		private Hashtable m_subOperationDurations = Hashtable.Synchronized(new Hashtable()); // Collection of all completed sub-operations that start in this operation - used to de-aggregate server time from website time
		private bool m_bValid; //-V114 // Just being clear on this member
		private object m_syncRootInstance = new object();
		private ArrayList m_dynamicParams;
		private FunctionParameter[] m_params;
		private CodeProfilerContext m_context;
		private HighResolutionTimer m_timer;
		private string m_category;
		private string m_subCategory;
		private static Timer statusRefreshTimer = new Timer(new TimerCallback(StatusRefreshCallback), null, Timeout.Infinite, Timeout.Infinite);
		private static Hashtable statusRefresh = new Hashtable();
		private static volatile bool filtersInitialized = false;
		private static object filtersInitializedSyncRoot = new object();
		private static CodeProfilerPerformanceCounterModule counterModule = null;
		private static volatile int performanceCounterCount = 0;
		private static Hashtable registeredCounters = new Hashtable();

		private CodeProfiler() {}

		static CodeProfiler() {
			// The service is null when discovery fails. Every Notify call checks for that.
			m_profilerService = FindProfilerService();
		}

		/// <summary>
		/// This method has been deprecated.
		/// </summary>
		/// <param name="hrtTicks"></param>
		[Obsolete("This method has been deprecated.")]
		public static void ServerRemotingCallStarted(long hrtTicks) {
		}

		/// <summary>
		/// This method has been deprecated.
		/// </summary>
		[Obsolete("This method has been deprecated.")]
		public static void ServerRemotingCallStarted() {
		}

		/// <summary>
		/// This method has been deprecated.
		/// </summary>
		/// <param name="hrtTicks"></param>
		[Obsolete("This method has been deprecated.")]
		public static void ServerRemotingCallCompleted(long hrtTicks) {
		}

		/// <summary>
		/// This method has been deprecated.
		/// </summary>
		[Obsolete("This method has been deprecated.")]
		public static void ServerRemotingCallCompleted() {
		}

		/// <summary>
		/// This method has been deprecated.
		/// </summary>
		/// <param name="category"></param>
		/// <returns></returns>
		[Obsolete("This method has been deprecated.")]
		public static CodeProfiler StartProfilingRemotingOperation(string category) {
			return null;
		}

		/// <summary>
		/// Starts a named sub operation and returns a code profiler object.
		/// Named sub operations are used to detect multiple calls without
		/// creating lots of noise by creating a node for each of them. If
		/// this object is associated with an open HTTP context then the
		/// context object will be shared. Otherwise a private context that
		/// is specific to the calling thread will be created.
		/// </summary>
		/// <remarks>
		/// The name of this function almost makes no sense, but it conveys
		/// the concept of a named sub-operation, which really doesn't map to
		/// any specific thing that you might normally look at when profiling -
		/// it is just a name which may or may not actually name a sub-operation.
		/// </remarks>
		/// <param name="category">Category being profiled</param>
		/// <param name="operationName">Name of sub operation being profiled</param>
		/// <returns>A code profiler object for this sub operation</returns>
		public static CodeProfiler StartProfilingNamedSubOperation(string category, string operationName) {
			return StartProfilingImpl(category, String.Empty, operationName, true, false, null, null);
		}

		/// <summary>
		/// Starts a named sub operation and returns a code profiler object.
		/// Named sub operations are used to detect multiple calls without
		/// creating lots of noise by creating a node for each of them. If
		/// this object is associated with an open HTTP context then the
		/// context object will be shared. Otherwise a private context that
		/// is specific to the calling thread will be created.
		/// </summary>
		/// <remarks>
		/// Please see the version of this method that accepts 2 arguments
		/// for more information. This version of the method allows the
		/// caller to specify that the named operation is local to the
		/// enclosing operation. Ordinarily a named operation is tallied
		/// in the nearest enclosing operation that is not also a named
		/// suboperation. Local named operations instead tally into the
		/// parent operation.
		/// </remarks>
		/// <param name="category">Category being profiled</param>
		/// <param name="operationName">Name of sub operation being profiled</param>
		/// <param name="local">true if the sub operation should be local to the caller true otherwise</param>
		/// <returns>A code profiler object for this sub operation</returns>
		public static CodeProfiler StartProfilingNamedSubOperation(string category, string operationName, bool local) {
			return StartProfilingImpl(category, String.Empty, operationName, true, local, null, null);
		}

		/// <summary>
		/// Obtain current non-namedsub operation (aka the interesting operation), if one is in progress.
		/// </summary>
		/// <returns>a reference to the code profiler or {@code null} if there is either no context or none defined</returns>
		public static CodeProfiler GetEnclosingOperation() {
			CodeProfilerContext context = CodeProfiler.GetCodeProfilerContext(false);

			if (context == null) {
				return null;
			}
			foreach (CodeProfiler codeProfiler in context.CodeProfilerObjects) {
				if (!codeProfiler.m_bIsNamedSubOperation) {
					return codeProfiler;
				}
			}

			return null;
		}

		/// <summary>
		/// Obtain current sub operation (aka the interesting operation), if one is in progress.
		/// </summary>
		/// <returns>a reference to the code profiler or {@code null} if there is either no context or none defined</returns>
		public static CodeProfiler GetEnclosingSubOperation() {
			CodeProfilerContext context = CodeProfiler.GetCodeProfilerContext(false);

			if (context == null) {
				return null;
			}
			foreach (CodeProfiler codeProfiler in context.CodeProfilerObjects) {
				if (codeProfiler.m_bIsNamedSubOperation) {
					return codeProfiler;
				}
			}

			return null;
		}

		/// <summary>
		/// Obtain current CodeProfiler object, if one is in progress.
		/// Returns {@code null} if there is currently no context or no frames
		/// are currently active.
		/// </summary>
		/// <returns></returns>
		public static CodeProfiler GetEnclosing() {
			CodeProfilerContext context = CodeProfiler.GetCodeProfilerContext(false);

			if (context == null) {
				return null;
			}
			if (context.CodeProfilerObjects.Count == 0) {
				return null;
			}
			return (CodeProfiler)context.CodeProfilerObjects.Peek();
		}

		/// <summary>
		/// Adds the specified name and value as a FunctionParameter to the parameters array
		/// of the enclosing operation, if available.
		/// </summary>
		/// <param name="name"></param>
		/// <param name="value"></param>
		/// <returns></returns>
		public static FunctionParameter AttachFunctionParameter(string name, object value) {
			return CodeProfiler.AttachFunctionParameter(CodeProfiler.GetEnclosingOperation(), name, value);
		}

		/// <summary>
		/// Like <see cref="AttachFunctionParameter(string, object)"/> except
		/// that the type name is used instead of the object's actual value.
		/// </summary>
		/// <param name="name"></param>
		/// <param name="value"></param>
		/// <returns></returns>
		public static FunctionParameter AttachFunctionParameterTypeOf(string name, object value) {
			return CodeProfiler.AttachFunctionParameterTypeOf(CodeProfiler.GetEnclosingOperation(), name, value);
		}

		/// <summary>
		/// Like <see cref="AttachFunctionParameter(string, object)"/> except that the profiler is directly specified.
		/// </summary>
		/// <param name="profiler"></param>
		/// <param name="name"></param>
		/// <param name="value"></param>
		/// <returns></returns>
		public static FunctionParameter AttachFunctionParameter(CodeProfiler profiler, string name, object value) {
			// Null or named-sub-operation profilers take no parameters, and the call returns null.
			if (profiler == null) {return null;}
			// Named sub operations never report parameters, because they send no start or stop
			// events of their own.
			if (profiler.m_bIsNamedSubOperation) {return null;}

			FunctionParameter fp = new FunctionParameter(name, value);
			lock (profiler.m_syncRootInstance) {
				if (profiler.m_dynamicParams == null) {
					profiler.m_dynamicParams = new ArrayList();
				}
				profiler.m_dynamicParams.Add(fp);
				CodeProfiler.MarkForStatusRefresh(profiler);
			}
			return fp;
		}

		/// <summary>
		/// Like <see cref="AttachFunctionParameter(CodeProfiler, string, object)"/>
		/// except that the type name is used instead of the object's actual value.
		/// </summary>
		/// <param name="profiler"></param>
		/// <param name="name"></param>
		/// <param name="value"></param>
		/// <returns></returns>
		public static FunctionParameter AttachFunctionParameterTypeOf(CodeProfiler profiler, string name, object value) {
			if (profiler == null) {return null;}
			if (profiler.m_bIsNamedSubOperation) {return null;}

			// A null value is recorded as an empty type name.
			FunctionParameter fp = new FunctionParameter(name, ((value == null) ? String.Empty : value.GetType().FullName));
			lock (profiler.m_syncRootInstance) {
				if (profiler.m_dynamicParams == null) {
					profiler.m_dynamicParams = new ArrayList();
				}
				profiler.m_dynamicParams.Add(fp);
				CodeProfiler.MarkForStatusRefresh(profiler);
			}
			return fp;
		}

		/// <summary>
		/// Creates a new function parameter object for use with this profiler
		/// </summary>
		/// <param name="category"></param>
		/// <param name="name"></param>
		/// <param name="value"></param>
		public static FunctionParameter CreateFunctionParameter(string category, string name, object value) {
			// Checked with a null subcategory, so only category-wide filters apply and the
			// top-level rules are not used.
			if (!CodeProfiler.ProfilingEnabled) {return null;}
			if (!CodeProfiler.PassesFilter(category, null)) {return null;}
			return new FunctionParameter(name, value);
		}

		/// <summary>
		/// Like <see cref="CreateFunctionParameter(string, string, object)"/>
		/// except that the type name is used instead of the object's actual value.
		/// </summary>
		/// <param name="category"></param>
		/// <param name="name"></param>
		/// <param name="value"></param>
		/// <returns></returns>
		public static FunctionParameter CreateFunctionParameterTypeOf(string category, string name, object value) {
			if (!CodeProfiler.ProfilingEnabled) {return null;}
			if (!CodeProfiler.PassesFilter(category, null)) {return null;}
			return new FunctionParameter(name, ((value == null) ? String.Empty : value.GetType().FullName));
		}

		/// <summary>
		/// Request that the profiling system attempt to flush any buffered
		/// events from the unmanaged component to the collection point.
		/// </summary>
		public static void Flush() {
			// Errors are swallowed, including the case where no service was found.
			try {
				if (CodeProfiler.ProfilingEnabled) {
					m_profilerService.Flush();
				}
			} catch {
			}
		}

		/// <summary>
		/// Request that the profiling system attempt to flush any buffered
		/// events from the unmanaged component to the collection point.
		/// </summary>
		public static void Flush(int timeout) {
			try {
				if (CodeProfiler.ProfilingEnabled) {
					m_profilerService.Flush(timeout);
				}
			} catch {
			}
		}

		/// <summary>
		/// Starts profiling the current stack frame
		/// </summary>
		/// <param name="category">Category name - used to group code profilers</param>
		/// <param name="subCategory">Sub category name - used to further describe where the method is located</param>
		/// <returns>A CodeProfiler object</returns>
		public static CodeProfiler StartProfiling(string category, string subCategory) {
			return StartProfilingImpl(category, subCategory, String.Empty, false, false, null, null);
		}

		/// <summary>
		/// Starts profiling the current stack frame
		/// </summary>
		/// <param name="category">Category name - used to group code profilers</param>
		/// <param name="subCategory">Sub category name - used to further describe where the method is located</param>
		/// <param name="funcParams">Array of FunctionParameter objects used to list the input parameters for the method</param>
		/// <returns>A CodeProfiler object</returns>
		public static CodeProfiler StartProfiling(string category, string subCategory, params FunctionParameter[] funcParams) {
			return StartProfilingImpl(category, subCategory, String.Empty, false, false, null, funcParams);
		}

		/// <summary>
		/// Starts profiling the current stack frame
		/// </summary>
		/// <param name="timer">A high resolution timer object already created and running</param>
		/// <param name="category">Category name - used to group code profilers</param>
		/// <param name="subCategory">Sub category name - used to further describe where the method is located</param>
		/// <param name="funcParams">Array of FunctionParameter objects used to list the input parameters for the method</param>
		/// <returns>A CodeProfiler object</returns>
		public static CodeProfiler StartProfiling(HighResolutionTimer timer, string category, string subCategory, params FunctionParameter[] funcParams) {
			return StartProfilingImpl(category, subCategory, String.Empty, false, false, timer, funcParams);
		}

		/// <summary>
		/// Starts profiling the current stack frame
		/// </summary>
		/// <param name="category">Category name - used to group code profilers</param>
		/// <param name="funcParams">Array of FunctionParameter objects used to list the input parameters for the method</param>
		/// <returns>A CodeProfiler object</returns>
		public static CodeProfiler StartProfiling(string category, params FunctionParameter[] funcParams) {
			return StartProfilingImpl(category, string.Empty, string.Empty, false, false, null, funcParams);
		}

		/// <summary>
		/// This method should be called as early as possible in the destructor of a method being profiled
		/// </summary>
		/// <param name="profiler"></param>
		public static void StopProfiling(CodeProfiler profiler) {
			StopProfilingImpl(profiler);
		}

		/// <summary>
		/// If true no code profiler data is sent to the collection point
		/// </summary>
		public static bool DiscardData {
			get {return CodeProfiler.discardData;}
			set {CodeProfiler.discardData = value;}
		}

		/// <summary>
		/// The minimum number of milliseconds an operation has to run before
		/// its data is actually recorded by the profiling system. By default -1
		/// which indicates that no minimum duration filter is in effect.
		/// </summary>
		public static double DurationFilter {
			get {return CodeProfiler.durationFilter;}
			set {CodeProfiler.durationFilter = value;}
		}

		/// <summary>
		/// If set to true then top-level web requests (i.e. requests where no
		/// call enclosing call frame exists) are passed to the filter.
		/// </summary>
		public static bool CaptureTopLevel {
			get {return CodeProfiler.captureTopLevel;}
			set {CodeProfiler.captureTopLevel = value;}
		}

		/// <summary>
		/// If set to true then methods that do not match any filters will be
		/// filtered by default. By default this is false, implying that methods
		/// that match no filters will be considered to pass.
		/// </summary>
		public static bool FilterImplicit {
			get {return CodeProfiler.filterImplicit;}
			set {CodeProfiler.filterImplicit = value;}
		}

		/// <summary>
		/// If true then top-level codeprofiler object filters are considered
		/// after normal method categories. If false then normal method categories
		/// are not considered. Defaults to false. Note that if either this value
		/// or <see cref="CaptureTopLevel"/> is turned on, all captured top-level calls
		/// are considered together.
		/// </summary>
		public static bool FilterTopLevel {
			get {return CodeProfiler.filterTopLevel;}
			set {CodeProfiler.filterTopLevel = value;}
		}

		/// <summary>
		/// Determines if a specific call category and subcategory combination
		/// passes currently in-effect filters.
		/// </summary>
		/// <param name="category">the category to check</param>
		/// <param name="subCategory">the subcategory to check</param>
		/// <returns>true if the call passes the filter false otherwise</returns>
		private static bool PassesFilter(string category, string subCategory) {
			if (category == null) {
				category = String.Empty;
			}
			if (subCategory == null) {
				subCategory = String.Empty;
			}

			// First check the disallow list - if the call has been explicitly
			// disallowed, it is not considered.
			if (CodeProfiler.ContainsFilter(CodeProfiler.disallowFilters, category, subCategory)) {
				return false;
			}

			// Next check the allow list - if the call has been explicitly
			// allowed it is considered
			if (CodeProfiler.ContainsFilter(CodeProfiler.allowFilters, category, subCategory)) {
				return true;
			}

			// If the method is implicitly filtered, then the call is not considered
			return !CodeProfiler.filterImplicit;
		}

		/// <summary>
		/// Determines if a specific call category and subcategory combination
		/// passes currently in-effect filters, taking top-level calls into account.
		/// </summary>
		/// <param name="category"></param>
		/// <param name="subCategory"></param>
		/// <param name="isTopLevel"></param>
		/// <returns></returns>
		private static bool PassesFilter(string category, string subCategory, bool isTopLevel) {
			// With CaptureTopLevel set, top-level calls bypass the category filters. With
			// FilterTopLevel set, non-top-level calls bypass them instead.
			if (isTopLevel && CodeProfiler.captureTopLevel) {
				return true;
			}
			if (!isTopLevel && CodeProfiler.filterTopLevel) {
				return true;
			}
			return CodeProfiler.PassesFilter(category, subCategory);
		}

		/// <summary>
		/// Determines if a give category, subcategory has any filters specified
		/// in one of the specified collections.
		/// </summary>
		/// <param name="target"></param>
		/// <param name="category"></param>
		/// <param name="subCategory"></param>
		/// <returns></returns>
		private static bool ContainsFilter(Hashtable target, string category, string subCategory) {
			Hashtable inner = (Hashtable)target[category];
			if (inner == null) {
				return false;
			}
			// An empty-string key marks a category-wide filter that matches every subcategory.
			return (inner.Contains(String.Empty) || inner.Contains(subCategory));
		}
		
		/// <summary>
		/// Adds a call filter to the list of filtered calls. Use the allow
		/// parameter to add the call to the list of allowed calls or the list
		/// of disallowed calls. With no subcategory specified this method adds
		/// a call category filter, applicable for any subcategory within the
		/// category specified.
		/// </summary>
		/// <param name="allow">true to add to the allowed filter list false for the disallowed list</param>
		/// <param name="category">the category to add</param>
		public static void AddFilter(bool allow, string category) {
			CodeProfiler.AddFilter(allow, category, null);
		}

		/// <summary>
		/// Adds a call filter to the list of filtered calls. Use the allow
		/// parameter to add the call to the list of allowed calls or the list
		/// of disallowed calls. If the subcategory parameter is null then the
		/// filter will only match undivided categories.
		/// </summary>
		/// <param name="allow">true to add to the allowed filter list false for the disallowed list</param>
		/// <param name="category">the category to add</param>
		/// <param name="subCategory">the subcategory to add, relative to the specified category</param>
		public static void AddFilter(bool allow, string category, string subCategory) {
			// Adding requires a category, while RemoveFilter ignores a null one.
			if (category == null) {
				throw new ArgumentNullException("category", "A category must be specified.");
			}
			Hashtable target = (allow) ? CodeProfiler.allowFilters : CodeProfiler.disallowFilters;
			Hashtable inner = (Hashtable)target[category];
			if (inner == null) {
				inner = Hashtable.Synchronized(new Hashtable());
				target[category] = inner;
			}
			if (subCategory == null) {
				// A null subcategory is stored as the empty key, which ContainsFilter treats as
				// matching every subcategory of the category.
				inner[String.Empty] = String.Empty;
			} else {
				inner[subCategory] = subCategory;
			}
		}

		/// <summary>
		/// Clears all filters - this will cause all calls to be measured
		/// </summary>
		public static void ClearFilters() {
			// After clearing, every call falls through to !FilterImplicit.
			CodeProfiler.allowFilters.Clear();
			CodeProfiler.disallowFilters.Clear();
		}

		/// <summary>
		/// Removes a call category filter from the allowed or disallowed list.
		/// If the specified category has no explicit filter then no action is
		/// taken.
		/// </summary>
		/// <param name="allow">if true removes from the allowed call list, otherwise removes from disallow list</param>
		/// <param name="category">the category to remove</param>
		public static void RemoveFilter(bool allow, string category) {
			CodeProfiler.RemoveFilter(allow, category, null);
		}

		/// <summary>
		/// Removes a call category/subcategory filter from the allowed or
		/// disallowed list. Removes of a non-existant filter have no effect.
		/// </summary>
		/// <param name="allow">if true removes from the allowed call list, otherwise removes from disallow list</param>
		/// <param name="category">the category to remove</param>
		/// <param name="subCategory">the subcategory to remove</param>
		public static void RemoveFilter(bool allow, string category, string subCategory) {
			if (category == null) {
				return;
			}
			Hashtable target = (allow) ? CodeProfiler.allowFilters : CodeProfiler.disallowFilters;
			Hashtable inner = (Hashtable)target[category];
			if (inner == null) {
				return;
			}
			if (subCategory == null) {
				inner.Remove(String.Empty);
			} else {
				inner.Remove(subCategory);
			}
		}

		/// <summary>
		/// Globally enables or disables code profiling
		/// </summary>
		public static bool ProfilingEnabled {
			// This flag is held by CodeProfilerServiceRemote and shared by every caller in the
			// process.
			get {return CodeProfilerServiceRemote.ProfilerEnabledCode;}
			set {CodeProfilerServiceRemote.ProfilerEnabledCode = value;}
		}

		private static void SetCodeProfilerContext(CodeProfilerContext profileContext) {
			if (profileContext != null) {
				// HTTP requests keep the context in HttpContext.Items under "CodeProfiler". Other
				// threads use the call context under ProfilerContextDataName.
				// GetCodeProfilerContext must read the same keys.
				object o = HttpContext.Current;
				if (o != null) {
					HttpContext httpContext = (o as HttpContext);
					if (httpContext != null) {
						httpContext.Items["CodeProfiler"] = profileContext;
						return;
					}
				}
				CallContext.SetData(CodeProfiler.ProfilerContextDataName, profileContext);
			}
		}

		/// <summary>
		/// With createIfNotExist false this returns null when no context exists yet.
		/// </summary>
		internal static CodeProfilerContext GetCodeProfilerContext(bool createIfNotExist) {
			CodeProfilerContext context;
			
			object o = HttpContext.Current;
			if (o != null) {
				HttpContext httpContext = (o as HttpContext);
				if (httpContext != null) {
					context = (httpContext.Items["CodeProfiler"] as CodeProfilerContext);
					if (context == null) {
						if (createIfNotExist) {
							context = new CodeProfilerContext();
							httpContext.Items["CodeProfiler"] = context;
						}
					}
					return context;
				}
			}

			context = (CallContext.GetData(CodeProfiler.ProfilerContextDataName) as CodeProfilerContext);
			if (context == null) {
				if (createIfNotExist) {
					context = new CodeProfilerContext();
					CallContext.SetData(CodeProfiler.ProfilerContextDataName, context);
				}
			}
			return context;
		}

		private static CodeProfiler StartProfilingImpl(string category, string subCategory, string subOperationName, bool bIsNamedSubOperation, bool bIsLocalSubOperation, HighResolutionTimer overrideTimer, params FunctionParameter[] funcParams) {
			if (category == null) {
				throw new ArgumentNullException("category");
			}

			// Measure how much time we're spending inside start profiling
			HighResolutionTimer overheadTimer = null;

			try {
				// Go find a context object
				CodeProfilerContext context;
				bool mutexAquired = false;
				Guid remoteCallId;

				// If the context is valid, this is an instance of a code profiling object.
				// It represents a method's beginning.
				try {
					// If the code profiler is not switched on no need to continue
					if (!CodeProfiler.ProfilingEnabled) {
						return null;
					}

					// Stopwatch to measure overhead
					overheadTimer = new HighResolutionTimer();
					overheadTimer.Start();
					context = CodeProfiler.GetCodeProfilerContext(true);
					if (context == null) {
						return null;
					}

					// Enter the context's critical section before touching its call stack
					mutexAquired = false;
					try {
						// If the critical section cannot be entered, the call is simply not
						// profiled.
						mutexAquired = context.BeginCriticalSection();
						if (!mutexAquired) {
							return null;
						}

						// Programming paranoia case: the function parameters can be any type and the CLR
						// needn't check for null before the callee de-references the object if its a method
						// invocation (so NullReferenceException is a possibility). We check for nulls here
						// and skip profiling of this call in that case.
						if (funcParams != null) {
							// A single null parameter means the whole call is not profiled.
							foreach (FunctionParameter fp in funcParams) {
								if (fp == null) {
									return null;
								}
							}
						}

						// Try to retrieve the parent's profiler ID for the call context. This is used for
						// distributed profiling if a new context is associated with this method. If remoteCallId
						// is not Guid.Empty and "context" is a new context we are actually on a newly created
						// thread in a different domain, so we need to use that id as the parent id and mark this
						// call as a remoting entry point.
						{
							object o = CallContext.LogicalGetData("CodeProfilerID");
							if (o != null) {
								remoteCallId = (Guid)o;
							} else {
								remoteCallId = Guid.Empty;
							}
						}
						Guid parentProfilerId = context.CodeProfilerID;
						bool isRemoteCall = false;
						// An id carried in the logical call context is used only when this context
						// has no parent of its own. In that case the call is a remoting entry
						// point.
						if (parentProfilerId == Guid.Empty && remoteCallId != Guid.Empty) {
							parentProfilerId = remoteCallId;
							isRemoteCall = true;
						}
						if (bIsNamedSubOperation) {
							// A named sub operation needs a name and an enclosing frame, local or
							// remote, so it is never top-level.
							if ((subOperationName == null) || subOperationName.Length == 0) {
								return null;
							}
							if (parentProfilerId == Guid.Empty) {
								return null;
							}
						}

						CodeProfiler.InitializeFilters();
						// A call with no parent of any kind counts as top-level for filtering. For
						// named sub operations that case has already returned.
						if (!CodeProfiler.PassesFilter(category, subCategory, (parentProfilerId == Guid.Empty))) {
							return null;
						}

						// Create a code profiler object to represent this method
						CodeProfiler codeProfiler = new CodeProfiler();
						HighResolutionTimer timer;
						if (overrideTimer == null) {
							timer = new HighResolutionTimer();
						} else {
							timer = overrideTimer;
						}

						// If this is a remoting call, then mark it appropriately...
						// Each new site entry point within a distributed call is marked. Completions
						// are not marked right now.
						if (!bIsNamedSubOperation) {
							if (isRemoteCall) {
								// If this is the first parameter, simply set it up, otherwise
								// add it to the list up uhhh... front.
								if (funcParams == null) {
									// Remote entry points carry an "executionContextTransition"
									// parameter, always first in the list.
									funcParams = new FunctionParameter [] {
										new FunctionParameter("executionContextTransition", true)
									};
								} else {
									FunctionParameter[] p = new FunctionParameter[funcParams.Length + 1];
									p[0] = new FunctionParameter("executionContextTransition", true);
									Array.Copy(funcParams, 0, p, 1, funcParams.Length);
									funcParams = p;
								}
							}
						}

						// Start the timer here. The overhead of the object allocations followed by the call
						// stack capture code is significant, especially because the call stack is captured.
						timer.Start();

						// This is the stack count before the push, so a top-level frame has depth
						// 0.
						int profilerStackDepth = 0;

						// Init object and push on stack
						codeProfiler.m_context = context;
						codeProfiler.m_timer = timer;
						codeProfiler.m_bIsNamedSubOperation = bIsNamedSubOperation;
						codeProfiler.m_subOperationName = subOperationName;
						codeProfiler.m_bIsLocalSubOperation = bIsNamedSubOperation ? bIsLocalSubOperation : false;
						codeProfiler.m_params = funcParams;
						codeProfiler.m_category = category;
						codeProfiler.m_subCategory = subCategory;
						codeProfiler.m_parentProfilerId = parentProfilerId;
						if (isRemoteCall) {
							codeProfiler.m_isRemotingEntryPoint = true;
							codeProfiler.m_remoteCallStack = new Guid[] {remoteCallId};
						}

						// Code profiler ID must be cached here so that the proper parent profiler ID is used
						// when the construct the function parameter event. We only cache it for real
						// non-named-suboperation call frames.
						if (!bIsNamedSubOperation) {
							// LogicalSetData flows into threads and remoting calls started from
							// here. There it is read back as the remote parent id.
							CallContext.LogicalSetData("CodeProfilerID", codeProfiler.m_profilerId);
						}

						// Get the context's depth so that we know how deep we just went
						profilerStackDepth = context.CodeProfilerObjects.Count;

						// Generate a StartProfilingEvent object
						// We only emit the start profiling event - and only do so for non-named-suboperations - if we are
						// not deferring extraction. If we are deferring extraction, we need to check the duration at the
						// end so we emit the whole thing at once at that point.
						if (!bIsNamedSubOperation) {
							bool disableStackTraceProfilerLogging = LogSupport.DisableStackTraceProfilerLogging;
							// Skipping two frames drops StartProfilingImpl and the public
							// overload, which holds only while every overload calls
							// StartProfilingImpl directly.
							StackTrace stackTrace = disableStackTraceProfilerLogging ? null : new StackTrace(2, true);
							string method = string.Empty;
							
							if ((stackTrace != null) && (stackTrace.FrameCount > 0)) {
								method = stackTrace.GetFrame(0).GetMethod().ToString();
							}

							StartProfilingEvent startEvent = new StartProfilingEvent(codeProfiler.m_profilerId, method, category, subCategory, ProfilerData.GetStackTrace(stackTrace), funcParams, StartProfilingEvent.CurrentAppDomainName, StartProfilingEvent.CurrentThreadId, ProfilerData.CurrentProcessName, StartProfilingEvent.CurrentUserName, ProfilerData.ConvertToDateTime(timer.StartTime), profilerStackDepth, codeProfiler.m_parentProfilerId);
							// A negative filter sends the start event immediately. Any other value
							// holds it on the profiler until the duration is known at stop time.
							if (CodeProfiler.durationFilter < 0.0) {
								if (CodeProfiler.m_profilerService != null && !CodeProfiler.discardData) {
									CodeProfiler.m_profilerService.Notify(startEvent);
								}
							} else {
								codeProfiler.m_deferredStartEvent = startEvent;
							}
						}

						// Add this onto the stack
						context.Push(codeProfiler);

						// We're live
						codeProfiler.m_bValid = true;

						return codeProfiler;
					} finally {
						// The critical section is released on every path, including the early null
						// returns above.
						if (mutexAquired) {
							context.EndCriticalSection();
						}
					}
				}
				catch (Exception error) {
					// Any failure here switches profiling off for the whole process until it is
					// enabled again.
					CodeProfiler.ProfilingEnabled = false;

					string errorMessage = string.Format("CodeProfiler.StartProfilingImpl failed. Error: {0}", new object [] {error.GetType().Name + " " + error.Message + " " + error.StackTrace});
					Trace.WriteLine(errorMessage);
					LogSupport.Write(errorMessage);
					return null;
				}
			} finally {
				// Compute overhead
				if (overheadTimer != null) {
					overheadTimer.Stop();
					LogSupport.Write(LogSeverity.ProfilerTiming, "CodeProfiler: StartProfiling overhead of " + overheadTimer.TotalMilliseconds + " ms.");
					// Start overhead is charged after the push, so the new frame includes its own
					// start cost. Stop overhead is charged after the pop, so the stopped frame
					// does not include its own stop cost.
					CodeProfiler.AddOverheadTime(overheadTimer.TotalMilliseconds);
				}
			}
		}

		/// <summary>
		/// This method attempts to charge the specified overhead time to all currently
		/// running code profiler objects for profiler overhead, so that we can de-skew
		/// it at the collection point. It treats the contained operations as top level
		/// and so we add the overhead time to each one.
		/// </summary>
		/// <param name="overheadTime">the overhead time in milliseconds to allocate to each object in the current context</param>
		internal static void AddOverheadTime(double overheadTime) {
			// This happens at completion time and start time, so anything that we don't
			// care about due to errors or something shouldn't cause any failures.
			try {
				CodeProfilerContext context = CodeProfiler.GetCodeProfilerContext(false);
				if (context == null) {
					return;
				}
				if (context.CodeProfilerObjects.Count > 0) {
					SubOperationData soData;

					// Each non-named frame on the stack is charged the full overhead. With three
					// open frames and 0.2 ms of overhead, each gets +1 count and +0.2 ms under
					// "InternalOverhead".
					foreach (CodeProfiler cp in context.CodeProfilerObjects) {
						if (!cp.m_bIsNamedSubOperation) {
							soData = (SubOperationData)(cp.m_subOperationDurations["InternalOverhead"]);
							if (soData == null) {
								soData = new SubOperationData();
								soData.OperationCount = 0;
								soData.OperationDuration = 0.0;
								cp.m_subOperationDurations["InternalOverhead"] = soData;
							}
							soData.OperationCount += 1;
							soData.OperationDuration += overheadTime;
						}
					}
				}
			} catch {
			}
		}

		private static void StopProfilingImpl(CodeProfiler codeProfiler) {
			// Measure how much time we're spending here
			HighResolutionTimer overheadTimer = null;
			try {
				try {
					overheadTimer = new HighResolutionTimer();
					overheadTimer.Start();

					double durationMs = 0.0;

					// Make sure it is valid and not yet termninated.
					if (codeProfiler == null || !codeProfiler.m_bValid || codeProfiler.m_disposed) {
						return;
					}
					// The second check under the lock stops an explicit StopProfiling and Dispose
					// from both completing the same frame.
					lock (codeProfiler.m_syncRootInstance) {
						if (!codeProfiler.m_bValid || codeProfiler.m_disposed) {
							return;
						}
						codeProfiler.m_disposed = true;
					}

					// Compute our duration timings before other stuff that may take a while.
					codeProfiler.m_timer.Stop();

					// Now do the pop operation
					CodeProfilerContext context = CodeProfiler.GetCodeProfilerContext(false);
					// When the current thread or request has no context, the context the frame was
					// started in is installed again so the pop still finds its stack.
					if (context == null) {
						if (codeProfiler.m_context != null) {
							CodeProfiler.SetCodeProfilerContext(codeProfiler.m_context);
							context = codeProfiler.m_context;
						}
					}
					if (context == null) {
						return;
					}
					durationMs = codeProfiler.m_timer.TotalMilliseconds;
					if (context.CodeProfilerObjects.Count > 0) {
						CodeProfiler top = context.Pop();
						if (top != codeProfiler) {
							// Pops every frame above this one, so inner frames that were never
							// stopped are dropped without events. If this profiler is not on the
							// stack at all, the loop empties the stack.
							for (; ((context.CodeProfilerObjects.Count > 0) && (top != codeProfiler)); top = context.Pop()) {
								// Keep going until we get to the one we need, the exceptional case is dealt with next.
							}
						}
						if (top != codeProfiler) {
							// If this happens, investigate the reasons - possibly remoting ordering issues?
							Trace.WriteLine("Currently terminating statement not found in current thread call stack");
						}
					}

					// Set the parent codeprofiler ID to the empty GUID so that sub-calls from a non
					// CodeProfiler-annotated calling instance don't incorrectly recorded as
					// parent/child relation ships.
					// We only cache it for real non-named-suboperation call frames.
					if (!codeProfiler.m_bIsNamedSubOperation) {
						// Restores the logical id that was current before this frame started,
						// which may be a remote parent id. Later sibling calls and spawned work
						// then get the right parent.
						CallContext.LogicalSetData("CodeProfilerID", codeProfiler.ParentProfilerID);
					}

					// If profiling is not enabled, we can stop here
					if (!CodeProfiler.ProfilingEnabled) {
						return;
					}

					// If this object is a named sub operation, attach the duration to that suboperation
					// in the suboperation map for the operation node it contains within. Later when we
					// compute the total, we'll bring that over to the total map and execute the subtract
					if (codeProfiler.m_bIsNamedSubOperation) {
						// A named sub operation records its own duration under its name. The
						// totals are then merged into enclosing frames below.
						SubOperationData soData = (SubOperationData)(codeProfiler.m_subOperationDurations[codeProfiler.m_subOperationName]);
						if (soData == null) {
							soData = new SubOperationData();
							soData.OperationCount = 0;
							soData.OperationDuration = 0.0;
							codeProfiler.m_subOperationDurations[codeProfiler.m_subOperationName] = soData;
						}
						soData.OperationCount += 1;
						soData.OperationDuration += durationMs;
					}

					// If this object is a named sub operation, tally it to the nearest enclosing non named-sub-op operation.
					if (codeProfiler.m_bIsNamedSubOperation && context.CodeProfilerObjects.Count > 0) {
						// Walks the stack from the innermost frame. A local sub operation is added
						// only to the nearest non-named frame. Otherwise the loop goes on and adds
						// the totals to every enclosing non-named frame. Named frames are skipped
						// because they keep only their own entry.
						foreach (CodeProfiler cp in context.CodeProfilerObjects) {
							if (!cp.m_bIsNamedSubOperation) {
								foreach (DictionaryEntry entry in codeProfiler.m_subOperationDurations) {
									SubOperationData newSOData = (SubOperationData)(entry.Value);
									SubOperationData existingSOData = (SubOperationData)(cp.m_subOperationDurations[entry.Key]);
									if (existingSOData == null) {
										existingSOData = new SubOperationData();
										existingSOData.OperationCount = 0;
										existingSOData.OperationDuration = 0.0;
										cp.m_subOperationDurations[entry.Key] = existingSOData;
									}
									existingSOData.OperationCount += newSOData.OperationCount;
									existingSOData.OperationDuration += newSOData.OperationDuration;
								}

								// If we're done here, break out
								if (codeProfiler.m_bIsLocalSubOperation) {
									break;
								}
							}
						}
					}

					// Generate a StopProfilingEvent object for only non-named-suboperation objects
					if (!codeProfiler.m_bIsNamedSubOperation) {
						// If we're deferring event extraction, we may need to send the start event now if the duration
						// counter has been exceeded.
						bool sendStopEvent = true;
						if (codeProfiler.m_deferredStartEvent != null) {
							// Decide whether to send the start event and leave it once we see how long we ran
							if (CodeProfiler.durationFilter < 0.0 || durationMs > CodeProfiler.durationFilter)
							{
								if (CodeProfiler.m_profilerService != null && !CodeProfiler.discardData) {
									CodeProfiler.m_profilerService.Notify(codeProfiler.m_deferredStartEvent);
								}
							} else {
								sendStopEvent = false;
							}
						}
						// When the stop event is not sent, performance counters are not updated
						// either.
						if (sendStopEvent)
						{
							// De-aggregate the dynamic function parameters into one group
							// from their existing containers
							int staticParamCount = (codeProfiler.m_params == null)
								? 0 : codeProfiler.m_params.Length;
							int dynamicParamCount = (codeProfiler.m_dynamicParams == null)
								? 0 : codeProfiler.m_dynamicParams.Count;
							FunctionParameter[] allParams;
							// With no parameters the event and the counters get null rather than
							// an empty array.
							if (staticParamCount + dynamicParamCount > 0) {
								allParams = new FunctionParameter[staticParamCount +
									dynamicParamCount];
								if (staticParamCount > 0) {
									Array.Copy(codeProfiler.m_params, 0, allParams, 0,
										staticParamCount);
								}
								if (dynamicParamCount > 0) {
									codeProfiler.m_dynamicParams.CopyTo(0, allParams,
										staticParamCount, dynamicParamCount);
								}
							} else {
								allParams = null;
							}

							CodeProfiler.TrackPerformanceCounters(codeProfiler.m_category, codeProfiler.m_subCategory, allParams, durationMs);

							// Hashtable.Clone is shallow. The event gets its own key set but
							// shares the SubOperationData objects with this profiler.
							StopProfilingEvent stopEvent = new StopProfilingEvent(codeProfiler.m_profilerId, durationMs, (Hashtable)codeProfiler.m_subOperationDurations.Clone(), allParams);
							if (CodeProfiler.m_profilerService != null && !CodeProfiler.discardData) {
								CodeProfiler.m_profilerService.Notify(stopEvent);
							}
						}
					}
				} catch (Exception error) {
					// Any failure here switches profiling off for the whole process.
					CodeProfiler.ProfilingEnabled = false;

					string errorMessage = string.Format("CodeProfiler.StopProfilingImpl failed. Error: {0}", new object [] {error.Message});
					Trace.WriteLine(errorMessage);
					LogSupport.Write(errorMessage);
				}
			} finally {
				if (overheadTimer != null) {
					overheadTimer.Stop();
					LogSupport.Write(LogSeverity.ProfilerTiming, "CodeProfiler: StopProfiling overhead of " + overheadTimer.TotalMilliseconds + " ms.");
					CodeProfiler.AddOverheadTime(overheadTimer.TotalMilliseconds);
				}
			}
		}

		private static double TicksToMilliseconds(long counterTicks) {
			// Example: 25,000 ticks at a frequency of 10,000,000 per second gives 2.5 ms.
			return ((double)counterTicks / (double)HighResolutionTimer.Frequency) * 1000.0;
		}

		private static long MillisecondsToTicks(double ms) {
			// Example: 2.5 ms at a frequency of 10,000,000 per second gives 25,000 ticks, rounded
			// to the nearest tick.
			return (long)Math.Round((ms / 1000.0) * (double)HighResolutionTimer.Frequency);
		}

		/// <summary>
		/// Attempts to find the code profiler service used to collect profiling
		/// events. By default we try to locate a remote object, but if that
		/// fails we just use a null sink.
		/// </summary>
		private static ICodeProfilerServiceDataSink FindProfilerService() {
			CodeProfilerServiceRemote remoteSink = CodeProfilerServiceRemote.Discover();
			if (remoteSink != null) {
				return new CodeProfilerServicePipeline(remoteSink);
			}
			return null;
		}

		#region IDisposable Members
		/// <summary>
		/// Disposes this object
		/// </summary>
		public void Dispose() {
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Dispose method - performs profiling operation termination
		/// </summary>
		/// <param name="disposing"></param>
		private void Dispose(bool disposing) {
			if (!this.m_disposed) {
				// The finalizer path skips StopProfiling and only removes the object from the
				// refresh table.
				if (disposing) {
					try {
						// If there is an exception code installed, store it.
						int exceptionCode = Marshal.GetExceptionCode();
						// Exception codes 0 and 0xCCCCCCCC are not recorded.
						if (exceptionCode != 0 && exceptionCode != unchecked((int)0xCCCCCCCC)) {
							CodeProfiler.AttachFunctionParameter(this, "exceptionCode", exceptionCode);
						}
					} catch {
					}
					CodeProfiler.StopProfiling(this);
				}
				try {
					CodeProfiler.UnmarkForStatusRefresh(this);
				} catch {
				}
			}
			// Set on both paths so a second Dispose does nothing.
			this.m_disposed = true;
		}

		/// <summary>
		/// Destructor just calls Dispose...
		/// </summary>
		~ CodeProfiler() {
			Dispose(false);
		}
		#endregion

		/// <summary>
		/// ID of the CodeProfiler object
		/// </summary>
		public Guid ProfilerID {
			get {return this.m_profilerId;}
		}

		/// <summary>
		/// ID of the parent CodeProfiler object
		/// </summary>
		public Guid ParentProfilerID {
			get {return this.m_parentProfilerId;}
		}

		/// <summary>
		/// Determines whether this codeprofiler is a named sub operation - this
		/// is used to aggregate multiple repeated measure events into a single
		/// counter.
		/// </summary>
		public bool IsSubOperation {
			get {return this.m_bIsNamedSubOperation;}
		}

		public bool IsRemotingEntryPoint {
			get {return this.m_isRemotingEntryPoint;}
		}

		public Guid[] RemoteCallStack {
			// Holds the single remote parent id for an entry point, otherwise null.
			get {return this.m_remoteCallStack;}
		}

		/// <summary>
		/// Gets and sets the high resolution timer contained within this
		/// code profiler object.
		/// </summary>
		public HighResolutionTimer Timer {
			// Replacing the timer after start changes what StopProfiling stops and measures.
			get {
				return this.m_timer;
			}
			set {
				this.m_timer = value;
			}
		}

		/// <summary>
		/// Marks a codeprofiler object for inclusion in the managed status refresh
		/// process. This process can be used to send updated function parameters
		/// for operations that are currently active and whose parameters may have
		/// changed.
		/// </summary>
		/// <param name="codeProfiler">the code profiler object to track</param>
		private static void MarkForStatusRefresh(CodeProfiler codeProfiler) {
			if (codeProfiler == null) {return;}
			lock (codeProfiler.m_syncRootInstance) {
				// Deferred profilers are kept out of the refresh table because their start event
				// has not been sent, so a parameter update would refer to an unknown id.
				if (codeProfiler.m_deferredStartEvent != null) {return;}
				lock (CodeProfiler.statusRefresh.SyncRoot) {
					// Re-marking replaces the entry with a fresh one whose tally and last count
					// are 0, so the next tick always sees a change and sends the full list.
					CodeProfiler.statusRefresh[codeProfiler.m_profilerId] = new CodeProfiler.PendingEventInfo(codeProfiler, 0);
					// The first entry starts the periodic timer; the callback stops it again when
					// the table is empty.
					if (CodeProfiler.statusRefresh.Count == 1) {
						CodeProfiler.statusRefreshTimer.Change(StatusRefreshPeriod, StatusRefreshPeriod);
					}
				}
			}
		}

		/// <summary>
		/// Removes an object from the live status refresh process.
		/// </summary>
		/// <param name="codeProfiler">the object to remove</param>
		private static void UnmarkForStatusRefresh(CodeProfiler codeProfiler) {
			if (codeProfiler == null) {return;}
			lock (codeProfiler.m_syncRootInstance) {
				lock (CodeProfiler.statusRefresh.SyncRoot) {
					CodeProfiler.statusRefresh.Remove(codeProfiler.m_profilerId);
				}
			}
		}

		/// <summary>
		/// Refreshes the status of all outstanding CodeProfiler objects.
		/// </summary>
		/// <param name="state"></param>
		private static void StatusRefreshCallback(object state) {
			// Make a copy so we don't lock for long.
			ArrayList refreshList = new ArrayList();
			lock(CodeProfiler.statusRefresh.SyncRoot) {
				// The values are copied under the lock so events are sent without holding
				// statusRefresh.
				refreshList.AddRange(CodeProfiler.statusRefresh.Values);
			}
			foreach (PendingEventInfo pei in refreshList) {
				CodeProfiler codeProfiler = pei.CodeProfiler;
				// Lock the profiler for the event firing
				lock (codeProfiler.m_syncRootInstance) {
					try {
						// RefreshTally is post-incremented, so tallies 0 through 11 refresh and
						// the thirteenth tick removes the entry. At 5000 ms a tick, that is about
						// 60 s of refreshes after the last parameter was attached, because each
						// attach resets the tally to 0.
						if (codeProfiler.m_disposed || codeProfiler.m_deferredStartEvent != null || (pei.RefreshTally++ >= MaxRefreshes)) {
							// Remove this object - if its currently deferring or has been disposed,
							// or has timed out.
							CodeProfiler.UnmarkForStatusRefresh(codeProfiler);
						} else {
							if (pei.StatusChanged()) {
								// De-aggregate the dynamic function parameters into one group
								// from their existing containers
								int staticParamCount = (codeProfiler.m_params == null)
									? 0 : codeProfiler.m_params.Length;
								int dynamicParamCount = (codeProfiler.m_dynamicParams == null)
									? 0 : codeProfiler.m_dynamicParams.Count;
								FunctionParameter[] allParams = new FunctionParameter[staticParamCount +
									dynamicParamCount];
								if (staticParamCount > 0) {
									Array.Copy(codeProfiler.m_params, 0, allParams, 0,
										staticParamCount);
								}
								if (dynamicParamCount > 0) {
									codeProfiler.m_dynamicParams.CopyTo(0, allParams,
										staticParamCount, dynamicParamCount);
								}

								// Create a custom event marked as a parameter update event
								ParameterUpdateEvent e = new ParameterUpdateEvent(
									codeProfiler.m_profilerId, allParams);

								// And fire away
								if (CodeProfiler.m_profilerService != null && !CodeProfiler.discardData) {
									CodeProfiler.m_profilerService.Notify(e);
								}
							}
						}
					} catch {
						// Normally, and especially in this case, its the safe thing to do
						// to not tell the user why you failed. If something goes wrong,
						// we don't care enough to not disturb them with an unhandled exception.
						// Either it didn't grab dynamic params like it should have or
						// someone else called dispose. Either way, stop this thing from causing
						// trouble.
						CodeProfiler.UnmarkForStatusRefresh(codeProfiler);
					}
				}
			}
			// The timer is stopped only after this pass, and only if no new entries were added
			// meanwhile.
			lock (CodeProfiler.statusRefresh.SyncRoot) {
				if (CodeProfiler.statusRefresh.Count == 0) {
					CodeProfiler.statusRefreshTimer.Change(Timeout.Infinite, Timeout.Infinite);
				}
			}
		}

		/// <summary>
		/// This method makes sure that the filter initialization
		/// code is only done once for all code profiler-instrumented
		/// code.
		/// </summary>
		private static void InitializeFilters() {
			// Runs once per process. The first caller waits in WaitForControlCommand while holding
			// the lock, and later callers block on the lock until the flag is set.
			if (CodeProfiler.filtersInitialized) {
				return;
			}
			lock(CodeProfiler.filtersInitializedSyncRoot) {
				if (CodeProfiler.filtersInitialized) {
					return;
				}

				CodeProfilerServicePipeline pipeline = (m_profilerService as CodeProfilerServicePipeline);
				if (pipeline != null) {
					pipeline.WaitForControlCommand();
				}

				CodeProfiler.filtersInitialized = true;
			}
		}

		/// <summary>
		/// Installs the code profiler performance counters described by the
		/// specified definitions.
		/// </summary>
		/// <param name="definitions"></param>
		public static void InstallPerformanceCounters(PerformanceCounterDefinition[] definitions) {
            if (!ProfilingEnabled) {
                return;
            }
            try {
				lock (CodeProfiler.registeredCounters.SyncRoot) {
					// The module and its handlers are set up once. The handlers change
					// registeredCounters and performanceCounterCount, which
					// TrackPerformanceCounters reads under the same SyncRoot lock.
					if (CodeProfiler.counterModule == null) {
						CodeProfiler.counterModule = new CodeProfilerPerformanceCounterModule();
						CodeProfiler.counterModule.CounterRegistered += new ProfilerPerformanceCounterEventHandler(CounterModuleCounterRegisteredHandler);
						CodeProfiler.counterModule.CounterUnregistered += new ProfilerPerformanceCounterEventHandler(CounterModuleCounterUnregisteredHandler);
					}

					// A null or empty list is passed to the module as null.
					if ((definitions == null) || (definitions.Length == 0)) {
						CodeProfiler.counterModule.UpdateCounters(null);
						return;
					}

					CodeProfilerPerformanceCounter[] counters = new CodeProfilerPerformanceCounter[definitions.Length];
					for (int i = 0; i < counters.Length; i++) {
						counters[i] = new CodeProfilerPerformanceCounter(definitions[i]);
					}
					CodeProfiler.counterModule.UpdateCounters(counters);
				}
			} catch (Exception e) {
				// If something goes wrong, clear the module
				CodeProfiler.performanceCounterCount = 0;
				if (CodeProfiler.counterModule != null) {
					CodeProfiler.counterModule.ClearCounters();
					CodeProfiler.registeredCounters.Clear();
				}
				LogSupport.Write(LogSeverity.ProfilerEnhanced, "Failed to install code performance counters. " + e.Message);
			}
		}

		/// <summary>
		/// Updates performance counter data based on a completed code profiler frame.
		/// </summary>
		/// <param name="category"></param>
		/// <param name="subCategory"></param>
		/// <param name="functionParameters"></param>
		/// <param name="duration"></param>
		private static void TrackPerformanceCounters(string category, string subCategory, FunctionParameter[] functionParameters, double duration) {
            // if profiling disabled don't bother
            if (!ProfilingEnabled) {
                return;
            }
			HighResolutionTimer overhead = null;
			try {
				if (LogSupport.TimingProfilerLogging) {
					overhead = new HighResolutionTimer();
					overhead.Start();
				}
				// If nothing is being tracked, no need to continue any
				// further.
				if (CodeProfiler.performanceCounterCount == 0) {
					return;
				}

				// Track operations for the catch-all, the category, the subcategory and the
				// exact category/subcategory combination, in this particular order.
				lock (CodeProfiler.registeredCounters.SyncRoot) {
					if (CodeProfiler.performanceCounterCount == 0) {
						return;
					}
					// Each counter key is hit at most once per call. For "Data"/"Query" the keys
					// are ("",""), ("Data",""), ("","Query") and ("Data","Query"). For "Data"/""
					// they are ("","") and ("Data",""). For ""/"" only ("","") is hit.
					if ((category != null) && (category.Length > 0) && (subCategory != null) && (subCategory.Length > 0)) {
						CodeProfiler.TrackPerformanceCountersInternal(String.Empty, String.Empty, functionParameters, duration);
					}
					if ((subCategory != null) && (subCategory.Length > 0)) {
						CodeProfiler.TrackPerformanceCountersInternal(category, String.Empty, functionParameters, duration);
					}
					if ((category != null) && (category.Length > 0)) {
						CodeProfiler.TrackPerformanceCountersInternal(String.Empty, subCategory, functionParameters, duration);
					}
					CodeProfiler.TrackPerformanceCountersInternal(category, subCategory, functionParameters, duration);
				}
			} catch (Exception e) {
				// If something goes wrong, clear the module
				CodeProfiler.performanceCounterCount = 0;
				if (CodeProfiler.counterModule != null) {
					CodeProfiler.counterModule.ClearCounters();
					CodeProfiler.registeredCounters.Clear();
				}
				LogSupport.Write(LogSeverity.ProfilerEnhanced, "Failed to update code performance counters. " + e.Message);
			} finally {
				if (overhead != null) {
					overhead.Stop();
					LogSupport.Write(LogSeverity.ProfilerTiming, "CodeProfiler: TrackPerformanceCounters overhead of " + overhead.TotalMilliseconds + " ms.");
				}
			}
		}

		/// <summary>
		/// Tracks one level of a code profiler hierarchy.
		/// </summary>
		/// <param name="category"></param>
		/// <param name="subCategory"></param>
		/// <param name="functionParameters"></param>
		/// <param name="duration"></param>
		private static void TrackPerformanceCountersInternal(string category, string subCategory, FunctionParameter[] functionParameters, double duration) {
			if (category == null) {
				category = String.Empty;
			}
			if (subCategory == null) {
				subCategory = String.Empty;
			}
			Hashtable subCategories = (Hashtable)CodeProfiler.registeredCounters[category];
			if (subCategories == null) {
				return;
			}
			ArrayList counters = (ArrayList)subCategories[subCategory];
			if (counters == null) {
				return;
			}

			foreach (CodeProfilerPerformanceCounter counter in counters) {
				// All the filters have to pass. Method parameters match the
				// specified method parameter rules. Prefix and suffix filters
				// require exact prefix and suffix matches.
				bool filtersOk = true;
				// Every filter on every named parameter must pass. A counter whose filters name a
				// parameter this call lacks still counts the call.
				if (functionParameters != null && functionParameters.Length > 0) {
					foreach (FunctionParameter fp in functionParameters) {
						// Parameters with a null name or value never take part in counter
						// filtering.
						if (fp.Name != null && fp.Value != null) {
							IList filters = counter.GetParameters(fp.Name);
							if (filters != null) {
								foreach (PerformanceCounterParameterDefinition filter in filters) {
									switch (filter.Type) {
										case PerformanceCounterParameterDefinitionType.Exact:
											filtersOk &= (fp.Value == filter.ParameterValue);
											break;
										case PerformanceCounterParameterDefinitionType.Prefix:
											filtersOk &= (fp.Value.StartsWith(filter.ParameterValue));
											break;
										case PerformanceCounterParameterDefinitionType.Suffix:
											filtersOk &= (fp.Value.EndsWith(filter.ParameterValue));
											break;
									}
									if (!filtersOk) {
										break;
									}
								}
							}
							if (!filtersOk) {
								break;
							}
						}
					}
				}

				// If needed update the performance counter...
				if (filtersOk) {
					// Plain counters are incremented by one per matching call.
					CodeProfilerPerformanceCounter counterPtr = counter;
					switch(counterPtr.Definition.Type) {
						case PerformanceCounterDefinitionType.AverageDuration:
							// AverageDuration adds the duration in timer ticks to the counter and
							// 1 to its base. For example, calls of 2 ms and 4 ms at a frequency of
							// 10,000,000 add 60,000 ticks over a base of 2.
							CodeProfiler.counterModule.IncrementBy(counterPtr, CodeProfiler.MillisecondsToTicks(duration));
							CodeProfiler.counterModule.IncrementBaseBy(counterPtr, 1);
							break;
						default:
							CodeProfiler.counterModule.Increment(counterPtr);
							break;
					}
				}
			}
		}

		/// <summary>
		/// Called when a counter has been registered.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private static void CounterModuleCounterRegisteredHandler(object sender, ProfilerPerformanceCounterEventArgs e) {
			CodeProfilerPerformanceCounter cp = (CodeProfilerPerformanceCounter)e.Counter;
			string category = cp.Definition.Category;
			string subCategory = cp.Definition.SubCategory;
			if (category == null) {
				category = String.Empty;
			}
			if (subCategory == null) {
				subCategory = String.Empty;
			}
			Hashtable htCategories = (Hashtable)CodeProfiler.registeredCounters[category];
			if (htCategories == null) {
				htCategories = new Hashtable();
				CodeProfiler.registeredCounters[category] = htCategories;
			}
			ArrayList htSubCategories = (ArrayList)htCategories[subCategory];
			if (htSubCategories == null) {
				htSubCategories = new ArrayList();
				htCategories[subCategory] = htSubCategories;
			}
			htSubCategories.Add(cp);
			CodeProfiler.performanceCounterCount += 1;
		}

		/// <summary>
		/// Called when a counter has been unregistered.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private static void CounterModuleCounterUnregisteredHandler(object sender, ProfilerPerformanceCounterEventArgs e) {
			CodeProfilerPerformanceCounter cp = (CodeProfilerPerformanceCounter)e.Counter;
			string category = cp.Definition.Category;
			string subCategory = cp.Definition.SubCategory;
			if (category == null) {
				category = String.Empty;
			}
			if (subCategory == null) {
				subCategory = String.Empty;
			}
			Hashtable htCategories = (Hashtable)CodeProfiler.registeredCounters[category];
			if (htCategories == null) {
				return;
			}
			ArrayList htSubCategories = (ArrayList)htCategories[subCategory];
			if (htSubCategories == null) {
				return;
			}
			htSubCategories.Remove(cp);
			CodeProfiler.performanceCounterCount -= 1;
		}
	}
}
