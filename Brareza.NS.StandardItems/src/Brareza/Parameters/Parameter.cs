using System;

namespace Brareza.Parameters
{
	/// <summary>
	/// A named input of a data source: its type alias (e.g. "PType-Guid"), whether it must be
	/// given or may be null, and the values used by default, in test runs, and now.
	/// </summary>
	[Serializable]
	public class Parameter
	{
		public string Name { get; set; }
		public string Description { get; set; }
		public string ParameterTypeAlias { get; set; }
		public bool Required { get; set; }
		public bool Nullable { get; set; }
		public object DefaultValue { get; set; }
		public object TestValue { get; set; }
		public object Value { get; set; }

		/// <summary>
		/// The control that edits the parameter's configuration.
		/// </summary>
		public Guid ParameterConfigurationControlGuid { get; set; }
	}
}
