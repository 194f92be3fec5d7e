using System;

namespace Brareza.Database.DataAccessLayer.Attributes
{
	/// <summary>
	/// Indicates that when executing this function any deadlocks which occur will cause the execution to be retried.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method)]
	public sealed class RetryOnDeadlockAttribute : Attribute
	{
		/// <summary>
		/// Kept as passed; zero or negative counts are not checked by this attribute.
		/// </summary>
		private int retries;

		/// <summary>
		/// The number of times to retry
		/// </summary>
		public int Retries
		{
			get
			{
				return retries;
			}
		}

		/// <summary>
		/// Creates a new instance of this attribute
		/// </summary>
		/// <param name="retries">The number of times to retry, 3 is the suggested minimum to use</param>
		public RetryOnDeadlockAttribute()
			: this(3)
		{
		}

		public RetryOnDeadlockAttribute(int retries)
		{
			// No lower bound is enforced even though at least three is suggested.
			this.retries = retries;
		}
	}
}
