using System;

using Brareza.NS;

namespace Brareza.NS.ItemManagement
{
	/// <summary>
	/// Encapsulates a parameter for an Brareza NS query.
	/// </summary>
	[Serializable]
	public class ItemQueryParam
	{
		#region Private Members
		private string			m_name;
		private object			m_value;
		private System.Data.SqlDbType	m_type;
		#endregion

		#region Public Constructors
		/// <summary>
		/// Constructs a new item query parameter.
		/// </summary>
		/// <param name="name">The name of the parameter.</param>
		/// <param name="value">The value of the parameter.</param>
		/// <param name="type">The SQL data type of the parameter.</param>
		public ItemQueryParam( string name, object value, System.Data.SqlDbType type )
		{
			// Set the parameter properties
			m_name = name;
			// The value is stored as given. Its runtime type must match Type, because ItemQuery
			// casts it by Type when it binds the parameter.
			m_value = value;
			m_type = type;
		}
		#endregion

		#region Public Properties
		/// <summary>
		/// Gets or sets the name of the parameter.
		/// </summary>
		public string Name
		{
			get { return m_name; }
			set { m_name = value; }
		}

		/// <summary>
		/// Gets or sets the SQL type of the parameter.
		/// </summary>
		public System.Data.SqlDbType Type
		{
			get { return m_type; }
			set { m_type = value; }
		}

		/// <summary>
		/// Gets or sets the value of the parameter.
		/// </summary>
		public object Value
		{
			get { return m_value; }
			set { m_value = value; }
		}
		#endregion
	}
}
