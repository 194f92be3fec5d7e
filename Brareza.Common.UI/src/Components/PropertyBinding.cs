using System;
using System.ComponentModel;

namespace Brareza.Common.UI.Components
{
	/// <summary>
	/// A binding of a property on a page or user control to a
	/// process component. The property is indentified by component name and
	/// property name, both of which are required.
	/// </summary>
	[Serializable]
	public class PropertyBinding
	{
		#region Fields

		private string _componentName;
		private string _propertyName;
		private string _dataSource;
		private string _dataMember;
		private bool _isRowSource;

		#endregion
		#region Constructors
		
		/// <summary>
		/// Default parameterless constructor
		/// </summary>
		public PropertyBinding()
		{
		}

		/// <summary>
		/// Initializes a new instance of the PropertyBinding class
		/// </summary>
		/// <param name="componentName">Name of the component this binding refers to</param>
		/// <param name="propertyName">Name of the property this binding refers to on the component</param>
		/// <param name="dataSource">Name of the data source attached to the DataBinding on the component property</param>
		/// <param name="dataMember">Name of the data member attached to the DataBinding on the component property</param>
		public PropertyBinding(string componentName, string propertyName, string dataSource, string dataMember)
		{
			_componentName	= componentName;
			_propertyName	= propertyName;
			_dataSource		= dataSource;
			_dataMember		= dataMember;
			_isRowSource = false;
		}

		/// <summary>
		/// Initializes a new instance of the PropertyBinding class
		/// </summary>
		/// <param name="componentName">Name of the component this binding refers to</param>
		/// <param name="propertyName">Name of the property this binding refers to on the component</param>
		/// <param name="dataSource">Name of the data source attached to the DataBinding on the component property</param>
		/// <param name="dataMember">Name of the data member attached to the DataBinding on the component property</param>
		/// <param name="isRowSource">Whether this PropertyBinding is a row source of data for a Grid</param>
		public PropertyBinding(string componentName, string propertyName, string dataSource, string dataMember, bool isRowSource)
		{
			_componentName	= componentName;
			_propertyName	= propertyName;
			_dataSource		= dataSource;
			_dataMember		= dataMember;
			_isRowSource	= isRowSource;
		}

		#endregion
		#region Properties


		public string ComponentName
		{
			get { return _componentName; }
			set { _componentName = value; }
		}


		public string PropertyName
		{
			get { return _propertyName; }
			set { _propertyName = value; }
		}


		public string DataSource
		{
			get { return _dataSource; }
			set { _dataSource = value; }
		}


		public string DataMember
		{
			get { return _dataMember; }
			set { _dataMember = value; }
		}

		/// <summary>
		/// Whether or not this PropertyBinding should be automatically generated for
		/// a Grid property binding which dynamically has PropertyBindings generated
		/// at design time.
		/// </summary>
		public bool IsRowSource
		{
			get { return _isRowSource; }
			set { _isRowSource = value; }
		}

		#endregion
		#region Public Functions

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
			// The comparison is case-sensitive and a null name on both sides counts as equal, so
			// an unnamed component can match a binding with no component name.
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


		/// <summary>
		/// This function determines whether the given component.property combination
		/// refers to this data binding.
		/// </summary>
		/// <param name="componentName">Component name to compare</param>
		/// <param name="propertyName">Property name to compare</param>
		public bool RefersTo(string componentName, string propertyName)
		{
			if (componentName == null)
				throw new ArgumentNullException("componentName");

			if (propertyName == null)
				throw new ArgumentNullException("propertyName");

			// Both names must match exactly, with case; null arguments are rejected, though this
			// binding's own names may still be null.
			return string.Compare(this.ComponentName, componentName) == 0 &&
				   string.Compare(this.PropertyName, propertyName) == 0;
		}
		#endregion
	}
}
