using System;

namespace Brareza.NS.StandardItems.Query
{
	/// <summary>
	/// Properties for a parameter that may be prompted for when its value is empty or dynamically wants them prompted
	/// for when running in a UI.
	/// </summary>
	[Obsolete("6.0 reporting will be removed at some future date.")]
	public interface IPromptableParameter
	{
		/// <summary>
		/// Prompt asks the UI for a value; PromptValue holds the prompt text or value.
		/// </summary>
		bool Prompt
		{
			get;
			set;
		}

		string PromptValue
		{
			get;
			set;
		}
	}
}
