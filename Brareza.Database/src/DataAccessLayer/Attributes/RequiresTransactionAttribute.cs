using System;

namespace Brareza.Database.DataAccessLayer.Attributes
{
	/// <summary>
	/// Marks a method as requiring a transaction
	/// </summary>
	[AttributeUsage(AttributeTargets.Method)]
	public sealed class RequiresTransactionAttribute : Attribute
	{
		/// <summary>
		/// Creates a new instance of this attribute
		/// </summary>
		public RequiresTransactionAttribute()
		{
		}
	}
}
