using System;
using System.Collections;
using System.Web.UI;
using System.Xml;
using Brareza.NS.ItemManagement;

using Brareza.Common;
using Brareza.NS.Configuration;
using Brareza.NS.Presentation;
using Brareza.NS.Utilities;
using Brareza.NS.UI.Controls;
using Brareza.NS.Exceptions;
using Brareza.NS.Security;
using Brareza.NS.UI.Security.DataAccessLayer;
using Brareza.NS.Logging;

namespace Brareza.NS.UI.Security
{
	/// <summary>
	/// The IPickerAdapter interface can be used to hook a control into the logic required for handling SRM GRC 
	/// </summary>
	public abstract class PickerFilterAdapter : IPickerAdapter
	{
		#region Constructors
		#endregion

		#region Methods
		/// <summary>
		/// Configures the control for SRM
		/// </summary>
		public abstract void ConfigurePicker( Control control );

		/// <summary>
		/// Configures the control for SRM
		/// </summary>
		public abstract void ConfigurePickerByView( Control control, Guid srmFilterGuid );

		/// <summary>
		/// Creates the picker control inside of the container passed in
		/// </summary>
		public abstract void CreatePicker( Control control, bool postBack );

		/// <summary>
		/// use the role set by the Role property to determine what the base class should be.  The IList
		/// that was passed to the configurationForRole() is vm_SecurityDescriptor.IList
		/// </summary>
		public abstract Role Role { get; set; }

		/// <summary>
		/// Sets the RoleManagerFilter that is used to configure the picker
		/// </summary>
		public abstract RoleManagerFilter RoleManagerFilter { get; set; }

		/// <summary>
		/// Save the results of the control into the security descriptor for the role.
		/// </summary>
		public abstract System.Guid SavePickerResults( Control control );

		/// <summary>
		/// Save the results of the control into the security descriptor for the role based on an SRM View.
		/// </summary>
		public abstract System.Guid SavePickerResultsByView( Control control, Guid srmViewGuid );

		/// <summary>
		/// Picker implementers may implement this method to support configuration of their control from 
		/// an XML Filter.
		/// </summary>
		public abstract void OnFromXml( Guid itemGuid, XmlNode itemNode );

		/// <summary>
		/// Picker implementers may implement this method to support configuration of their control from 
		/// an XML Filter.
		/// </summary>
		public abstract void OnToXml( Guid itemGuid, XmlTextWriter writer );
		#endregion
	}
}
