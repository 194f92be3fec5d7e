/*
 * Loads every resource in a collection, each with its inventory data class and table name, into a
 * DataTable once at construction. It then exposes those rows as ResourceDataRow wrappers by
 * position, by guid or through a non-generic enumerator. The table is never reloaded, so a new
 * instance is needed to see later membership changes. A default-constructed struct has a null
 * table, and Count, the indexers and MoveNext then fail on it.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Brareza.NS.ContextManagement;
using Brareza.NS.Exceptions;

namespace Brareza.NS.StandardItems.Collection
{
  [Serializable]
  public struct ResourceItemArray
  {
    private DataTable dt;

    public ResourceItemArray(BaseCollection collection)
    {
      dt = GetAllResourcesWithTableAndTableName(collection.Guid);
    }

    public ResourceItemArray(Guid collectionGuid)
    {
      dt = GetAllResourcesWithTableAndTableName(collectionGuid);
    }

    public DataTable DataTable
    {
      get
      {
        return dt;
      }
    }

    public ResourceDataRow this[int index]
    {
      get
      {
        return new ResourceDataRow(dt.Rows[index]);
      }
    }

    public ResourceDataRow this[System.Guid index]
    {
      get
      {
        // Guid.ToString() gives the hyphenated form without braces, so rows are matched on that
        // text.
        return this[index.ToString()];
      }
    }

    public ResourceDataRow this[string guid]
    {
      get
      {
        // Doubles single quotes so that a value like a'b becomes 'a''b' in the filter, and
        // searches null as an empty string. Only the first match is returned; when nothing
        // matches, dr[0] indexes an empty array and throws.
        System.Data.DataRow[] dr =  dt.Select("Guid='" + (guid ?? string.Empty).Replace("'", "''") + "'");
        return new ResourceDataRow(dr[0]);
      }
    }

    public int Count
    {
      get
      {
        return dt.Rows.Count;
      }
    }


    public struct ResourceDataRow
    {
      private DataRow dr;

      public String Name
      {
        get
        {
          return (String)dr["DisplayName"];
        }
      }
      public String GuidString
      {
        get
        {
          return (String)dr["Guid"];
        }
      }
      public string InventoryClass
      {
        get
        {
          return (string)dr["inventoryClass"];
        }
      }
      public string InventoryClassName
      {
        get
        {
          return (string)dr["inventoryClassName"];
        }
      }

      public string IdentityDataTable
      {
        get
        {
          return (string)dr["DataTableName"];
        }
      }

      public ResourceDataRow(DataRow _dr)
      {
        dr = _dr;
      }

     
      public DataRow DataRow
      {
        get
        {
          return dr;
        }
      }
    }



    private static DataTable GetAllResourcesWithTableAndTableName(Guid collectionGuid)
    {
      // The joins give one row for each pairing of a member resource with a type 'I' data class
      // linked to its resource type, so a resource with several such classes appears in several
      // rows.
      const string sql = @"
SELECT r.DisplayName, r.Guid, ic.[id] as inventoryClass, ic.[Name] as inventoryClassName, DataTableName 
				FROM DataClass ic  
				JOIN ResourceTypeDataClass rtdc on rtdc.ResourceDataClassGuid=ic.[Guid]
				JOIN ResourceType rt on rt.Guid=rtdc.ResourceTypeGuid 
				JOIN Resource r on  r.ResourceTypeId = rt.ResTypeId
				JOIN {0} cm on cm.ResourceGuid=r.Guid
				WHERE cm.CollectionGuid=@collectionGuid
				AND rtdc.Type='I';
";
      SqlCommand cmd;
      DataTable dataTable = new DataTable();
      using(DatabaseContext context = DatabaseContext.GetContext())
      {
        try
        {
          // {0} is filled with CollectionMembership, while the collection guid is passed as a
          // parameter rather than as text.
          cmd = (SqlCommand)context.CreateCommand(string.Format(sql, "CollectionMembership"));
          cmd.Parameters.AddWithValue("@collectionGuid", collectionGuid);
          SqlDataAdapter dataAdapter = new SqlDataAdapter(cmd);
          dataAdapter.Fill(dataTable);
        }
        catch(SqlException ex)
        {
          // Only SqlException is wrapped; other errors propagate unchanged, and the context is
          // disposed either way.
          throw new BrireRenException("Failed to retrieve collection resources.", ex);
        }
      }
      return dataTable;
    }

    public System.Collections.IEnumerator GetEnumerator()
    {
      return new Enumerator(dt);
    }

    public class Enumerator : System.Collections.IEnumerator
    {
      DataTable dt;
      int index;

      public object Current
      {
        get
        {
          return new ResourceDataRow(dt.Rows[index]);
        }
      }

      public bool MoveNext()
      {
        // Starting from -1, the first call lands on row 0; for an empty table it returns false at
        // once.
        index++;
        return index < dt.Rows.Count;
      }

      public void Reset()
      {
        index = -1;
      }

      public Enumerator(DataTable dt)
      {
        this.dt = dt;
        index = -1;
      }
    }

  }
}
