using System;

namespace Brareza.Database
{
	/// <summary>
	/// Carries the context an event refers to; the reference may be null.
	/// </summary>
	public class DatabaseContextEventArgs : EventArgs
	{
		private IDatabaseContext currentContext;
		/// <summary>
		/// Constructor for DatabaseContextEventArgs
		/// </summary>
		public DatabaseContextEventArgs(IDatabaseContext context)
		{
			currentContext = context;
		}
		/// <summary>
		/// property for that context.
		/// </summary>
		public IDatabaseContext CurrentContext
		{
			get
			{
				return currentContext;
			}
		}
	}
}
