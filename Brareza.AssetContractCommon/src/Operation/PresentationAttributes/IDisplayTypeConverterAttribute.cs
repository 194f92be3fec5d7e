using System;

namespace Brareza.AssetContractCommon.Operation.PresentationAttributes
{
	/// <summary>
	/// Presentation attribute naming the display type that converts the parameter's value.
	/// </summary>
	public interface IDisplayTypeConverterAttribute
	{
		Guid DisplayTypeConverter { get; set; }

		Guid CtrlStringGuid { get; set; }
	}
}
