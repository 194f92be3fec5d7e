using System;

using Brareza.NS.UI;
using Brareza.NS.UI.Controls;
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.UI.Attributes;

namespace Brareza.AssetContractCommon.Operation.PresentationAttributes
{
	/// <summary>
	/// Supports input parameters that have a value binded to them (seeded), thus not getting the data input from the user.
	/// </summary>
	public class DisplayTypeSeededParamPresentationAttribute : InputParamPresentationAttribute, IDisplayTypeConverterAttribute
	{
		private Guid m_displayTypeConverter;
		private Guid m_ctrlStringGuid;

		/// <summary>
		/// DisplayTypeConverter property.
		/// </summary>
		public Guid DisplayTypeConverter
		{
			get { return m_displayTypeConverter; }
			set { m_displayTypeConverter = value; }
		}

		/// <summary>
		/// CtrlStringGuid
		/// </summary>
		public Guid CtrlStringGuid
		{
			get {return m_ctrlStringGuid;}
			set {m_ctrlStringGuid = value;}
		}

		///<inheritdoc/>
		public override string DisplayType
		{
			get { return "Testing"; }
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="lblStringGuid">LabelGuid</param>
		/// <param name="ctrlStringGuid">ControlStringGuid</param>
		/// <param name="controlGuid">ControlGuid</param>
		/// <param name="displayTypeConverter">DisplayTypeConverter</param>
		public DisplayTypeSeededParamPresentationAttribute(Guid lblStringGuid, Guid ctrlStringGuid, Guid controlGuid, Guid displayTypeConverter)
			:base(lblStringGuid, controlGuid)
		{
			this.DisplayTypeConverter = displayTypeConverter;
			this.CtrlStringGuid = ctrlStringGuid;
		}
	}
}
