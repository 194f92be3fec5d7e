using System.Data;
using Brareza.NS.ContextManagement;

namespace Brareza.NS.UI.UITypeEditors
{
	/// <summary>
	/// Editor used for selecting resource types from the database.
	/// Specifically for use when configuring the Resource list loader.
	/// </summary>
	public class ResourceTypeGuidEditor : GuidEditorBase
	{
		/// <summary>
		/// Returns a DataTable to be used to provide values to choose from.
		/// </summary>
		protected override DataTable GuidTable
		{
			get
			{
				return this.GetClassDataTable();
			}
		}

		/// <summary>
		/// Name of field that returns chosen GUIDs.
		/// </summary>
	    protected override string GuidFieldName
	    {
	        get { return "Guid"; }
	    }

		/// <summary>
		/// Name of field that returns chosen text.
		/// </summary>
	    protected override string DisplayFieldName
	    {
	        get { return "Name"; }
	    }

		/// <summary>
		/// Editor dialog title.
		/// </summary>
		protected override string DialogTitle
		{
			get { return "Select item class"; }
		}

		/// <summary>
		/// Retrieves a DataTable with all resource type names and associated GUIDs.
		/// </summary>
		private DataTable GetClassDataTable()
		{
			DataSet dataSet = new DataSet();

			using ( DatabaseContext context = DatabaseContext.GetContext() )
			{
				// Only the Name and Guid columns are selected, and they must match GuidFieldName
				// and DisplayFieldName.
				IDataAdapter adapter = context.CreateDataAdapter( "Select Name, Guid From vResourceType" );

				adapter.Fill( dataSet );
			}

			// Fill places the single query result in Tables[0].
			return dataSet.Tables[0];
		}
	}
}
