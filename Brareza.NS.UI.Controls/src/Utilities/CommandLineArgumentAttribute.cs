using System;
using System.Reflection;

using Brareza.NS.UI.Controls.Utilities.Converters;

namespace Brareza.NS.UI.Controls.Utilities
{
	/// <summary>
	/// This attribute must be used for all public properties and fields that are to be 
	/// initialized with values from command line.
	/// </summary>

	[AttributeUsageAttribute(AttributeTargets.Property|AttributeTargets.Field)]
	public class CommandLineArgumentAttribute : Attribute
	{
		internal IConverter Converter = null;
		bool m_bRequired = false;

		public CommandLineArgumentAttribute()
		{}
		
		public CommandLineArgumentAttribute(Type Converter)
		{
			// The converter type needs a public parameterless constructor. If the type does not
			// implement IConverter, Converter stays null and the parser uses Convert.ChangeType.
			this.Converter = Converter.GetConstructor(Type.EmptyTypes).Invoke(null) as IConverter;
		}
		
		public bool Required
		{
			get
			{
				return m_bRequired;
			}
			set
			{
				m_bRequired = value;
			}
		}
	}
}
