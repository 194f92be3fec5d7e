/*
 * Pools up to max reusable objects in a queue. Get hands out a queued object after passing it
 * through the reset function, or else makes one with the create function or the parameterless
 * constructor. Return queues an object unless the pool is full or the validate function rejects
 * it. The queue count is checked without the lock and again inside it, and the hit, create, flood
 * and invalidate counters are kept with Interlocked.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace  Brareza.LogViewer.Constructs
{
	internal class ReusableObjectCache<T> : IDisposable
		where T : new()
	{
		readonly int                 _max;
		readonly Func<T>             _create;
		readonly Func<T, bool>       _validate;
		readonly Func<T, T>          _reset;

		readonly Queue<T>            _queue;

		long                         _hits;
		long                         _creates;
		long                         _floods;
		long                         _invalidates;

		public ReusableObjectCache(int max, Func<T> create, Func<T, bool> validate, Func<T, T> reset)
		{
			_queue    = new Queue<T>(max);
			_create   = create;
			_validate = validate;
			_reset    = reset;
			_max      = max;
		}

		public long              Hits                  { get { return Interlocked.Read(ref _hits)        ; } }
		public long              Creates               { get { return Interlocked.Read(ref _creates)     ; } }
		public long              Floods                { get { return Interlocked.Read(ref _floods)      ; } }
		public long              Invalidates           { get { return Interlocked.Read(ref _invalidates) ; } }

		public T Get()
		{
			if (_queue.Count > 0)
			{
				lock (_queue)
				{
					if (_queue.Count > 0)
					{
						var v = _queue.Dequeue();

						Interlocked.Increment(ref _hits);

						// The caller gets the reset function's return value, which may be a
						// different instance from the one dequeued.
						return _reset != null ? _reset(v) : v;
					}
				}
			}

			Interlocked.Increment(ref _creates);

			return _create == null ? new T() : _create();
		}

		public void Return(T value)
		{
			if (_queue.Count >= _max)
			{
				Interlocked.Increment(ref _floods);
				return;
			}

			if (_validate != null && !_validate(value))
			{
				Interlocked.Increment(ref _invalidates);
				return;
			}
			lock (_queue)
			{
				if (_queue.Count >= _max)
				{
					Interlocked.Increment(ref _floods);
					return;
				}

				_queue.Enqueue(value);
			}

		}

		public void Return(ref T value)
		{
			Return(value);
			// Clears the caller's variable so it cannot keep using an object the pool now holds.
			value = default(T);
		}

		public void Dispose()
		{
			// Only empties the queue; pooled objects are dropped without being disposed.
			_queue.Clear();
		}
	}
}
