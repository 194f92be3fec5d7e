using System;

namespace Brareza.Database.DataAccessLayer.Attributes
{
	// A primary key violation while executing the method makes it run again, as a deadlock does
	// with RetryOnDeadlock (concurrent inserts of the same key).
	[AttributeUsage(AttributeTargets.Method)]
	public sealed class RetryOnPKViolationAttribute : Attribute
	{
		public RetryOnPKViolationAttribute()
			: this(true)
		{
		}

		public RetryOnPKViolationAttribute(bool retry)
		{
			Retry = retry;
		}

		public bool Retry { get; private set; }
	}
}
