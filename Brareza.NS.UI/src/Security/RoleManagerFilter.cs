using System;
using System.Runtime.InteropServices;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml.Serialization;

using System.Data;
using System.Globalization;
using Brareza.Common;
using Brareza.NS;
using Brareza.NS.ContextManagement;
using Brareza.NS.ItemManagement;
using Brareza.NS.Security;
using Brareza.NS.UI.Controls;
using Brareza.NS.Exceptions;

using Brareza.NS.Logging;

using ComponentArt.Web.UI;

namespace Brareza.NS.UI.Security
{
	/// <summary>
	/// Abstract base for a security role filter, which builds a picker control, configures it from
	/// a role's permissions, optionally per view, and saves the picker's results back for that
	/// role.
	/// </summary>
	[Guid("f36f0fa7-40b9-4feb-8fa1-63e9ff473592")]	
	[Serializable]
    public abstract class RoleManagerFilter : ManagementItem
    {
		#region GetFilters
        /// <summary>
        /// Gets  a list of items
        /// </summary>
 		public static ItemCollection GetFilters()
		{
            using (DatabaseContext context = DatabaseContext.GetContext())
            {
                IDbCommand cmd = context.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "spGetStandardSecurityFilters";

                // The parent culture name is sent, so a specific culture such as "en-US" is passed
                // as "en".
                context.AddParameter(cmd, "@Culture", DbType.String).Value = CultureInfo.CurrentCulture.Parent.Name;
				
                DataSet ds = new DataSet();
                IDbDataAdapter oDA = context.CreateDataAdapter(cmd);
                oDA.Fill(ds);

                Item[] items = new Item[ds.Tables[0].Rows.Count];
				for(int i = 0; i < ds.Tables[0].Rows.Count; i++) 
				{
					// The first column of each row must hold a Guid; a null or other type there
					// makes the cast throw.
					items[i] = (Item)Brareza.NS.ItemManagement.Item.GetItem((Guid) ds.Tables[0].Rows[i][0]);
				}
			     
                return new  ItemCollection(items);

            }
        }
		#endregion

		/// <summary>
		/// Runs the same stored procedure as GetFilters but returns only the Guids, without loading
		/// each item.
		/// </summary>
		public static GuidCollection GetViewGuids()
		{

            using (DatabaseContext context = DatabaseContext.GetContext())
            {
                IDbCommand cmd = context.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "spGetStandardSecurityFilters";

                context.AddParameter(cmd, "@Culture", DbType.String).Value = CultureInfo.CurrentCulture.Parent.Name;

				DataSet ds = new DataSet();
                IDbDataAdapter oDA = context.CreateDataAdapter(cmd);
				oDA.Fill(ds);

				DataTable items = ds.Tables[0];
				GuidCollection oGuidCollection = new GuidCollection();
				for(int i = 0; i < items.Rows.Count; i++) 
				{
					oGuidCollection.Add((Guid) items.Rows[i][0]);
				}

				return oGuidCollection;
			}
		}

        #region Filters

        /// <summary>
        /// Create the control that will display the results for this manager.
        /// </summary>
        public abstract void CreatePicker(Control control, bool postBack);


		/// <summary>
		/// Gets or sets the tree identifier.
		/// </summary>
		public abstract Guid TreeGuid
		{
			get;
			set;
		}


		/// <summary>
		/// initialze the selector control to show the current permissions.  
		/// </summary>
		public abstract void ConfigurePicker(Role role, System.Web.UI.Control control);

         /// <summary>
          /// initialze the selector control to show the current permissions.  
          /// </summary>
        public abstract void ConfigurePickerByView( Role role, System.Web.UI.Control control, Guid srmFilterGuid );

		/// <summary>
		/// Save the results of the current filter into the database
		/// </summary>

		public abstract Guid SavePickerResults(Role role, System.Web.UI.Control control);

        /// <summary>
        /// Save the results of the current filter for the given view.
        /// </summary>
        public abstract Guid SavePickerResultsByView(Role role, System.Web.UI.Control control, Guid srmViewGuid);

           #endregion

		#region security

		/// <summary>
		/// Determine which actions can be perfomed on an item.
		/// </summary>
		/// <param name="item">Check accesss rights on this item.</param>
		/// <returns>Collection of access rights on an item.</returns>
		public abstract ItemPermissionAccessCollection GetPermissions (IItem item);

		/// <summary>
		/// Gets the identifiers for the permissions associated with the provided <see cref="IItem"/>
		/// and <see cref="Role"/>
		/// </summary>
		/// <param name="item">The <see cref="IItem"/> to retrieve permissions for</param>
		/// <param name="role">The <see cref="Role"/> to retrieve permissions for</param>
		/// <param name="inherited">True if permissions can be inherited from the parent; otherwise, false.</param>
		/// <returns>A collection of permission identifiers indicating which permissions have been set for the
		/// <see cref="IItem"/> and <see cref="Role"/>.</returns>
		public abstract GuidCollection GetItemPermissions(IItem item, Role role, bool inherited);
		
		/// <summary>
		/// Sets the permission for the <see cref="IItem"/> and <see cref="Role"/>.
		/// </summary>
		/// <param name="item">The <see cref="IItem"/> for which a <see cref="Role"/> will be granted permissions.</param>
		/// <param name="role">The <see cref="Role"/> that needs to be granted permissions.</param>
		/// <param name="permissionGuids">A <see cref="GuidCollection"/> containing the permission ids the <see cref="Role"/> will be granted.</param>
		public abstract void SetItemPermissions(IItem item, Role role, GuidCollection permissionGuids);

		/// <summary>
		/// Gets a <see cref="GuidCollection"/> containing permission ids that will be granted
		/// to new <see cref="Role"/>.
		/// </summary>
		public abstract GuidCollection DefaultPermissions
		{
			get;
		}

		/// <summary>
		/// Tells whether the given role's settings for this filter may only be viewed.
		/// </summary>
		public abstract bool IsReadOnly (Role role);

		#endregion


    }
}
