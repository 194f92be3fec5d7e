/*
 * Lazily computes values once and caches them, with a reflection layer on top that resolves a
 * type, then a public static method, then a typed delegate for that method, each step a one-time
 * source of its own so every lookup runs at most once per instance.
 * SellarixReflectedMethodDelegate pulls its MethodInfo from a SellarixReflectedMethodInfo, which
 * pulls its Type from another one-time source. A null at any step passes through as a null result,
 * and Bind turns it into MissingMemberException when asked to. AverageCalcBase keeps a short
 * window of recent samples and recomputes a subclass-defined average on each new sample.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime;
using System.Runtime.CompilerServices;
using Brareza.DotNetLib.Logging;

namespace Brareza.DotNetLib.Constructs
{
	internal class SellarixOneTimeValueSource<T> : IValueSource<T>
	{
		/// <summary>
		/// Volatile so that the unlocked check in Value sees a write made by another thread inside
		/// Build's lock.
		/// </summary>
		private volatile bool _bound;

		private T _value;

		public Func<T> Builder;

		public SellarixOneTimeValueSource(Func<T> builder)
		{
			Builder = builder;
		}

		protected SellarixOneTimeValueSource()
		{
		}

		/// <summary>
		/// Double-checked read: once built, every call returns the cached value without taking the
		/// lock.
		/// </summary>
		public T Value
		{
			get
			{
				if (!_bound)
					return Build();

				return _value;
			}
		}

		public T Get()
		{
			return Value;
		}

		/// <summary>
		/// The base version ignores throwNotFound; only the reflection subclasses throw on a null
		/// value.
		/// </summary>
		public virtual T Bind(bool throwNotFound = true)
		{
			return Value;
		}

		/// <summary>
		/// Runs the builder at most once: the inner finally marks the source bound even when the
		/// builder throws, so a failure is logged here once and callers get default(T) from then on
		/// instead of a retry.
		/// </summary>
		private T Build()
		{
			try
			{
				lock (this)
				{
					if (!_bound)
					{
						try
						{
							_value = Builder != null ? Builder() : GetValue();
						}
						finally
						{
							_bound = true;
						}
					}

					return _value;
				}
			}
			catch (Exception ex)
			{
				SellarixLog.ReportException(ex, "One time value source failed.");
			}
			finally
			{
				//NOTE: try/finally to make it fail-safe explicitly

				_bound = true;
			}

			return default(T);
		}

		/// <summary>
		/// Subclasses supply the value here when no Builder delegate was given; with neither,
		/// NotSupportedException is thrown, logged by Build, and the value stays default.
		/// </summary>
		protected virtual T GetValue()
		{
			throw new NotSupportedException();
		}
	}

	/// <summary>
	/// Looks up a member on a lazily resolved type; the type source is read only when this source's
	/// own value is first requested.
	/// </summary>
	internal abstract class SellarixReflectedMember<T> : SellarixOneTimeValueSource<T> where T : class
	{
		private readonly Type[] _arguments;

		private readonly Func<Type[]> _gettypes;
		private readonly string _name;

		private readonly IValueSource<Type> _type;

		public SellarixReflectedMember(Func<Type> type, string name, params Type[] arguments) : this(
			new SellarixOneTimeValueSource<Type>(type), name, arguments)
		{
		}

		/// <summary>
		/// Type.GetType with throwOnError false yields null for an unknown name, which GetValue
		/// turns into a null member rather than an exception.
		/// </summary>
		public SellarixReflectedMember(string type, string name, params Type[] arguments) : this(
			() => Type.GetType(type, false), name, arguments)
		{
		}

		public SellarixReflectedMember(IValueSource<Type> type, string name, params Type[] arguments)
		{
			_type = type;
			_name = name;
			_arguments = arguments;
		}

		public SellarixReflectedMember(IValueSource<Type> type, string name, Func<Type[]> arguments)
		{
			_type = type;
			_name = name;
			_gettypes = arguments;
		}

		protected override T GetValue()
		{
			try
			{
				var t = _type.Value;
				if (t == null)
					return default(T);

				// A fixed argument array wins over the deferred factory; the factory is called
				// only when no array was given.
				var member = GetMember(t, _name, _arguments ?? (_gettypes != null ? _gettypes() : null));

				return member;
			}
			catch (Exception ex)
			{
				SellarixLog.ReportException(ex, "Failed to build member: " + _name);
			}
			return default(T);
		}

		/// <summary>
		/// Null here means the type or member was not found or the lookup threw; with throwNotFound
		/// false the caller gets null instead of the exception.
		/// </summary>
		public override T Bind(bool throwNotFound = true)
		{
			var value = Value;
			if (value == null)
			{
				if (throwNotFound)
					throw new MissingMemberException("Member not found: " + this);
			}
			return value;
		}

		public override string ToString()
		{
			return _type + "." + _name;
		}

		protected abstract T GetMember(Type t, string name, Type[] args);
	}

	internal class SellarixReflectedMethodInfo : SellarixReflectedMember<MethodInfo>
	{
		public SellarixReflectedMethodInfo(string type, string name, params Type[] arguments) : base(type, name, arguments)
		{
		}

		public SellarixReflectedMethodInfo(Func<Type> type, string name, params Type[] arguments) : base(type, name, arguments)
		{
		}

		public SellarixReflectedMethodInfo(IValueSource<Type> type, string name, params Type[] arguments) : base(type, name, arguments)
		{
		}

		public SellarixReflectedMethodInfo(IValueSource<Type> type, string name, Func<Type[]> arguments) : base(type, name, arguments)
		{
		}

		/// <summary>
		/// Matches by exact parameter types with the default binder; an empty array selects the
		/// parameterless overload.
		/// </summary>
		protected override MethodInfo GetMember(Type t, string name, Type[] args)
		{
			//NOTE: only static, public methods
			var method = t.GetMethod(name,
				BindingFlags.Public | BindingFlags.Static,
				null,
				args,
				null
			);
			return method;
		}
	}

	/// <summary>
	/// Turns the resolved static method into a delegate of type T, so T has to be a delegate type
	/// whose signature fits that method.
	/// </summary>
	internal sealed class SellarixReflectedMethodDelegate<T> : SellarixOneTimeValueSource<T> where T : class
	{
		private readonly SellarixReflectedMethodInfo _method;

		public SellarixReflectedMethodDelegate(Func<Type> type, string methodName, params Type[] arguments) : this(
			new SellarixOneTimeValueSource<Type>(type), methodName, arguments)
		{
		}

		public SellarixReflectedMethodDelegate(IValueSource<Type> type, string methodName, params Type[] arguments)
		{
			_method = new SellarixReflectedMethodInfo(type, methodName, arguments);
		}

		public override string ToString()
		{
			return _method.ToString();
		}

		protected override T GetValue()
		{
			try
			{
				var method = _method.Value;
				if (method == null)
					return default(T);

				// A null target binds only to static methods, which matches the lookup in
				// SellarixReflectedMethodInfo; a signature mismatch throws and is logged, leaving
				// the value null.
				var de = Delegate.CreateDelegate(typeof(T), null, method);

				return de as T;
			}
			catch (Exception ex)
			{
				SellarixLog.ReportException(ex, "Failed to build delegate: " + _method);
			}
			return default(T);
		}

		public override T Bind(bool throwNotFound = true)
		{
			var value = Value;
			if (value == null)
			{
				if (throwNotFound)
					throw new MissingMemberException("Method not found: " + this);
			}
			return value;
		}
	}

	/// <summary>
	/// Keeps a bounded window of recent samples; subclasses define Average over Samples, and
	/// Formatter is only stored here.
	/// </summary>
	internal abstract class AverageCalcBase<T> where T : struct
	{
		public readonly int SampleCount;
		public readonly List<T> Samples;
		public readonly Func<T, string> Formatter;
		public T Value;

		protected abstract T Average();

		[MethodImpl(MethodImplOptions.AggressiveInlining), TargetedPatchingOptOut("Performance critical")]
		protected AverageCalcBase(int sampleCount) : this(sampleCount, null)
		{
		}

		protected AverageCalcBase(int sampleCount, Func<T, string> formatter)
		{
			// Clamps the window to 2..10 samples: 0 gives 2, 50 gives 10, 5 stays 5.
			SampleCount = Math.Max(2, Math.Min(sampleCount, 10));
			Samples = new List<T>(SampleCount);
			Formatter = formatter;
		}

		/// <summary>
		/// The newest sample goes to index 0 and the last (oldest) is dropped once the window is
		/// full, so with SampleCount 3 and samples 1, 2, 3, 4 the list ends as 4, 3, 2; Average
		/// runs under the same lock and its result is cached in Value.
		/// </summary>
		public T NextSample(T value)
		{
			lock (Samples)
			{
				if (Samples.Count >= SampleCount)
					Samples.RemoveAt(Samples.Count - 1);

				Samples.Insert(0, value);

				Value = Average();

				return Value;
			}
		}
	}
}
