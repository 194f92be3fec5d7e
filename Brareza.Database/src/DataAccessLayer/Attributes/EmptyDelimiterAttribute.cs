using System;

namespace Brareza.Database.DataAccessLayer.Attributes
{
	/// <summary>
	/// This attribute specifies an alternate value to use when calling Helper.ReplaceDelimiters on a parameter or ByteParameter of type String
	/// </summary>
	[AttributeUsage(AttributeTargets.Parameter)]
	public class EmptyDelimiterAttribute : Attribute
	{
		/// <summary>
		/// Constructor for EmptyDelimiterAttribute class
		/// </summary>
		public EmptyDelimiterAttribute()
			: base()
		{
		}
	}
}
