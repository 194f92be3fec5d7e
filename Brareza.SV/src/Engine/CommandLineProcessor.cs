/*
 * Fills the public properties and fields of any object that carry CommandLineArgumentAttribute,
 * taking each value from a NameValueCollection under the member's exact name. Each value is
 * converted through the attribute's IConverter if it has one, otherwise through
 * Convert.ChangeType. Absent values leave the member unchanged. A Required member with no value
 * sets a flag that IsAnyRequiredArgumentMissing reports, so call it after
 * LoadObjectFromCommandLine.
 */
using System;
using System.Collections.Specialized;
using System.Reflection;

using Brareza.SV.Converters;
using Brareza.NS.UI.Controls.Utilities.Converters;

namespace Brareza.SV.Engine
{
	[AttributeUsage( AttributeTargets.Field|AttributeTargets.Property, AllowMultiple=false,Inherited=true)]
	public class CommandLineArgumentAttribute : Attribute
	{
		public CommandLineArgumentAttribute(){}

		public CommandLineArgumentAttribute(Type Converter)
		{
			// The converter type must have a public parameterless constructor. An instance that
			// does not implement IConverter leaves Converter null, so Convert.ChangeType is used
			// instead.
			this.Converter = Converter.GetConstructor(Type.EmptyTypes).Invoke(null) as IConverter;
		}

		bool m_bRequired = false;
		public bool Required
		{
			get {return m_bRequired;}
			set {m_bRequired = value;}
		}

		internal IConverter Converter = null;
	}

	public class CommandLineParser
	{
		NameValueCollection m_collCommandLine = null;
		bool m_bArgsMissing = false;

		public CommandLineParser(NameValueCollection CommandLine)
		{
			m_collCommandLine = CommandLine;
		}

		public void LoadObjectFromCommandLine(object obj)
		{
			// The flag is cleared on each load, so it reflects only the most recent object.
			m_bArgsMissing = false;
			Type type = obj.GetType();

			foreach (PropertyInfo pi in type.GetProperties())
			{
				object[] attributes = pi.GetCustomAttributes(typeof(Brareza.SV.Engine.CommandLineArgumentAttribute), true);
				if ((attributes != null) && (attributes.Length > 0))
				{
					Brareza.SV.Engine.CommandLineArgumentAttribute clAttribute = attributes[0] as Brareza.SV.Engine.CommandLineArgumentAttribute;

					if (pi.IsSpecialName == false)
					{
						// A null lookup result means the argument is absent, and the property
						// keeps its current value.
						string value = m_collCommandLine[pi.Name];

						if( value == null )
						{
							if(clAttribute.Required)
							{
								m_bArgsMissing = true;
							}
						}
						else
						{
							object valueConvert = null;
							if (clAttribute.Converter != null)
							{
								valueConvert = clAttribute.Converter.Convert(value, pi.PropertyType);
							}
							else
							{
								valueConvert = Convert.ChangeType(value,pi.PropertyType);
							}

							// A conversion that throws, such as ChangeType on non-numeric text for
							// an int, ends the whole load, and later members stay unset.
							pi.SetValue(obj, valueConvert, null);
						}
					}
				}
			}

			foreach (FieldInfo fi in type.GetFields())
			{
				object[] attributes = fi.GetCustomAttributes(typeof(Brareza.SV.Engine.CommandLineArgumentAttribute), true);
				if ((attributes != null) && (attributes.Length > 0))
				{
					Brareza.SV.Engine.CommandLineArgumentAttribute clAttribute = attributes[0] as Brareza.SV.Engine.CommandLineArgumentAttribute;

					if (fi.IsSpecialName == false)
					{
						string value = m_collCommandLine[fi.Name];
						if( value == null )
						{
							if(clAttribute.Required)
							{
								m_bArgsMissing = true;
							}
							// The field keeps its current value when the argument is absent.
							continue;
						}

						object valueConvert = null;
						if (clAttribute.Converter != null)
						{
							valueConvert = clAttribute.Converter.Convert(value, fi.FieldType);
						}
						else
						{
							valueConvert = Convert.ChangeType(value,fi.FieldType);
						}
						fi.SetValue(obj, valueConvert);
					}
				}
			}
		}

		public bool IsAnyRequiredArgumentMissing()
		{
			return m_bArgsMissing;
		}

	}
}
