/*
 * Stores and retrieves one binary-serialized object per user and setting ID through stored
 * procedures keyed by the user's SID. Each entry point first resolves the SID: it takes the
 * context's "TokenUser" value when the named user matches the authenticated user, ignoring case,
 * and otherwise looks the name up. Loads and single saves go through the CoreWebService cache,
 * which is keyed by setting ID. The personalization switch is checked only by the overloads that
 * take no user name.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;           //necessary for the MemoryStream class
using System.Runtime.Serialization.Formatters.Binary;  //necessary for BinaryFormatter class
using System.Collections.Generic;
using Brareza.NS;
using Brareza.NS.ContextManagement; //namespace which defines DatabaseContext and DatabaseCommand's
using Brareza.NS.Logging;
using Brareza.NS.Security;
using Brareza.NS.Utilities;

namespace Brareza.NS.UI.Controls
{
  public class UserSettings
  {
    public static object LoadSettings( string id )
    {
      // When personalization is off, the call logs and returns null without touching the cache or
      // the database.
      if( !PersonalizationEnabled )
      {
        Brareza.NS.Logging.EventLog.ReportInfo( string.Format( "Personalization is disabled. Settings for {0} will not be loaded.", id ) );
        return null;
      }
      else
      {
        return LoadSettings( SecurityContextManager.GetAuthenticationNameFromContext(), id);
      }
    }


    public static object LoadSettings( string user, string id )
    {
      string userSID = string.Empty;
      string includeUserName = SecurityContextManager.GetAuthenticationNameFromContext();
      // A name match lets the context token supply the SID and skips a directory lookup. An empty
      // token still falls through to UserNameToSID.
      if( includeUserName != null && includeUserName.Length > 0 && string.Compare(includeUserName,user,true) == 0 )
      {
        userSID = SecurityContextManager.GetValueFromContext("TokenUser");
      }
      if (userSID == null || userSID.Length == 0)
      {
        userSID = UserNameToSID( user );
      }
      // The cache is checked by id alone after the SID is resolved, and a hit returns the stored
      // object without querying the database.
      if( CoreWebService.Contains(id) ) // check for cache first
      {
        Brareza.NS.Logging.EventLog.ReportVerbose( string.Format("LoadSettings loaded {0} from Cache (db query skipped).", id, null), "UserSettings.LoadSettings" );
        return ((personalizationHelper)CoreWebService.Retrieve( id )).personalizationXml;
      }
      object settings;
      DatabaseContext dc = DatabaseContext.GetContext();
      try
      {
        using (SqlCommand sqlc = (SqlCommand)dc.CreateCommand())
        {
          sqlc.CommandType = CommandType.StoredProcedure;
          sqlc.CommandText = "spUserSettingsGet";
          sqlc.Parameters.Add( "@Sid", SqlDbType.VarChar ).Value = userSID;
          sqlc.Parameters.Add( "@Id", SqlDbType.VarChar ).Value = id;
          // ExecuteScalar gives null when no row comes back and DBNull when the column is SQL
          // NULL. Both paths end in a null result.
          settings = sqlc.ExecuteScalar();
        }
      }
      finally
      {
        // The context is disposed in finally whether or not the query throws.
        if (dc != null)
        {
	        dc.Dispose();
        }
      }
      object settingsObject = null;
      if (settings != System.DBNull.Value && settings != null )
      {
        // The column is expected to hold a byte array. The cast throws InvalidCastException for
        // any other type.
        MemoryStream ms = new MemoryStream((byte[])settings);
        try
        {
          BinaryFormatter bf = new BinaryFormatter();
          settingsObject = bf.Deserialize(ms);

          // Only a non-null result is cached, together with the user name, so the next load for
          // this id is served from the cache.
          if( settingsObject != null )
          {
            CoreWebService.Add( id, user, settingsObject );
            Brareza.NS.Logging.EventLog.ReportVerbose( string.Format( "LoadSettings loaded {0} from DB and was added to personalization cache. data:{1}.", id, settingsObject ), "UserSettings.LoadSettings" );
          }
        }
        finally
        {
          if (ms != null)
          {
	        ms.Dispose();
          }
        } 
      }
      else
      {
        settingsObject = null;
      }

      return settingsObject;
    }


    public static void SaveSettings( string id, object settings )
    {
      // When personalization is off, the call logs and returns without saving anything.
      if( !PersonalizationEnabled )
      {
        Brareza.NS.Logging.EventLog.ReportInfo( string.Format( "Personalization is disabled. Settings for {0} will not be saved.", id ) );
        return;
      }
      else
      {
        SaveSettings( SecurityContextManager.GetAuthenticationNameFromContext(), id, settings );
      }
    }


    public static void SaveSettings( string user, string id, object settings )
    {
      string userSID = string.Empty;
      string includeUserName = SecurityContextManager.GetAuthenticationNameFromContext();
      if( includeUserName != null && includeUserName.Length > 0 && string.Compare(includeUserName,user,true) == 0 )
      {
        userSID = SecurityContextManager.GetValueFromContext("TokenUser");
      }
      if (userSID == null || userSID.Length == 0)
      {
        userSID = UserNameToSID( user );
      }
      byte[] serializedSettings;
      if (settings != null)
      {
        MemoryStream ms = new MemoryStream();
        try
        {
          BinaryFormatter bf = new BinaryFormatter();
          bf.Serialize(ms, settings);
          ms.Flush();
          serializedSettings = ms.ToArray();
        }
        finally
        {
          if (ms != null)
          {
	        ms.Dispose();
          }
        }
      }
      else
      {
        // A null settings object is written as DBNull rather than skipped.
        serializedSettings = null;  
      }
      try
      {
        using (DatabaseContext dc = DatabaseContext.GetContext())
        {
          using (SqlCommand sqlc = (SqlCommand)dc.CreateCommand())
          {
            sqlc.CommandType = CommandType.StoredProcedure;
            sqlc.CommandText = "spUserSettingsSet";
            sqlc.Parameters.Add( "@Sid", SqlDbType.VarChar ).Value = userSID;
            sqlc.Parameters.Add( "@Id", SqlDbType.VarChar ).Value = id;
            
            if( serializedSettings == null )
            {
              sqlc.Parameters.Add( "@Settings", SqlDbType.Image ).Value = System.DBNull.Value;
            }
            else
            {
              sqlc.Parameters.Add( "@Settings", SqlDbType.Image ).Value = serializedSettings;
            }
            sqlc.ExecuteNonQuery();

            // The cache is updated only after ExecuteNonQuery returns. A SqlException skips it and
            // is logged as a warning rather than rethrown, while other exception types propagate.
            CoreWebService.Add( id, user, settings );
            Brareza.NS.Logging.EventLog.ReportVerbose( string.Format( "{0} was added to the personalization cache. data:{1}", id, settings ), "UserSettings" );
          }
        }
      }
      catch (SqlException ex)
      {
        Brareza.NS.Logging.EventLog.ReportWarning( string.Format("User Setting failed to save. error:{0}", ex.Message ));
      }
    }


    /// <summary>
    /// Works in two passes: it first resolves a SID and serializes the value for each entry, then
    /// writes each prepared record with its own database context. Entries with a null SID or null
    /// settings are dropped rather than stored as DBNull. A SqlException on one record is logged
    /// and the rest still run. This method does not update the cache.
    /// </summary>
    public static void SaveSettingsEx( Dictionary<string, personalizationHelper> personalizationCollection )
    {
      string userSID = string.Empty;
      byte[] serializedSettings = null;
      //Save personalization results to DB, if any.
      List<personalizationHelper> pList = new List<personalizationHelper>(personalizationCollection.Count);

      foreach (KeyValuePair<string, personalizationHelper> msg in personalizationCollection)
      {
        userSID = string.Empty;
        string includeUserName = SecurityContextManager.GetAuthenticationNameFromContext();
        if (includeUserName != null && includeUserName.Length > 0 && string.Compare(includeUserName, msg.Value.User, true) == 0)
        {
          userSID = SecurityContextManager.GetValueFromContext("TokenUser");
        }
        if (userSID == null || userSID.Length == 0)
        {
          userSID = UserNameToSID(msg.Value.User);
        }
        
        // In the records built from this, the User field carries the SID and personalizationXml
        // carries the serialized bytes.
        serializedSettings = SerialaizeSettings(msg.Value.personalizationXml);

        //add personalization record to container
        if(userSID != null && serializedSettings != null)
          pList.Add(new personalizationHelper(userSID, msg.Value.ObjectID, serializedSettings));
      }

      //save personalization collection.
      foreach (personalizationHelper msg in pList)
      {
        try
        {
          using (DatabaseContext dc = DatabaseContext.GetContext())
          {
            using (SqlCommand sqlc = (SqlCommand)dc.CreateCommand())
            {
              sqlc.CommandType = CommandType.StoredProcedure;
              sqlc.CommandText = "spUserSettingsSet";
              sqlc.Parameters.Add("@Sid", SqlDbType.VarChar).Value = msg.User;
              sqlc.Parameters.Add("@Id", SqlDbType.VarChar).Value = msg.ObjectID;

              if (msg.personalizationXml == null)
              {
                sqlc.Parameters.Add("@Settings", SqlDbType.Image).Value = System.DBNull.Value;
              }
              else
              {
                sqlc.Parameters.Add("@Settings", SqlDbType.Image).Value = msg.personalizationXml;
              }
              sqlc.ExecuteNonQuery();
            }
          }
        }
        catch (SqlException ex)
        {
          Brareza.NS.Logging.EventLog.ReportWarning(string.Format("User Setting failed to save. error:{0}", ex.Message));
        }
      }

    }

    public static void DeleteSettings( string user )
    {
      // Passes the current time and the literal "-1" as the control value; the stored procedure
      // decides what "-1" selects.
      DeleteSettings(user, DateTime.Now, "-1");
    }


    /// <summary>
    /// Deletes the saved settings of the user for the given unique ID.
    /// </summary>
    /// <param name="user">User name.</param>
    /// <param name="uniqueID">Unique ID passed on as the unique control.</param>
    public static void DeleteSettings(string user, string uniqueID)
    {
      DeleteSettings(user, DateTime.Now, uniqueID);
    }


    public static void DeleteSettings( DateTime deleteFromThisDateBack )
    {
      // The user "-1" reaches the SID code, where it maps to "-1" unless the authenticated name
      // itself is "-1".
      DeleteSettings( "-1", deleteFromThisDateBack, "-1");
    }

    public static void DeleteSettings( string user, DateTime deleteFromThisDateBack, string UniqueControl )
    {
      string userSID = string.Empty;
      string includeUserName = SecurityContextManager.GetAuthenticationNameFromContext();
      if( includeUserName != null && includeUserName.Length > 0 && string.Compare(includeUserName,user,true) == 0 )
      {
        userSID = SecurityContextManager.GetValueFromContext("TokenUser");
      }
      if (userSID == null || userSID.Length == 0)
      {
        // "-1" is passed through as the SID instead of being looked up.
        userSID = user == "-1" ? "-1" : UserNameToSID( user );
      }
      try
      {
        using (DatabaseContext dc = DatabaseContext.GetContext())
        {
          using (SqlCommand sqlc = (SqlCommand)dc.CreateCommand())
          {
            sqlc.CommandType = CommandType.StoredProcedure;
            sqlc.CommandText = "spUserSettingsDel";
            sqlc.Parameters.Add( "@Sid", SqlDbType.VarChar ).Value = userSID;
            sqlc.Parameters.Add( "@DeleteFromDate", SqlDbType.DateTime ).Value = deleteFromThisDateBack;
            sqlc.Parameters.Add( "@UniqueControl", SqlDbType.VarChar ).Value = UniqueControl;
            sqlc.ExecuteNonQuery();
          }
        }
      }
      catch (SqlException ex)
      {
        // As with saving, only a SqlException is caught and logged.
        Brareza.NS.Logging.EventLog.ReportWarning( string.Format("User Setting failed to delete. error:{0}", ex.Message ));
      }
    }

    protected static string UserNameToSID( string user )
    {
      string SID;
      if (user != null)
      {
        string name;
        string domain;
        int pos = user.IndexOf( '\\' );
        if( pos == -1 )
        {
          domain = null;
          name = user;
        }
        else
        {
          domain = user.Substring( 0, pos );
          name = user.Substring( pos + 1, user.Length - pos - 1 );
        }

        SID = SecurityTrusteeProvider.LookupSidFromName( domain, name );
      }
      else
      {
        // A null user yields an empty SID, which callers pass on as is.
        SID = "";
      }
      return SID;
    }

    /// <summary>
    /// Uses the same serialization as SaveSettings, returning null for a null input so
    /// SaveSettingsEx can skip that entry.
    /// </summary>
    protected static byte[] SerialaizeSettings(object settings)
    {
      byte[] serializedSettings;
      if (settings != null)
      {
        MemoryStream ms = new MemoryStream();
        try
        {
          BinaryFormatter bf = new BinaryFormatter();
          bf.Serialize(ms, settings);
          ms.Flush();
          serializedSettings = ms.ToArray();
        }
        finally
        {
          if (ms != null)
          {
            ms.Dispose();
          }
        }
      }
      else
      {
        serializedSettings = null;
      }
      return serializedSettings;
    }
    /// <summary>
    /// An internally-used property containing and accessing the framework personalization enabled boolean
    /// </summary>
    protected static bool PersonalizationEnabled
    {
      // Read on every call, so a configuration change applies to the next load or save.
      get { return Brareza.NS.Configuration.Core.PersonalizationEnabled; }
    }

  }

}
