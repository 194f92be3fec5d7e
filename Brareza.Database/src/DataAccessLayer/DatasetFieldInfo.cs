using System;

namespace Brareza.Database.DataAccessLayer
{
	/// <summary>
	/// Contains info about a DataSet row
	/// </summary>
	internal class DatasetFieldInfo
	{
		private string m_name;
		private Type m_type;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="name">Column name</param>
		/// <param name="type">Column type</param>
		public DatasetFieldInfo(Type type, string name) 
		{ 
			m_type = type;
			m_name = name;
		}

		/// <summary>
		/// The column name
		/// </summary>
		public string Name
		{
			get { return m_name;}
		}

		/// <summary>
		/// The column type
		/// </summary>
		public Type Type
		{
			get { return m_type;}
		}
	}
}
