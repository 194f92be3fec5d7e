using System;
using System.Collections;
using System.Collections.Specialized;
using System.Web;
using System.Web.UI.WebControls;

namespace Brareza.AssetContractCommon.Controls
{
	/// <summary>
	///		Panel that publishes a string dictionary to the page as a client-side name/value collection.
	/// </summary>
	public class JvsDictionary : Panel
	{
		private StringDictionary m_Dictionary;
		private string m_JvsVariableName;


		public JvsDictionary()
		{
		}


		public JvsDictionary(StringDictionary inputDictionary) : this()
		{
			m_Dictionary = inputDictionary;
		}


		public string JvsVariableName
		{
			get { return m_JvsVariableName; }
			set { m_JvsVariableName = value; }
		}


		public StringDictionary Dictionary
		{
			get { return m_Dictionary; }
			set { m_Dictionary = value; }
		}


		/// <summary>
		/// Emits a script that builds a client-side NameValueCollection from the dictionary.
		/// Nothing is emitted for a null or empty dictionary.
		/// </summary>
		protected override void CreateChildControls()
		{
			if( m_Dictionary != null && m_Dictionary.Count > 0 )
			{
				// Fall back to the client id when no variable name was given
				m_JvsVariableName = m_JvsVariableName ?? ClientID;

				if( !Page.IsClientScriptBlockRegistered(m_JvsVariableName) )
				{
					string setValueCalls = String.Empty;
					foreach( DictionaryEntry entry in m_Dictionary )
					{
						// Keys and values are JavaScript-escaped before they
						// are placed in double-quoted script strings.
						setValueCalls += String.Format( "{0}.SetValue(\"{1}\", \"{2}\");\r\n",
							m_JvsVariableName,
							HttpUtility.JavaScriptStringEncode(entry.Key.ToString()),
							HttpUtility.JavaScriptStringEncode(entry.Value.ToString()) );
					}

					if( setValueCalls != String.Empty )
					{
						Page.RegisterClientScriptBlock( m_JvsVariableName,
							String.Format( "\r\n<script language=\"javascript\" src=\"/Brareza/AssetContractCommon/Include/Collection.js\"></script>\r\n<script language=\"javascript\">\r\nvar {0} = new NameValueCollection();\r\n{1}\r\n</script>",
								m_JvsVariableName, setValueCalls ) );
					}
				}
			}

			ChildControlsCreated = true;
		}
	}
}
