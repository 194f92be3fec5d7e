/*
 * Holds a log view's include and exclude filter lists and decides whether a LogData entry passes
 * them. Every path that replaces a list recomputes _count as the combined size of both lists, so
 * IsEmpty and IsApplicable stay in step with the lists. Exclude filters reject an entry outright.
 * Include filters, when any exist, require at least one match. SetFilter(text, mode) parses new
 * filters and merges them: excludes are appended, while includes are folded under one AND root so
 * an entry must satisfy both the old and the new include filters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace  Brareza.LogViewer.Constructs
{
	public class LogFilterPair
	{
		/// <summary>
		/// Total of the include and exclude list sizes, with a null list counting as zero.
		/// </summary>
		int                      _count;
		List<LogFilter>          _include;
		List<LogFilter>          _exclude;

		#region Properties

		public bool                      IsEmpty                                    { [MethodImpl(MethodImplOptions.AggressiveInlining)] get { return _count <= 0;    } }
		public int                       Count                                      { [MethodImpl(MethodImplOptions.AggressiveInlining)] get { return _count;         } }

		public List<LogFilter>           Include                                    {
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
				get
				{
					 return _include;
				}
			set
				{
					// The setter never keeps the caller's list: Clone rebuilds it through text,
					// and null or empty input becomes an empty list.
					_include = Clone(value, EFilterMode.Include);
					_count   = Sum(_include, _exclude);
				}
			}

		/// <summary>
		/// Null arguments are skipped, so Sum(null, a list of 3) gives 3.
		/// </summary>
		static int Sum(params ICollection<LogFilter>[] args)
		{
			return args.Where(li => li != null).Sum(li => li.Count);
		}

		public List<LogFilter>           Exclude                                    {
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
				get
				{
					return _exclude;
				}
			set
				{
					_exclude = Clone(value, EFilterMode.Exclude);
					_count   = Sum(_include, _exclude);
				}
			}
		#endregion

		/// <summary>
		/// Rebuilds the list by writing the filters to text with Filters2String and parsing that
		/// back with String2Filters; returns an empty list, not null, for null or empty input.
		/// </summary>
		static List<LogFilter> 		Clone(ICollection<LogFilter> value, EFilterMode mode)
		{
			if (value == null || value.Count <= 0)
			{
				return new List<LogFilter>();
			}

			var sValue = LogFilter.Filters2String(value, mode);

			return LogFilter.String2Filters(sValue, mode);
		}

		/// <summary>
		/// Example: with include {A} and exclude {B}, an entry matching both A and B is rejected
		/// because excludes are checked first.
		/// </summary>
		public bool IsApplicable(LogData data)
		{
			if (_count <= 0)
			{
				return true;
			}

			if (_exclude != null && _exclude.Count > 0)
			{
				foreach (var filter in _exclude)
				{
					if (filter.IsApplicable(data))
					{
						return false;
					}
				}
			}

			// Once any include filter exists, an entry that matches none of them fails; with only
			// excludes, everything not excluded passes.
			if (_include != null && _include.Count > 0)
			{
				foreach (var filter in _include)
				{
					if (filter.IsApplicable(data))
					{
						return true;
					}
				}

				return false;
			}


			return true;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public bool IsApplicable(LogData data, Interfaces.PriorityFilter prio)
			{
				// Priority is a bit mask: the entry passes only if it shares at least one bit with
				// prio, and only then are the text filters tried.
				return (data.Priority & (int)prio) != 0 && IsApplicable(data);
			}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public static bool IsApplicable(LogData data, Interfaces.PriorityFilter prio, LogFilterPair filters)
			{
				// Same test as the instance overload, but a null filter pair lets every entry with
				// a matching priority bit through.
				return (data.Priority & (int)prio) != 0 && (filters == null || filters.IsApplicable (data));
			}

		#region Constructors

		public LogFilterPair(string inc, string exc)
		{
			_include = inc.Deserialize(EFilterMode.Include);
			_exclude = exc.Deserialize(EFilterMode.Exclude);
			_count   = Sum(_include, _exclude);
		}

		public LogFilterPair(ICollection<LogFilter> inc, ICollection<LogFilter> exc)
		{
			// The lists are copied shallowly into new lists; empty input leaves the field null
			// rather than an empty list.
			_include = inc != null && inc.Count > 0 ? new List<LogFilter>(inc) : null;
			_exclude = exc != null && exc.Count > 0 ? new List<LogFilter>(exc) : null;
			_count   = Sum(_include, _exclude);
		}

		/// <summary>
		/// Leaves both lists null and _count zero, so IsApplicable accepts everything.
		/// </summary>
		public LogFilterPair()
		{

		}
		#endregion

		public override string ToString()
		{
			if (!IsEmpty)
			{
				return "Includes: " + (_include != null ? _include.Count : 0)
					 + ", Excludes: " + (_exclude != null ? _exclude.Count : 0);
			}
			return "<empty>";
		}

		static bool Contains(IList<LogFilter> li, ICollection<LogFilter> incs)
		{
			if (li == null || li.Count <= 0)
			{
				return false;
			}

			// A list holding exactly one AND or OR filter is treated as a root whose children hold
			// the real filters.
			var singleAnd = li.Count == 1 && li[0].Field.IsAnd();
			var singleOr  = li.Count == 1 && li[0].Field.IsOr ();

			return Contains(li, incs, singleAnd, singleOr);
		}

		/// <summary>
		/// Returns false without changing li when the parsed filters are already present; otherwise
		/// merges them so the previously set include filters must still apply.
		/// </summary>
		static bool SetInclude(List<LogFilter> li, string text)
		{
			var incs  = LogFilter.String2Filters(text, EFilterMode.Include);

			var singleAnd = li.Count == 1 && li[0].Field.IsAnd();
			var singleOr  = li.Count == 1 && li[0].Field.IsOr ();

			if (Contains(li, incs, singleAnd, singleOr))
			{
				return false;
			}

			if (li.Count <= 0)
			{
				// An empty list takes the parsed filters directly, so they keep their
				// any-one-matches behavior in IsApplicable.
				li.AddRange(incs);
			}
			else
			{
				// We need to add them to the current set.
				// If the current set only has a single filter, and the single filter is AND or OR,
				// add the children there, else create a new and/or filter pair

				if (singleAnd)
				{
					// The one and is a no-op, so just add there and we're done
					li[0].Children.AddRange(incs);
				}
				else if (singleOr)
				{
					// The one or needs to change to and for this list, since all filters need to match

					var and = new LogFilter(EFilterMode.Include, EFilterField.AND, li.Union(incs).ToList());

					// Union puts the existing OR root first and drops parsed filters equal to it;
					// replacing the contents with one AND root means the next call sees singleAnd
					// and appends straight to its children.
					li.Clear();
					li.Add(and);
				}
				else
				{
					// Introduce a single or and an and for the existing and the inputs

					var or = new List<LogFilter>{
						new LogFilter(EFilterMode.Include, EFilterField.OR, li.ToList())
					};
					// The existing filters become one OR child, since any one of them matching
					// satisfied the old list, and Union adds the parsed filters beside it without
					// duplicates.
					var and = new LogFilter(EFilterMode.Include, EFilterField.AND, or.Union(incs).ToList());

					li.Clear();
					li.Add(and);
				}

			}

			return true;
		}

		static bool Contains(IList<LogFilter> li, ICollection<LogFilter> incs, bool singleAnd, bool singleOr)
		{
			if (li == null || li.Count < 0)
			{
				return false;
			}

			// With a single AND or OR root, one parsed filter whose hash code equals the root's
			// counts as present; anything else is looked up among the root's children.
			if (singleAnd | singleOr)
			{
				if (incs.Count == 1)
				{
					var x = incs.First();
					if (x.GetHashCode() == li[0].GetHashCode())
					{
						return true;
					}
				}

				return Contains(li[0].Children, incs);
			}

			// Otherwise every parsed filter must already be in li by equality; an empty parsed set
			// therefore counts as present.
			foreach (var filter in incs)
			{
				if (!li.Contains(filter))
				{
					return false;
				}
			}

			return true;


		}

		/// <summary>
		/// Excludes need no restructuring because any one match rejects an entry, so new ones are
		/// appended unless all are already present.
		/// </summary>
		static bool SetExclude(List<LogFilter> li, string text)
		{
			var excs  = LogFilter.String2Filters(text, EFilterMode.Exclude);

			if (Contains(li, excs))
            {
				return false;
            }

			li.AddRange(excs);

			return true;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
			static bool SetFilter(List<LogFilter> li, string text, EFilterMode mode)
			{
				return mode == EFilterMode.Exclude ? SetExclude(li, text) : SetInclude(li, text);
			}

		public bool SetFilter(string text, EFilterMode mode)
		{
			// Works on a copy of the current list and assigns it back afterwards; Clone also turns
			// a null list into an empty one, so SetInclude and SetExclude always receive a list.
			var filters = Clone(mode == EFilterMode.Include ? _include : _exclude, mode);
			bool result;

			result = SetFilter(filters, text, mode);

			if (mode == EFilterMode.Include)
			{
				_include = filters;
			}
			else
			{
				_exclude = filters;
			}

			_count   = Sum(_include, _exclude);

			return result;
		}

		public void Clear()
		{
			_include = null;
			_exclude = null;
			_count   = 0;
		}

		public void SetFilter(ICollection<LogFilter> inc, ICollection<LogFilter> exc)
		{
			_include = Clone(inc, EFilterMode.Include);
			_exclude = Clone(exc, EFilterMode.Exclude);
			_count   = Sum(_include, _exclude);
		}

		public void SetFilter(LogFilterPair filter)
		{
			// A null pair clears both lists.
			_include = filter != null ? Clone(filter.Include, EFilterMode.Include) : null;
			_exclude = filter != null ? Clone(filter.Exclude, EFilterMode.Exclude) : null;
			_count   = Sum(_include, _exclude);
		}


		public void SetFilter(ICollection<LogFilter> filters)
		{
			// Only filters whose Mode is Include or Exclude are kept, each going to the list
			// matching its mode.
			var inc = filters.Where(f => f.Mode == EFilterMode.Include).ToList();
			var exc = filters.Where(f => f.Mode == EFilterMode.Exclude).ToList();

			SetFilter(inc, exc);
		}

	}


	static class LogFilterPairExtensions
	{
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public static string DisplayString(this LogFilterPair me)
			{
				if (me == null)
				{
					return "<none>";
				}

				return me.ToString();
			}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public static string Serialize(this LogFilterPair me, EFilterMode mode)
			{
				if (me == null)
				{
					return null;
				}

				return LogFilter.Filters2String(mode == EFilterMode.Include ? me.Include : me.Exclude, mode);
			}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public static List<LogFilter> Deserialize(this string me, EFilterMode mode)
			{
				return LogFilter.String2Filters(me, mode);
			}


		public static bool SetFilters(this Interfaces.ILogDataStore store, string text,
				EFilterMode mode)
		{
			var filters = store.Filters;
			// With no existing filters, the store gets a new pair built from the text in the slot
			// chosen by mode; otherwise the current pair is changed in place and assigned back to
			// store.Filters.
			if (filters == null || filters.IsEmpty)
			{
				filters = new LogFilterPair(mode == EFilterMode.Include ? text : null,
						mode == EFilterMode.Exclude ? text : null);
				store.Filters = filters;

				return true;
			}
			else if (filters.SetFilter(text, mode))
			{
				store.Filters = filters;

				return true;
			}
			// False means the parsed filters were already present and nothing changed.
			return false;
		}
	}
}
