using System;
using System.Xml;

namespace Brareza.NS.StandardItems.Query
{
	/// <summary>
	/// Interface for any parameter objects that are saved in our report definitions.
	/// </summary>
	[Obsolete("6.0 reporting will be removed at some future date.")]
	public interface IQueryParameter
	{
		/// <summary>
		/// Used when saving the active report so parameter UI's can serialize themselves
		/// </summary>
		/// <param name="xw"></param>
		void ToXml(XmlWriter xw);

		/// <summary>
		/// Loads the saved report XML with parameter info
		/// </summary>
		/// <param name="xml"></param>
		void FromXml(XmlNode xml);

		/// <summary>
		/// Name of the parameter
		/// </summary>
		string Name
		{
			get;
			set;
		}
	}
}
