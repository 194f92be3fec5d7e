namespace Brareza.Common.UI
{
	using System;

	/// <summary>
	/// Flags a class or class property as localization bindable, which means that children objects will
	/// be inspected for localizable text
	/// </summary>
	/// <example>
	///		<para>Consider a planned child class that we later realize needs to be localized:</para>
	/// <code>
	///		PlannedClass aPlannedClass = new PlannedClass();
	///		aPlannedClass.Name = "Sam";
	///		aPlannedServiceAnc.AncestoryThatIncludesTheClass = aPlannedClass;
	///		
	///		// Context is the class that defines the property used
	///		context.LocalizeObject(aPlannedClass.Name);
	/// </code>
	///		<para>Except that our code is hard at work and by the time we get around to localize our object, aPlannedClass.Name
	///		is 'Samuel' because we changed our minds while working on the issue. Lesson #1, localize your object
	///		RIGHT BEFORE YOU DISPLAY IT!</para>
	///		<para>Lesson #2 is to make use of a LocalizationBindableAttribute.</para>
	/// <code>
	///		// Rewrite the PlannedClass as an LBA flagged class
	///		[LocalizationBindable]
	///		public class PlannedClass {
	///			public string Name { get { return name; } set { name = value; } }
	///		}
	///		
	///		PlannedClass aPlannedClass = new PlannedClass();
	///		aPlannedClass.Name = "Sam";
	///		aPlannedServiceAnc.AncestoryThatIncludesTheClass = aPlannedClass;
	///		// Unlike the 'intuitive' approach in the first example, we can ignore the 
	///		// property reference
	///		context.LocalizeObject(aPlannedServiceAnc.AncestoryThatIncludesTheClass);
	/// </code>
	/// <para>If our mind changes and we now reference that object by another class
	/// with a non-standard property name we simply need to rerun the LocalizeObject()function,
	/// and all bindable proeprties on that object and their children get localized.</para>
	/// </example>	
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Property)]
	public class LocalizationBindableAttribute : Attribute
	{
		#region Fields
		private bool _bindable;
		#endregion

		#region Constructors
		/// <summary>
		/// Passing false keeps the attribute present while marking the target not bindable, so
		/// checks must read Bindable rather than only test for the attribute.
		/// </summary>
		public LocalizationBindableAttribute(bool bindable)
		{
			 _bindable = bindable;
		}

		/// <summary>
		/// A bare [LocalizationBindable] goes through here, so the attribute marks its target
		/// bindable unless false is passed.
		/// </summary>
		public LocalizationBindableAttribute() : this(true)
		{
		}
		#endregion

		#region Properties
		/// <summary><para>True if the property or class using this attribute is bindable.</para></summary>
		public bool Bindable
		{
			get {
				return _bindable;
			}
			// A public setter also allows the named form [LocalizationBindable(Bindable = false)]
			// in an attribute declaration.
			set {
				_bindable = value;
			}
		}
		#endregion
	}

}
