using System;


namespace Brareza.Database.DataAccessLayer.Attributes
{
	/// <summary>
	/// Used to identify a method that is to return a new instance of a V2 data record.  This attribute is used
	/// in two ways: on a record class to identify the method that is to return a new record, or on a static method
	/// of a repository to identify a method that is to return a record of a different type.
	/// </summary>
	/// <see cref="Brareza.Database.DataAccessLayer.Helpers.TypeHelpers"/>
	[AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Method, AllowMultiple = true, Inherited = false)]
	public sealed class RecordFactoryAttribute : Attribute
	{
		/// <summary>
		/// Null means no explicit name was given. MethodNameSet tests exactly this, so an empty
		/// string would count as set.
		/// </summary>
		private string		m_methodName;

		/// <summary>
		/// Gets a boolean value that indicates whether the optional method name has been
		/// explicitly set.
		/// </summary>
		public bool MethodNameSet
		{
			// True only for a non-null name. Nothing shown here ever assigns one, so this stays
			// false.
			get	{ return ( m_methodName != null ); }
		}

		/// <summary>
		/// Gets the optional name of the method that is to return a new instance of the record type.
		/// This will be null if an explicit name has not been set on the attribute.
		/// </summary>
		public string MethodName
		{
			get	{ return m_methodName; }
		}

		/// <summary>
		/// Leaves the name null, so MethodNameSet is false unless m_methodName is assigned some
		/// other way.
		/// </summary>
		public RecordFactoryAttribute()
		{
			m_methodName = null;
		}
	}
}
