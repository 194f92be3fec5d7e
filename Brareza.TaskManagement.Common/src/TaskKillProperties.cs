using System.Globalization;
using System.Xml;
using Brareza.DotNetLib.Xml;

namespace Brareza.TaskManagement.Common
{
	/// <summary>
	/// Whether a task is killed once it has run MaxRunTimeInMinutes; stored as
	/// &lt;kill enabled="True" maxRunTimeInMinutes="60"/&gt;.
	/// </summary>
	public class TaskKillProperties
	{
		public bool KillAfterMaxMinutes { get; set; }

		public int MaxRunTimeInMinutes { get; set; }

		public void ToXml(XmlWriter wr)
		{
			using (new ElementWriter(wr, "kill"))
			{
				wr.WriteAttributeString("enabled", KillAfterMaxMinutes.ToString(CultureInfo.InvariantCulture));
				wr.WriteAttributeString("maxRunTimeInMinutes", MaxRunTimeInMinutes.ToString(CultureInfo.InvariantCulture));
			}
		}

		/// <summary>
		/// Reads the kill node's values; an attribute that is missing keeps the current value.
		/// </summary>
		public void FromXml(XmlNode killNode)
		{
			KillAfterMaxMinutes = XmlNodeHelper.GetAttrBool(killNode, "enabled", KillAfterMaxMinutes);
			MaxRunTimeInMinutes = XmlNodeHelper.GetAttrInt(killNode, "maxRunTimeInMinutes", MaxRunTimeInMinutes);
		}

		public static TaskKillProperties Parse(XmlReader r)
		{
			XmlTextReaderHelper.MoveToExpectedNode(r, "kill");
			return new TaskKillProperties
			{
				KillAfterMaxMinutes = XmlNodeHelper.GetAttrBool(r, "enabled"),
				MaxRunTimeInMinutes = int.Parse(XmlNodeHelper.GetAttr(r, "maxRunTimeInMinutes"), CultureInfo.InvariantCulture)
			};
		}
	}
}
