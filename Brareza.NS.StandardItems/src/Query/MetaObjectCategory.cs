using System;
using System.Data.SqlClient;
using System.Xml;

using Brareza.NS.ContextManagement;

namespace Brareza.NS.StandardItems.Query
{
	/// <summary>
	/// A named group of meta objects.
	/// </summary>
	[Serializable]
	[Obsolete("6.0 reporting will be removed at some future date.")]
	public class MetaObjectCategory
	{
		internal Guid mId = Guid.Empty;
		private string mName;
		private string mDescription = string.Empty;

		public MetaObjectCategory(string name)
		{
			mName = name;
		}

		public Guid Id { get { return mId; } set { mId = value; } }
		public string Name { get { return mName; } set { mName = value; } }
		public string Description { get { return mDescription; } set { mDescription = value; } }

		/// <summary>
		/// Reads a metaObjectCategory element of installation xml.
		/// </summary>
		public static MetaObjectCategory FromXml(XmlNode node)
		{
			MetaObjectCategory category = new MetaObjectCategory(MetaObject.Attribute(node, "name", string.Empty));
			category.mId = new Guid(MetaObject.Attribute(node, "guid", Guid.Empty.ToString()));
			category.mDescription = MetaObject.Attribute(node, "description", string.Empty);
			return category;
		}

		private SqlCommand Command(DatabaseContext context, string sql)
		{
			SqlCommand cmd = (SqlCommand)context.CreateCommand();
			cmd.CommandText = sql;
			cmd.Parameters.AddWithValue("@id", mId);
			cmd.Parameters.AddWithValue("@name", mName);
			cmd.Parameters.AddWithValue("@description", mDescription ?? string.Empty);
			return cmd;
		}

		/// <summary>
		/// Updates the stored row, or inserts it (with a new id when it has none).
		/// </summary>
		public void Save()
		{
			if (mId == Guid.Empty)
				mId = Guid.NewGuid();
			using (DatabaseContext context = DatabaseContext.GetContext())
				Command(context, "UPDATE MetaObjectCategory SET Name = @name, Description = @description WHERE Category = @id; " +
					"IF @@ROWCOUNT = 0 INSERT INTO MetaObjectCategory (Category, Name, Description) VALUES (@id, @name, @description)").ExecuteNonQuery();
		}

		public void Delete()
		{
			using (DatabaseContext context = DatabaseContext.GetContext())
				Command(context, "DELETE FROM MetaObjectCategory WHERE Category = @id").ExecuteNonQuery();
		}

		/// <summary>
		/// True when a category with this id, or with this name, is stored.
		/// </summary>
		public bool Exists()
		{
			using (DatabaseContext context = DatabaseContext.GetContext())
				return Convert.ToInt32(Command(context, "SELECT COUNT(*) FROM MetaObjectCategory WHERE Category = @id OR Name = @name").ExecuteScalar()) > 0;
		}
	}
}
