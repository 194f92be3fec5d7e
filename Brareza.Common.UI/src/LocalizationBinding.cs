using System;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Globalization;
using System.Reflection;
using System.Runtime.InteropServices;
using Brareza.Common.UI.Components;

namespace Brareza.Common.UI
{
	/// <summary>
	/// Represents a single localization binding connection between
	/// a property on a control and a shared globalization service.
	/// 
	/// A hashtable containing all localization bindings exists at some level
	/// and this class contains the key/value pair for the hashtable entry.
	/// </summary>
	[Serializable]
	[Guid("95230B40-842C-470b-8E35-5753004B8809")]
	[TypeConverter(typeof(LocalizationBinding.LocalizationBindingConverter))]
	public class LocalizationBinding
	{
		string _componentName;
		string _propertyName;

		string _serviceProviderName;
		string _localizationKey;

		/// <summary>
		/// Initializes a new instance of the LocalizationBinding class.
		/// </summary>
		/// <param name="componentName">Name of the component this binding is attached to</param>
		/// <param name="propertyName">Name of the property this binding is attached to</param>
		/// <param name="serviceProviderName">Name of the object that the AmbientLocaleProvider has on it to provide us a LocalizationService</param>
		/// <param name="localizationKey">Name of the key to use in the LocalizationService to look up a string</param>
		public LocalizationBinding(string componentName, string propertyName, string serviceProviderName, string localizationKey)
		{
			_componentName		= componentName;
			_propertyName		= propertyName;
			_serviceProviderName= serviceProviderName;
			_localizationKey	= localizationKey;
		}

		/// <summary>
		/// Gets the name of the component this binding is attached to.
		/// Immutable.
		/// </summary>
		public string ComponentName
		{
			get { return _componentName; }
		}

		/// <summary>
		/// Gets the name of the property this binding is attached to.
		/// Immutable.
		/// </summary>
		public string PropertyName
		{
			get { return _propertyName; }
		}

		/// <summary>
		/// Gets or sets the name of the object that the AmbientLocaleProvider has on it to provide us a LocalizationService
		/// </summary>
		public string ServiceProviderName
		{
			get { return _serviceProviderName; }
			set { _serviceProviderName = value; }
		}

		/// <summary>
		/// Gets or sets the name of the key to use in the LocalizationService to look up a string
		/// </summary>
		public string LocalizationKey
		{
			get { return _localizationKey; }
			set { _localizationKey = value; }
		}

		/// <summary>
		/// This method returns a combined hashcode using all the properties on this localization binding.
		/// </summary>
		public override int GetHashCode()
		{
			// Every field is used, so a null in any of them makes GetHashCode throw a
			// NullReferenceException.
			int theCompHashCode = _componentName.GetHashCode();
			int thePropHashCode = _propertyName.GetHashCode();
			int[] theRestOfTheProps = new int[2] {
				_serviceProviderName.GetHashCode(),
				_localizationKey.GetHashCode()
			};

			// Equals is not overridden, so equal hash codes do not make two bindings compare
			// equal.
			return HashCodeCombiner.Combine(theCompHashCode, thePropHashCode, theRestOfTheProps);
		}

		/// <summary>
		/// This function determines whether this data binding refers to the given
		/// component.
		/// </summary>
		/// <param name="component">Component to compare to</param>
		public bool RefersTo(IComponent component)
		{
			if (component == null)
				throw new ArgumentNullException("component");

			return this.RefersTo(component, null);
		}


		/// <summary>
		/// This function determines whether this data binding refers to the given
		/// property. This function ignores the case of the property name.
		/// </summary>
		/// <param name="property">Property to compare to</param>
		public bool RefersTo(PropertyDescriptor property)
		{
			if (property == null)
				throw new ArgumentNullException("property");			
			
			// This overload ignores case, unlike the component overloads, which compare names
			// case-sensitively.
			return string.Compare(this.PropertyName, property.Name, true) == 0;
		}


		/// <summary>
		/// This function determines whether this data binding refers to the given
		/// component/property combination. If the given PropertyDescriptor is null, only compare
		/// the component name and ignore the property name. 
		/// </summary>
		/// <param name="component">Component to compare to</param>
		/// <param name="property">Property on component to compare to, or null to ignore the property name</param>
		public bool RefersTo(IComponent component, PropertyDescriptor property)
		{
			if (component == null)
				throw new ArgumentNullException("component");

			// Compare on the component's name
			string compName = ComponentUtilities.GetComponentName(component);
			// Case-sensitive; a null component name on both sides counts as a match.
			if (string.Compare(this.ComponentName, compName) == 0)
				
				// If we're ignoring the property name, we're done; definitely equal
				if (property == null)
					return true;

				// Otherwise, look at the property name to make the final decision
				else
					return string.Compare(property.Name, this.PropertyName) == 0;
		
			// Component names don't match, so definitely not equal
			else
				return false;
		}

		[Guid("E2F21B64-2A49-4350-BC49-E4596670012E")]
		internal class LocalizationBindingConverter : TypeConverter
		{

			/// <summary>
			/// InstanceDescriptor support lets the designer write a binding into code as a call to
			/// the four-string constructor.
			/// </summary>
			public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
			{
				if (destinationType == typeof(InstanceDescriptor))
				{
					return true;
				}
				else
				{
					return base.CanConvertTo(context, destinationType);
				}
			}


			public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, Object value, Type destinationType)
			{
				if (destinationType == typeof(InstanceDescriptor))
				{
					Type theDesiredType = typeof(LocalizationBinding);
					Type theCurrType = value.GetType();

					// construct shared ConstructorInfo here
					ConstructorInfo theConstructorInfo = theDesiredType.GetConstructor(new Type[] { typeof(string), typeof(string), typeof(string), typeof(string) });

					// get member LocalizationBinding information
					string theCompOut = (string)theCurrType.GetProperty("ComponentName").GetValue(value, null);
					string thePropOut = (string)theCurrType.GetProperty("PropertyName").GetValue(value, null);
					string theSPNOut = (string)theCurrType.GetProperty("ServiceProviderName").GetValue(value, null);
					string theLKeyOut = (string)theCurrType.GetProperty("LocalizationKey").GetValue(value, null);

					return new InstanceDescriptor(theConstructorInfo, new object[] { theCompOut, thePropOut, theSPNOut, theLKeyOut });
				}
				else
				{
					return base.ConvertTo(context, culture, value, destinationType);
				}
			}
		}
	}
}
