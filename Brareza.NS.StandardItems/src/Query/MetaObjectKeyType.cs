using System;
using System.Data.SqlClient;
using System.Xml;

using Brareza.NS.ContextManagement;

namespace Brareza.NS.StandardItems.Query
{
	/// <summary>
	/// A named kind of key (e.g. ResourceGuid); columns of one key type join across objects.
	/// </summary>
	[Serializable]
	[Obsolete("6.0 reporting will be removed at some future date.")]
	public class MetaObjectKeyType
	{
		internal Guid mId = Guid.Empty;
		private string mName;
		private string mDescription = string.Empty;

		public MetaObjectKeyType(string name)
		{
			mName = name;
		}

		public Guid Id { get { return mId; } }
		public string Name { get { return mName; } set { mName = value; } }
		public string Description { get { return mDescription; } set { mDescription = value; } }

		/// <summary>
		/// Reads a metaObjectKeyType element of installation xml.
		/// </summary>
		public static MetaObjectKeyType FromXml(XmlNode node)
		{
			MetaObjectKeyType keyType = new MetaObjectKeyType(MetaObject.Attribute(node, "name", string.Empty));
			keyType.mId = new Guid(MetaObject.Attribute(node, "guid", Guid.Empty.ToString()));
			keyType.mDescription = MetaObject.Attribute(node, "description", string.Empty);
			return keyType;
		}

		/// <summary>
		/// The stored key type with this id, or null.
		/// </summary>
		public static MetaObjectKeyType Get(Guid id)
		{
			using (DatabaseContext context = DatabaseContext.GetContext())
			{
				SqlCommand cmd = (SqlCommand)context.CreateCommand();
				cmd.CommandText = "SELECT Name, Description FROM MetaObjectKeyTypes WHERE KeyType = @id";
				cmd.Parameters.AddWithValue("@id", id);
				using (SqlDataReader reader = cmd.ExecuteReader())
				{
					if (!reader.Read())
						return null;
					MetaObjectKeyType keyType = new MetaObjectKeyType(reader.GetString(0));
					keyType.mId = id;
					keyType.mDescription = reader.IsDBNull(1) ? string.Empty : reader.GetString(1);
					return keyType;
				}
			}
		}

		/// <summary>
		/// Updates the stored row, or inserts it (with a new id when it has none).
		/// </summary>
		public void Save()
		{
			if (mId == Guid.Empty)
				mId = Guid.NewGuid();
			using (DatabaseContext context = DatabaseContext.GetContext())
			{
				SqlCommand cmd = (SqlCommand)context.CreateCommand();
				cmd.CommandText = "UPDATE MetaObjectKeyTypes SET Name = @name, Description = @description WHERE KeyType = @id; " +
					"IF @@ROWCOUNT = 0 INSERT INTO MetaObjectKeyTypes (KeyType, Name, Description) VALUES (@id, @name, @description)";
				cmd.Parameters.AddWithValue("@id", mId);
				cmd.Parameters.AddWithValue("@name", mName);
				cmd.Parameters.AddWithValue("@description", mDescription ?? string.Empty);
				cmd.ExecuteNonQuery();
			}
		}

		public void Delete()
		{
			using (DatabaseContext context = DatabaseContext.GetContext())
			{
				SqlCommand cmd = (SqlCommand)context.CreateCommand();
				cmd.CommandText = "DELETE FROM MetaObjectKeyTypes WHERE KeyType = @id";
				cmd.Parameters.AddWithValue("@id", mId);
				cmd.ExecuteNonQuery();
			}
		}
	}
}
