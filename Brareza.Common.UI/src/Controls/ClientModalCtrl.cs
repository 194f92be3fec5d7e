using System;
using System.Text;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Resources;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Windows.Forms;

namespace Brareza.Common.UI.Controls
{
	/// <summary>
	/// ClientModalCtrl for providing a simple interface to the ShowModalDailog() client side function.
	/// </summary>
	[Guid("548C462B-2515-4c78-9770-CDCD25A471F2")]
	public class ClientModalCtrl : WebControl, INamingContainer
	{
		/// <summary>
		/// Specifies the page URL that will be opened in the modal dialog.
		/// </summary>
		[
		Category("Behaviour"),
        DefaultValue(""),
        Bindable(true),
		]
		public string				ModalUrl
		{
			get { return myModalUrl; }
			set { myModalUrl = value;}
		}
		private string myModalUrl;

        private HtmlInputHidden returnValue;
        private HtmlInputHidden parameters;
		
		/// <summary>
		/// descendent controls generation process
		/// </summary>
		protected override void CreateChildControls()
		{
			this.Controls.Clear();
			base.CreateChildControls();

			returnValue = new HtmlInputHidden();
			Controls.Add(returnValue);
			returnValue.ID = "returnValue";
			
			parameters = new HtmlInputHidden();
			Controls.Add(parameters);
			parameters.ID = "parameters";			

            string script =
                @"
						<script language=""javascript"">
							function OpenModal(url, paramsId, returnId)
							{{
								if (!paramsId) paramsId = ""{0}"";
								if (!returnId) returnId = ""{1}"";
								if (url=="""") 
								{{
									alert(""OpenModal missing target"");
								}}
								else
								{{
									try {{resizeControls();}} catch(e) {{}}

									var sTask; 
									var sParams;
									sParams = document.getElementById(paramsId).value;

									sTask = showModalDialog(url, sParams, 
												""dialogHeight:555px;dialogWidth:500px;resizable:no;scroll:no;help:no;"");

									document.getElementById(returnId).value = sTask;

									if (typeof ModalOnClick == ""function"") ModalOnClick(url, sTask);
								}}
							}}
						</script>";
			
			StringBuilder scriptBuilder = new StringBuilder();
			scriptBuilder.AppendFormat(script, parameters.ClientID, returnValue.ClientID);
			
			// Register OpenModal 
			Page.ClientScript.RegisterClientScriptBlock(typeof(Brareza.Common.UI.Controls.ClientModalCtrl), "OpenModal", scriptBuilder.ToString());
			
			ChildControlsCreated = true;
		}

        protected override void Render(HtmlTextWriter output)
        {
            EnsureChildControls();

            if (parameters != null)
            {
                parameters.RenderControl(output);
            }

            if (returnValue != null)
            {
                returnValue.RenderControl(output);
            }
        }

        /// <summary>
        /// Gets the text to populate the client side onclick event of the button that activates the modal dialog.
        /// </summary>
        /// <returns>The javascript code to execute.</returns>
        public virtual string GetOnClickString()
        {
            this.EnsureChildControls();
            return String.Format("OpenModal('{0}', '{1}', '{2}');", this.ModalUrl, parameters.ClientID, returnValue.ClientID);
        }
	}
}
