using System;
using System.Collections;

namespace Brareza.NS.StandardItems.Query
{
	/// <summary>
	/// The links of a query template.
	/// </summary>
	[Serializable]
	[Obsolete("6.0 reporting will be removed at some future date.")]
	public class LinkDefinitionCollection : CollectionBase
	{
		public int Add(LinkDefinition link)
		{
			return List.Add(link);
		}

		public LinkDefinition this[int index]
		{
			get { return (LinkDefinition)List[index]; }
		}
	}
}
