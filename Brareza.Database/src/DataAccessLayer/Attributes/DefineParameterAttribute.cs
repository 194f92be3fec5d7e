using System;

namespace Brareza.Database.DataAccessLayer.Attributes
{
	/// <summary>
	/// This attribute should be used to define parameters for a manually written stored procedure. 
	/// If writing a stored procedure in a <see cref="DataAccessLayer"/>, this attribute is ignored.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method, AllowMultiple = true, Inherited = false)]
	public class DefineParameterAttribute : Attribute
	{
		private string m_name;
		private Type m_type;
		private object m_value;

		/// <summary>
		/// The name of the parameter to define.
		/// </summary>
		/// <value>The name of the paramter</value>
		public string Name
		{
			[System.Diagnostics.DebuggerStepThrough]
			get { return m_name; }
		}

		/// <summary>
		/// The type of the parameter being defined - taken from the value specified in the constructor.
		/// </summary>
		/// <value>The type of the paramete</value>
		public Type Type
		{
			[System.Diagnostics.DebuggerStepThrough]
			get { return m_type; }
		}

		/// <summary>
		/// The value to pass to the parameter.
		/// </summary>
		/// <value>The value to pass to the parameter.</value>
		public object Value
		{
			[System.Diagnostics.DebuggerStepThrough]
			get { return m_value; }
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="DefineParameterAttribute"/> class.
		/// </summary>
		/// <param name="name">The name of the parameter being defined.</param>
		/// <param name="value">Value to pass to the parameter. Must not be null. See remarks for more detail.</param>
		/// <remarks>
		/// <para>
		/// The value parameter must not be null. If you need to pass a null value,
		/// use <see cref="System.DBNull.Value"/> instead.
		/// This ensures that we can determine the type of the value without using an additional parameter. 
		/// </para>
		/// </remarks>
		public DefineParameterAttribute(string name, object value)
		{
			// A null value would leave no type to record. DBNull.Value is the way to ask for a
			// database null, and its type is then DBNull.
			if (value == null)
			{
				throw new ArgumentNullException("value", "Value must not be null.");
			}

			m_name = name;
			m_value = value;
			// The parameter type always comes from the runtime type of the value. For example, a
			// value of 5 gives Int32, and the value "x" gives String.
			m_type = value.GetType();
		}
	}
}
