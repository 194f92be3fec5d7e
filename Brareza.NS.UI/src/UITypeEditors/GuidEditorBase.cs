using System;
using System.Data;
using System.Drawing.Design;
using System.ComponentModel;
using System.Windows.Forms.Design;
using System.Windows.Forms;

using Brareza.NS;
using Brareza.NS.ContextManagement;

namespace Brareza.NS.UI.UITypeEditors
{
	/// <summary>
	/// This class can be inherited to create a UITypeEditor that uses a DataTable to create a list of
	/// values from which the user can select. Implement the abstract fields to create the Data Table and
	/// to choose field names that will be searched on (GuidFieldName) and display (DisplayFieldName).
	/// </summary>
	public abstract class GuidEditorBase : UITypeEditor
	{		
		#region Public Properties

        /// <summary>
        /// Returns the UITypeEditorEditStyle for GuidEditorBase.
        /// We always return a modal dialog.
        /// </summary>
		/// <param name="context"></param>
		/// <returns></returns>
		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			// Modal is always returned, so the property grid shows a button that opens the dialog
			// instead of a drop-down.
			return UITypeEditorEditStyle.Modal;
		}

		/// <summary>
		/// This method must be implemented to initialize the DataTable that the form will use to 
		/// populate the list of available settings.
		/// </summary>
		protected abstract DataTable GuidTable { get; }
		/// <summary>
		/// This abstract field should return the field name of the column in the data table which contains
		/// the Guid to use for search.
		/// </summary>
		protected abstract string GuidFieldName { get; }
		/// <summary>
		/// This abstract field should return the column that will be displayed in the grid when the data table
		/// is displayed.
		/// </summary>
		protected abstract string DisplayFieldName { get; }

        /// <summary>
        /// Before inheriting the class, please initialize this field
        /// to equal the Title of the dialog. Inheriting classes should set their 
        /// own titles using this field
        /// </summary>
        protected abstract string DialogTitle { get; }

		#endregion


		#region Public methods
		
		/// <summary>
		/// This method will launch the GuidEditorDialog form for the user and
		/// present the currently selected value and return the newly selected one.
		/// </summary>
		/// <param name="context"></param>
		/// <param name="provider"></param>
		/// <param name="value"></param>
		/// <returns></returns>
		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, 
			object value)
		{			
			// The value is cast with an unbox, so anything other than a boxed Guid throws
			// InvalidCastException.
			if (value == null) throw new ArgumentNullException("value"); 
			Guid oldClassGuid = (Guid)value;
            using (GuidSelectionForm form = new GuidSelectionForm(GuidTable, GuidFieldName, DisplayFieldName))
            {
                form.Guid = oldClassGuid;
                form.Text = DialogTitle;

                // The dialog is shown through the host's IUIService; a provider without one causes
                // a null dereference here.
                IUIService uiService = (IUIService)
                    provider.GetService(typeof(IUIService));
                if (uiService.ShowDialog(form) == DialogResult.OK)
                {
                    // The old Guid is kept unless the user confirms with OK, so cancelling leaves
                    // the value unchanged.
                    oldClassGuid = form.Guid;
                }
            }

			return oldClassGuid;			
		}
		#endregion
	}
}
