using System;
using System.Data.Common;
using Brareza.Profiling;
using System.Runtime.Serialization;

namespace Brareza.Database
{
	/// <summary>
	/// Thrown when an application requests a number of retries for deadlock, but the operation exceeds that retry limit.
	/// </summary>
	[Serializable]
	public class DeadlockRetryFailureException : Exception
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="DeadlockRetryFailureException"/> class.
		/// </summary>
		public DeadlockRetryFailureException()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="DeadlockRetryFailureException"/> class.
		/// </summary>
		/// <param name="message">The message.</param>
		public DeadlockRetryFailureException(string message) : base(message)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="DeadlockRetryFailureException"/> class.
		/// </summary>
		/// <param name="message">The message.</param>
		/// <param name="inner">The inner.</param>
		public DeadlockRetryFailureException(string message, Exception inner)
			: base(message, inner)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="DeadlockRetryFailureException"/> class.
		/// </summary>
		/// <param name="info">The info.</param>
		/// <param name="context">The context.</param>
		protected DeadlockRetryFailureException(SerializationInfo info, StreamingContext context) : base (info, context)
		{
		}
	}
}
