using System;

namespace Brareza.Database.DataAccessLayer.Attributes
{
	/// <summary>
	/// For parameters that should be sent as NText SqlDbTypes.
	/// </summary>
	[AttributeUsage(AttributeTargets.Parameter)]
	public class NTextAttribute : Attribute
	{
		/// <summary>
		/// Default constructor.
		/// </summary>
		public NTextAttribute()
		{
		}
	}
}
