/*
 * Holds the mutable name, value and on/off flag for one optional response attribute.
 */
namespace Brareza.TaskManagement.Common.XmlHttp
{
	class ResponseTag
	{
		internal string Name { get; set; }
		internal string Value { get; set; }
		internal bool Enabled { get; set; }
	}
}
