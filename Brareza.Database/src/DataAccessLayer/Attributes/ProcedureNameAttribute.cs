using System;

namespace Brareza.Database.DataAccessLayer.Attributes
{
	/// <summary>
	/// Specifies a CLR Method's corresponding code name
	/// </summary>
	[AttributeUsage(AttributeTargets.Method)]
	public class ProcedureNameAttribute : Attribute
	{
		/// <summary>
		/// Stored as given; null or empty names are not rejected here.
		/// </summary>
		private string m_name;

		/// <summary>
		/// Gets the name of the sql procedure
		/// </summary>
		public string Name
		{
			get
			{
				return m_name;
			}
		}

		/// <summary>
		/// Creates a new instance fo this attribute
		/// </summary>
		/// <param name="name">The name of the stored procedure</param>
		public ProcedureNameAttribute(string name)
		{
			m_name = name;
		}
	}
}
