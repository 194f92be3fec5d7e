using ComponentArt.Web.UI;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Brareza.TaskManagement.UI.CA
{
	/// <summary>
	/// Grid server template that renders the template text as a literal, with each
	/// placeholder {n} replaced by the value of the n-th named field of the current data item.
	/// </summary>
	public class UseableDataGridServerTemplate : ITemplate
	{
		protected string m_text = string.Empty;
		protected List<string> m_dataItemList = new List<string>();

		/// <summary>
		/// Template text for example ID is {0} and EXE is {1}
		/// </summary>
		public string Text { get { return m_text; } set { m_text = value; } }

		/// <summary>
		/// DataItemList for example; DataItemList.Add("ID"); DataItemList.Add("EXE");
		/// </summary>
		public List<string> DataItemList { get { return m_dataItemList; } set { m_dataItemList = value; } }
		public UseableDataGridServerTemplate()
		{
		}

		/// <summary>
		/// Creates a template from its text and the data fields it shows
		/// </summary>
		/// <param name="text"> Template text for example ID is {0} and EXE is {1}</param> 
		/// <param name="dataEntries">for example "ID", "EXE"</param>
		public UseableDataGridServerTemplate(string text, params string[] dataEntries)
		{
			m_text = text;
			for (int i = 0; i < dataEntries.Length; i++)
			{
				m_dataItemList.Add(dataEntries[i]);
			}
		}

		public void InstantiateIn(Control container)
		{
			// Throws InvalidCastException if used outside a ComponentArt grid server template.
			GridServerTemplateContainer myTemplateContainer = (GridServerTemplateContainer)container;
			object[] args = new object[m_dataItemList.Count];

			// Field values are HTML-encoded; the template text itself is not, so markup in Text
			// renders as-is.
			for (int i = 0; i < m_dataItemList.Count; i++)
			{
				// A field whose value is null renders as an empty string.
				args[i] = HttpUtility.HtmlEncode(System.Convert.ToString(myTemplateContainer.DataItem[m_dataItemList[i]]));
			}

			Literal lit = new Literal();
			container.Controls.Add(lit);
			// Placeholder numbers must be below DataItemList.Count, otherwise string.Format throws
			// FormatException; e.g. two fields allow only {0} and {1}.
			lit.Text = string.Format(m_text, args);
		}
	}
}
