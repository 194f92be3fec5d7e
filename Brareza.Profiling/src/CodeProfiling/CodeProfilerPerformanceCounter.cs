using System.Collections;

namespace Brareza.Profiling.CodeProfiling
{
	/// <summary>
	/// A registered code profiler counter; an average duration counter also has a base counter named with a "Base" suffix.
	/// </summary>
	internal class CodeProfilerPerformanceCounter : ProfilerPerformanceCounter
	{
		private PerformanceCounterDefinition definition;
		private Hashtable parameters = new Hashtable();

		public CodeProfilerPerformanceCounter(PerformanceCounterDefinition definition)
			: base(definition.Name, (definition.Type == PerformanceCounterDefinitionType.AverageDuration) ? definition.Name + "Base" : null)
		{
			this.definition = definition;
			if (definition.Parameters != null)
			{
				foreach (PerformanceCounterParameterDefinition parameter in definition.Parameters)
				{
					ArrayList filters = (ArrayList)parameters[parameter.ParameterName];
					if (filters == null)
					{
						filters = new ArrayList();
						parameters[parameter.ParameterName] = filters;
					}
					filters.Add(parameter);
				}
			}
		}

		public PerformanceCounterDefinition Definition
		{
			get { return definition; }
		}

		/// <summary>
		/// Gets the filters on the named parameter, or null when there are none.
		/// </summary>
		public IList GetParameters(string name)
		{
			return (IList)parameters[name];
		}
	}
}
