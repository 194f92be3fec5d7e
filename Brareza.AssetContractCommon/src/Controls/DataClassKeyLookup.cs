using System;
using System.Collections.Generic;
using System.Text;
using System.Web;
using System.Web.UI;

namespace Brareza.AssetContractCommon.Controls
{
	/// <summary>
	/// Data class names to guids of the edited resource, handed to the page's client script.
	/// </summary>
	public class DataClassKeyLookup
	{
		private readonly Dictionary<string, Guid> m_dataClasses = new Dictionary<string, Guid>();

		public Guid this[string dataClassName]
		{
			get { return m_dataClasses[dataClassName]; }
			set { m_dataClasses[dataClassName] = value; }
		}

		public void RegisterScript(Page page, Guid resourceGuid, Guid resourceTypeGuid)
		{
			StringBuilder script = new StringBuilder();
			script.AppendFormat("var ECR_DataClassKeys = {{ resourceGuid: '{0}', resourceTypeGuid: '{1}', dataClasses: {{", resourceGuid, resourceTypeGuid);
			bool first = true;
			foreach (KeyValuePair<string, Guid> pair in m_dataClasses)
			{
				script.AppendFormat("{0}'{1}': '{2}'", first ? " " : ", ", HttpUtility.JavaScriptStringEncode(pair.Key), pair.Value);
				first = false;
			}
			script.Append(" } };");
			page.ClientScript.RegisterClientScriptBlock(typeof(DataClassKeyLookup), "ECR_DataClassKeys", script.ToString(), true);
		}
	}
}
