using System;
using System.Web.UI.WebControls;
using System.Web.UI;
using System.Text.RegularExpressions;
using System.Xml;
using System.IO;

namespace Brareza.AssetContractCommon.Controls
{
	/// <summary>
	/// Summary description for AccessKeyButton.
	/// </summary>
	public class AccessKeyButton : Button
	{

        protected override void Render(HtmlTextWriter writer)
        {
            // The base button is rendered to a buffer and parsed as XML, so its output must be
            // well-formed with the input as the first node.
            StringWriter textWriter = new StringWriter();
            HtmlTextWriter tempWriter = new HtmlTextWriter(textWriter);
            base.Render(tempWriter);
            tempWriter.Flush();
            XmlDocument doxy = new XmlDocument();
            doxy.LoadXml(tempWriter.InnerWriter.ToString());
            XmlAttribute attr = (XmlAttribute)doxy.FirstChild.Attributes["value"];

            System.Text.RegularExpressions.Match match;
			// A caption like "Sa_v_e" marks "v" as the access key; only one letter between
			// underscores matches.
			match = System.Text.RegularExpressions.Regex.Match(attr.Value, @"(.*)_(?<accesskey>\w)_(.*)", RegexOptions.Compiled);
			if(match.Success)
			{
				
				//I need to remove the attr entirely because I need to
				//ensure attribute order, so I have to do this by creating an
				//entirely new node and inserting it. I will then have to
				//copy all other attributes.
				
				string before = match.Groups[1].Value;
				string after = match.Groups[2].Value;
				string accesskey = match.Groups[3].Value;

				
				//remove the value attribute from the original node
				doxy.FirstChild.Attributes.Remove(attr);
				
				
				//Then copy the rest of the attributes that are already set on the button: (this is not efficient)
				//this essentially allows me to set any attributes I want at the designer. That makes this
				//much more resueable.
				XmlElement newMain = doxy.CreateElement("button");
				// Copies every attribute except any existing accesskey, because the value
				// attribute was removed above and the access key is written fresh.
				foreach(XmlAttribute attrx in ((XmlElement)doxy.FirstChild).Attributes)
				{
					if(attrx.Name.ToLower() != "accesskey")
					{
						newMain.Attributes.Append((XmlAttribute)attrx.Clone());
					}
				}

				XmlAttribute newAccessKey = doxy.CreateAttribute("accesskey");
				newAccessKey.Value = accesskey;
				newMain.Attributes.Append(newAccessKey);

				// The caption becomes the button's inner markup with the access key letter
				// underlined; this is parsed as XML, so the caption text is escaped first.
				newMain.InnerXml = string.Format("{0}<u>{1}</u>{2}", System.Security.SecurityElement.Escape(before), accesskey, System.Security.SecurityElement.Escape(after));
				writer.Write(newMain.OuterXml);
				return;
			}
			// With no marked letter the buffered markup is written back without changes.
			writer.Write(doxy.OuterXml);
			return;

		}
	}
}
