using System;
using System.Data;
using System.Drawing.Design;
using System.Windows.Forms.Design;

using Brareza.NS;
using Brareza.NS.ContextManagement;

namespace Brareza.NS.UI.UITypeEditors
{
	/// <summary>
	/// ItemClassGuidEditor provides a user interface to select the Guid of an item class.
	/// </summary>
	public class ItemClassGuidEditor : GuidEditorBase
	{
		#region Public Properties
		
		/// <summary>
		/// This will create a data table that lists the available item classes.
		/// </summary>
        protected override DataTable GuidTable
		{
			get
			{
				return GetClassDataTable();                
			}
		}

        /// <summary>
        /// Sets the field name for the Guid column
        /// </summary>
        protected override string GuidFieldName
		{
			get
			{
				// This must match a column name in the query below.
				return "Guid";
			}
		}

        /// <summary>
        /// Sets the field name for the displayed column
        /// </summary>
        protected override string DisplayFieldName
		{
			get
			{
				return "Type";
			}
		}

        /// <summary>
        /// Sets the title of the Dialog.
        /// </summary>
        protected override string DialogTitle
        {
            get
            {
                return "Select item class";
            }
        }

		#endregion

		#region Private methods

		private DataTable GetClassDataTable()
		{
			DataSet ds = new DataSet();
			using(DatabaseContext dbContext = DatabaseContext.GetContext())
			{
				// The column names here must match GuidFieldName and DisplayFieldName.
				IDataAdapter da = dbContext.CreateDataAdapter( "Select Type, Guid From vItemClass");
				da.Fill(ds);
			}
			// The table is returned after the context is disposed; the filled DataSet keeps its
			// data without the connection.
			return ds.Tables[0];
		}
		#endregion
	}
}
