using System;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Xml;
using Brareza.NS.ContextManagement;
using Brareza.NS.ItemManagement;
using Brareza.NS.Settings;
using Brareza.Common;

namespace Brareza.AssetContractCommon.Settings
{
    /// <summary>
    /// GlobalSettings
    /// </summary>
    [Serializable]
    [Guid("295b69de-b66b-4c20-bec7-7be47ccd210e")]
    public class GlobalSettings : ManagementItem, IItemPresentation, IItemScheduling
    {
        #region Overridden Item Members
        /// <summary>
		/// On to xml.
		/// </summary>
		/// <param name="xmlBuilder"></param>
        protected override void OnToXml(XmlTextWriter xmlBuilder)
        {
            // Write out any properties that need to be saved
            XmlPersistAttribute.Write(this, xmlBuilder);
        }

        /// <summary>
        /// On from xml.
        /// </summary>
		/// <param name="itemNode"></param>
        protected override void OnFromXml(XmlNode itemNode)
        {
            // Read in any properties that need to be loaded
            XmlPersistAttribute.Read(this, itemNode);
        }

        /// <summary>
        /// On save.
        /// </summary>
		/// <param name="bExistingItem"></param>
        protected override void OnSave(bool bExistingItem)
        {
            // The base save runs first; settings rows are then written in their own context, which
            // is committed only after the adapter update.
            base.OnSave(bExistingItem);
            // Loops through the properties of this object and committs the property values into the DB if the
            // the property has the XmlPersist attribute attached to it. If the value does not exist, it adds it
            // does not exist in the DB.

            // Application note: We could easily modify this code so the the object properties are sent
            // as nodes to a stored procedure. A business rule can then handle how to insert/update these
            // values. Same for On_FromXml. It is a design decision as to whether this base GlobalSetting class
            // need to know how a rule (attached to an inheriting class) needs to persist the object properties.

            using (DatabaseContext context = DatabaseContext.GetContext(true))
            {
                using (SqlDataAdapter adapter = (SqlDataAdapter)context.CreateDataAdapter("select * from AC_GlobalSettings"))
                {
                    // The command builder attaches itself to the adapter and supplies the insert
                    // and update commands used by Update, so the instance is not kept.
                    new SqlCommandBuilder(adapter);
                    // AddWithKey loads the primary key so Update can find changed rows.
                    adapter.MissingSchemaAction = MissingSchemaAction.AddWithKey;
                    DataTable dt = new DataTable();
                    adapter.Fill(dt);

                    string newKeyName;
                    string newValue;

                    foreach (PropertyInfo pinfo in this.GetType().GetProperties())
                    {
                        if (pinfo.GetCustomAttributes(typeof(XmlPersistAttribute), true).Length > 0)
                        {
                            newKeyName = pinfo.Name;
                            // A null property value is saved as an empty string.
                            newValue = Convert.ToString(pinfo.GetValue(this, null));
                            // Despite its name, rowExist is true when no row matches, and then a
                            // new row is added.
                            bool rowExist = true;

                            foreach (DataRow row in dt.Rows)
                            {
                                string keyName = row["KeyName"].ToString();
                                // The key name match is case-sensitive, so a property renamed only
                                // in case adds a second row.
                                if (String.Compare(keyName, newKeyName, false) == 0)
                                {
                                    rowExist = false;
                                    row["Value"] = newValue;
                                    break;
                                }
                            }

                            if (rowExist)
                            {
                                DataRow newRow = dt.NewRow();
                                // The new row assumes the table's first two columns are KeyName
                                // and Value, in that order.
                                newRow.ItemArray = new object[] { newKeyName, newValue };
                                dt.Rows.Add(newRow);
                            }
                        }
                    }

                    adapter.Update(dt);
                }

                // save state
                context.Commit();
            }
        }

        #endregion

    }
}
