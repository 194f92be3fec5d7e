using System;
using System.Collections.Generic;

namespace Brareza.NS.ContextManagement
{
	/// <summary>
	/// Progress of a long operation made of nested named steps on one thread. A step is first measured (Measure, with
	/// EstimateWork giving the weight of the steps to come) and then run (Execute); the top context reports the percent
	/// done and the descriptions of the steps running, for a watcher on another thread (under SyncRoot).
	/// </summary>
	public sealed class NestedProgressContext : IDisposable
	{
		[ThreadStatic]
		private static NestedProgressContext _current;

		private readonly Dictionary<string, double> _estimates = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);
		private readonly NestedProgressContext _parent;
		private readonly bool _measuring;
		private double _totalWork, _doneWork;
		private NestedProgressContext _activeChild;
		private bool _completed, _disposed;

		private NestedProgressContext(string name, string description, bool measuring)
		{
			Name = name;
			Description = description;
			_measuring = measuring;
			_parent = _current;
			SyncRoot = _parent != null ? _parent.SyncRoot : new object();
			lock (SyncRoot)
			{
				if (_parent != null && !measuring)
					_parent._activeChild = this;
			}
			_current = this;
		}

		public static NestedProgressContext CurrentContext
		{
			get { return _current; }
		}

		public static NestedProgressContext TopContext
		{
			get
			{
				NestedProgressContext context = _current;
				while (context != null && context._parent != null)
					context = context._parent;
				return context;
			}
		}

		public string Name { get; private set; }

		public string Description { get; private set; }

		public NestedProgressContext ParentContext
		{
			get { return _parent; }
		}

		public object SyncRoot { get; private set; }

		public bool Completed
		{
			get { return _completed; }
		}

		/// <summary>
		/// Percent of the estimated work done (0-100); a step without estimates counts as one unit.
		/// </summary>
		public double PercentComplete
		{
			get
			{
				if (_completed)
					return 100.0;
				double total = _totalWork > 0 ? _totalWork : 1.0;
				double done = _doneWork;
				NestedProgressContext child = _activeChild;
				if (child != null && !child._completed)
					done += child.PercentComplete / 100.0 * WeightOf(child.Name);
				return Math.Min(100.0, done * 100.0 / total);
			}
		}

		/// <summary>
		/// The descriptions of the steps running, outermost first.
		/// </summary>
		public string[] CurrentTask
		{
			get
			{
				var tasks = new List<string>();
				for (NestedProgressContext context = this; context != null && !context._completed; context = context._activeChild)
					if (!string.IsNullOrEmpty(context.Description))
						tasks.Add(context.Description);
				return tasks.ToArray();
			}
		}

		private double WeightOf(string name)
		{
			double weight;
			return name != null && _estimates.TryGetValue(name, out weight) ? weight : 1.0;
		}

		/// <summary>
		/// Starts a step under the current one; disposing it ends the step.
		/// </summary>
		public static NestedProgressContext Execute(string name, string description)
		{
			return new NestedProgressContext(name, description, false);
		}

		/// <summary>
		/// Starts the measuring of a step: the work it estimates is added to the current step's total.
		/// </summary>
		public static NestedProgressContext Measure(string name)
		{
			return new NestedProgressContext(name, null, true);
		}

		public static void EstimateWork(string name, double weight)
		{
			EstimateWork(name, weight, 1);
		}

		/// <summary>
		/// Records that the step of that name will do count pieces of work of the given weight.
		/// </summary>
		public static void EstimateWork(string name, double weight, int count)
		{
			NestedProgressContext target = Target();
			if (target == null)
				return;
			lock (target.SyncRoot)
			{
				double work = weight * count;
				if (name != null)
					target._estimates[name] = (target._estimates.ContainsKey(name) ? target._estimates[name] : 0) + work;
				target._totalWork += work;
			}
		}

		/// <summary>
		/// Records count unnamed pieces of work of the given weight (a weight of 0 counts as 1).
		/// </summary>
		public static void EstimateWork(double weight, int count)
		{
			EstimateWork(null, weight > 0 ? weight : 1.0, count);
		}

		private static NestedProgressContext Target()
		{
			NestedProgressContext context = _current;
			while (context != null && context._measuring)
				context = context._parent;
			return context;
		}

		public void Dispose()
		{
			if (_disposed)
				return;
			_disposed = true;
			lock (SyncRoot)
			{
				_completed = true;
				if (_parent != null && !_measuring)
				{
					_parent._doneWork += _parent.WeightOf(Name);
					if (_parent._activeChild == this)
						_parent._activeChild = null;
				}
			}
			if (_current == this)
				_current = _parent;
		}
	}
}
