using Brareza.NS.UI.DataProviders;
using Brareza.WebControls;
using System;

namespace Brareza.TaskManagement.UI.Controls
{
    public class TaskManagementPersonalizationControl : PersonalizationControl
	{
		/// <summary>
		/// OnLoad override.  Sets the PersonalizationProvider to the NS Personalization provider instead of session.
		/// </summary>
		/// <param name="e">EventArgs</param>
		protected override void OnLoad( EventArgs e )
		{
            // Assigned before base.OnLoad so the base load already reads and saves the user's view
            // settings through the NS provider.
            PersonalizationProvider = new NSPersonalizationProvider( );

			base.OnLoad( e );
		}
	}
}
