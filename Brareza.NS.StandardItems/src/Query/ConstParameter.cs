using System.Xml;
using Brareza.NS;
using Brareza.NS.Exceptions;
namespace Brareza.NS.StandardItems.Query
{
	/// <summary>
	/// ConstParameter is a simple parameter that has a constant
	/// value that is filled at compile time. This is the
	/// parameter used to implement other simple parameters
	/// that actually get values from the network.
	/// </summary>
	[System.Obsolete("6.0 reporting will be removed at some future date.")]
	[System.Serializable()]
	[System.Runtime.InteropServices.Guid("D9882BDA-2405-4551-B23C-B6B349C6C03F")]
	public class ConstParameter : Parameter
	{
		public ConstParameter(string name, string val) : base(name, val)
		{
		}

		public ConstParameter()
		{
		}

		#region properties

		public override string Value
		{
			set
			{
				base.Value = value;
			}
			get
			{
				return base.Value;
			}
		}

		public override string DisplayString
		{
			get
			{
				// Goes through Value, so a subclass that overrides Value displays its own value.
				return Value;
			}
		}

		public override string ParameterType
		{
			get
			{
				return "const";
			}
		}

		public override string ParameterTypeDescription
		{
			get
			{
				return "Constant";
			}
		}
		#endregion

		public override void ToXml(XmlWriter xw)
		{
			xw.WriteStartElement("parameter");
			// Must match ParameterType so the written type agrees with this class.
			xw.WriteAttributeString("type", "const");
			// Calls the base content writer directly, so a subclass that adds XML content must
			// override ToXml as well.
			base.ToXmlContent(xw);
			xw.WriteEndElement();
		}

		protected override void ToXmlContent(XmlWriter xw)
		{
			base.ToXmlContent(xw);
		}
	}
}
