using System;

namespace Brareza.Database.DataAccessLayer.Attributes
{
	/// <summary>
	/// Summary description for ReturnValueAttribute.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method | AttributeTargets.ReturnValue)]
	[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design","CA1019",
		Justification="Breaking change to fix.")]
	public class ReturnValueAttribute : Attribute
	{
		/// <summary>
		/// Default constructor.
		/// </summary>
		/// <param name="type"></param>
		public ReturnValueAttribute(ReturnValueType type)
		{
			Type = type;
		}

		/// <summary>
		/// This is a public field rather than a property, so it can also be set as a named argument
		/// on the attribute.
		/// </summary>
		public ReturnValueType Type;
	}
}
