using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Brareza.NS.Exceptions;
using Brareza.NS.Logging;
using Brareza.NS.Security;
using Brareza.NS.StandardItems;
using Brareza.NS.Utilities;
using Brareza.TaskManagement;
using Brareza.TaskManagement.DisplayTypes;


namespace Brareza.AssetContractCommon.Operation.DisplayType
{
	/// <summary>
	/// This display type will allow the user to convert a variable of type string.
	/// Summary description for StringDisplayType.
	/// </summary>
	[Guid("48f6d43d-e50b-4cf8-9ea1-41a584d166d4")]
	public class StringDisplayType : BasePropertyDisplayType
	{
		public override System.Type[] CanConvertFrom
		{
			get
			{
				return new System.Type[] { typeof( string ) };
			}
		}

		/// <summary>
		/// Throws NullReferenceException when from is null.
		/// </summary>
		public override object Convert(object from)
		{
			return from.ToString();
		}

		/// <summary>
		/// Empty, so any display name must come from elsewhere.
		/// </summary>
		public override string DisplayName
		{
			get
			{
                return string.Empty;
			}
		}

		public override Type FrameworkType
		{
			get
			{
				return typeof( System.String );
			}
		}
	}
}
