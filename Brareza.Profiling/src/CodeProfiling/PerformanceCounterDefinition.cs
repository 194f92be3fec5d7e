using System;

namespace Brareza.Profiling.CodeProfiling
{
	/// <summary>
	/// A performance counter fed by the profiled calls of a category and subcategory; empty ones match all.
	/// </summary>
	[Serializable]
	public class PerformanceCounterDefinition
	{
		private string name;
		private string category;
		private string subCategory;
		private PerformanceCounterDefinitionType type;
		private PerformanceCounterParameterDefinition[] parameters;

		public PerformanceCounterDefinition(string name, string category, string subCategory, PerformanceCounterDefinitionType type, PerformanceCounterParameterDefinition[] parameters)
		{
			this.name = name;
			this.category = category;
			this.subCategory = subCategory;
			this.type = type;
			this.parameters = parameters;
		}

		/// <summary>
		/// Name of the system counter.
		/// </summary>
		public string Name
		{
			get { return name; }
		}

		public string Category
		{
			get { return category; }
		}

		public string SubCategory
		{
			get { return subCategory; }
		}

		public PerformanceCounterDefinitionType Type
		{
			get { return type; }
		}

		public PerformanceCounterParameterDefinition[] Parameters
		{
			get { return parameters; }
		}
	}
}
