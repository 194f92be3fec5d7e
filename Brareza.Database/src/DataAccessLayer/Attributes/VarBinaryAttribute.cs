using System;

namespace Brareza.Database.DataAccessLayer.Attributes
{
	/// <summary>
	/// For parameters that should be sent as Varbinary SqlDbTypes.
	/// </summary>
	[AttributeUsage(AttributeTargets.Parameter)]
	public class VarBinaryAttribute : Attribute
	{
		/// <summary>
		/// Default constructor.
		/// </summary>
		public VarBinaryAttribute()
		{
		}
	}
}
