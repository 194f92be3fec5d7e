/*
 * Keeps a prompt text and a flag for whether to ask the user. It writes and reads both around the
 * base parameter's XML as a prompt attribute plus a prompt element holding the text as CDATA.
 */
using System;
using System.Xml;
using System.Runtime.InteropServices;

namespace Brareza.NS.StandardItems.Query 
{
	[Serializable]
	[Guid("2F70B3DC-116A-43fc-96B7-CA158842C0B0")]
	[Obsolete("6.0 reporting will be removed at some future date.")]
	public abstract class PromptableParameter : Parameter, IPromptableParameter
	{
		protected string 	myPrompt		= "";
		protected bool 		mPromptUser		= true;
		
		
		public PromptableParameter(string name, string prompt, string defaultValue) : base(name,defaultValue)
		{
			myPrompt		= prompt;
			mPromptUser		= true;
		}

		public PromptableParameter(string name, string prompt) : base(name)
		{
			myPrompt		= prompt;
			mPromptUser		= true;
		}

		/// <summary>
		/// The prompt text stays empty here, while the flag keeps its initializer value of true.
		/// </summary>
		public PromptableParameter(string name) : base(name)
		{

		}

		public PromptableParameter()
		{

		}

		#region Properties

		public string PromptValue
		{
			get {return myPrompt;}
			set {myPrompt = value;}
		}

		public bool Prompt
		{
			get{return mPromptUser;}
			set{mPromptUser = value;}
		}
		#endregion
		
		#region public routines

		protected override void ToXmlContent(XmlWriter xw)
		{
			// This is written before the base content because XmlWriter accepts attributes only
			// before any child element or text of the open element.
			xw.WriteAttributeString("prompt", mPromptUser.ToString());
			
			base.ToXmlContent (xw);
			
			xw.WriteStartElement("prompt");
			xw.WriteCData(myPrompt);
			xw.WriteEndElement();
		}

		public override void FromXml(System.Xml.XmlNode xml)
		{
			base.FromXml (xml);
			XmlAttribute	a	= xml.Attributes["prompt"];
			XmlNode			n	= xml.SelectSingleNode("prompt");
			
			// Both fields are reset first, so a node without the prompt attribute reads as not
			// prompting with empty text, whatever the object held before.
			mPromptUser		= false;
			myPrompt		= "";
			
			if (a != null)
			{
				// Convert.ToBoolean accepts "true" or "false" in any letter case and throws
				// FormatException on any other text.
				mPromptUser = Convert.ToBoolean(a.Value.ToString());
				
				if(mPromptUser)
				{
					if (n == null)
						throw new Brareza.NS.Exceptions.BrireRenException("Prompt missing from promptableParameter with prompt set to true.");
					
					myPrompt = n.InnerText;
				}
			}
			
			
		}
		#endregion
	}
}
