/*
 * Dialog page for creating a new shared schedule or editing an existing one. A nonempty
 * SharedScheduleGuid in the request switches it to edit mode, and on the first request the stored
 * schedule XML, name and description are loaded into the controls. When OK is clicked, the
 * client-side onOk() runs first and copies the schedule control's XML, with angle brackets
 * encoded, into a hidden field. The postback then reaches ButtonOK_Click, which validates the
 * input and re-serializes the control's XML through a Brareza.Common.Scheduling.Schedule. It saves
 * the result into a new or loaded Brareza.NS.Scheduling.Schedule and registers a script that
 * closes the dialog with the saved guid.
 */
using Brareza.Common.Scheduling;
using Brareza.NS;
using Brareza.NS.ItemManagement;
using Brareza.NS.Scheduling;
using Brareza.NS.UI;
using Brareza.TaskManagement;
using Brareza.TaskManagement.UI.Controls;
using Brareza.WebControls;
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Xml;
using Resources = Brareza.TaskManagement.Resources;
using Brareza.Common;

namespace Brareza.TaskManagement.Web
{
	public class CreateNewSchedule : BrarezaPage
	{	
		#region properties
		protected System.Web.UI.HtmlControls.HtmlForm form1;
		protected Brareza.DotNetLib.UI.WebControls.SectionLayoutControl m_createNewLayout;
		protected Brareza.WebControls.DialogTitleControl m_dialogBanner;
		protected Brareza.WebControls.StatusPanelControl m_statusPanel;
		protected System.Web.UI.WebControls.Label lblScheduleName;
		protected System.Web.UI.WebControls.TextBox txtScheduleName;
		protected System.Web.UI.WebControls.Label lblScheduleDescription;
		protected System.Web.UI.WebControls.TextBox txtScheduleDescription;
		protected Brareza.WebControls.PolicyScheduleControl policySchedule;
		protected HiddenField hiddenScheduleXml = new HiddenField();

		protected DialogBannerBottomControl m_okCancel;
        protected TaskManagementPersonalizationControl m_basePersonalization;

		/// <summary>
		/// Read through the Request indexer, so the value may come from the query string, form,
		/// cookies or server variables. A missing or empty value gives Guid.Empty, while a value
		/// that is not a guid makes the Guid constructor throw FormatException.
		/// </summary>
		private Guid SharedScheduleGuid
		{
			get 
			{
				string sharedScheduleGuid = Request["SharedScheduleGuid"];
				if(string.IsNullOrEmpty(sharedScheduleGuid))
				{
					return Guid.Empty;
				}
				else
				{
					return new Guid(sharedScheduleGuid);
				}
                
			}
		}

		/// <summary>
		/// Controls both the prefill in Page_Load and whether ButtonOK_Click creates a new item or
		/// loads the existing one for writing.
		/// </summary>
		private bool IsEdit
		{
			get { return SharedScheduleGuid != Guid.Empty; }
		}

		#endregion
	
		#region Methods
        /// <summary>
        /// The OK button runs onOk() on the client before posting back to ButtonOK_Click. Cancel
        /// never reaches the server handler and instead returns the result of
        /// tmCommonCloseDialogWindow, called with an XML-escaped canceled dialog result.
        /// </summary>
        protected override void CreateChildControls()
        {
            base.CreateChildControls();
            m_okCancel.ConfirmationControl.ButtonOK.Click += new EventHandler(ButtonOK_Click);
            m_okCancel.ConfirmationControl.ButtonOK.ClientSideOnClick = "onOk();";
            m_okCancel.ConfirmationControl.ButtonCancel.ClientSideOnClick = "return tmCommonCloseDialogWindow('" + Escaping.Escape("<dialog result=\"canceled\"/>", EscapeFor.Xml) + "');";            
            WriteScripts();            
        }

        /// <summary>
        /// The hidden field gets a fixed ID and is added before base.OnInit. This way it exists
        /// early in the page lifecycle and takes part in post data processing, so its value can be
        /// read on postback.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            hiddenScheduleXml.ID = "hiddenScheduleXml";
            this.form1.Controls.Add(hiddenScheduleXml);

            base.OnInit(e);

        }

        /// <summary>
        /// The schedule control is configured again on every request, but the stored values are
        /// copied in only on the first request.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            // Show only the relevant schedule types
            this.policySchedule.ShowScheduleWindowMenuOption = true;
            this.policySchedule.ShowComputerStartupMenuOption = false;
            this.policySchedule.ShowUserLoginMenuOption = false;

            // Remove space for the timezone box
            this.policySchedule.ShowTimeZoneSelector = false;

            // Change some text
            this.policySchedule.InternalRepeatText = Resources.GetString("scheduleWindowRepeat");

            // Disable Advanced button
            policySchedule.ShowAdvancedButton = false;
            // Because the time zone selector is hidden, times are interpreted as console local
            // time.
            policySchedule.TimeZoneSetting = TimeZoneSetting.UseConsoleLocalTime;
            this.policySchedule.ClientSideOnOkClick = "onOk();";

            // Skipping postbacks keeps the stored values from overwriting what the user has just
            // entered.
            if (this.SharedScheduleGuid != Guid.Empty && !this.Page.IsPostBack)
            {
                Brareza.NS.Scheduling.Schedule existingSharedSchedule = new Brareza.NS.Scheduling.Schedule();
                existingSharedSchedule.Load(this.SharedScheduleGuid);

                XmlDocument doc = new XmlDocument();
                // LoadXml throws if the stored ScheduleXml is not well-formed XML.
                doc.LoadXml(existingSharedSchedule.ScheduleXml);
                policySchedule.InputXml = doc;
                this.txtScheduleName.Text = existingSharedSchedule.Name;
                this.txtScheduleDescription.Text = existingSharedSchedule.Description;
            }

            // The banner shows the same createNewShared text in both create and edit modes.
            this.m_dialogBanner.Text = Resources.GetString("createNewShared");
            this.lblScheduleName.Text = Resources.GetString("scheduleName");
            this.lblScheduleDescription.Text = Resources.GetString("scheduleDescription");
            NoCache();
        }

        /// <summary>
        /// Builds onOk(), which stores the schedule control's toXml() output in the hidden field
        /// with every &lt; and &gt; replaced by an entity, so no raw markup is posted. It is
        /// registered as a startup script under a fixed key, so it is emitted only once per page.
        /// </summary>
        private void WriteScripts()
        {
            StringWriter sw = new StringWriter();
            sw.WriteLine("<script type='text/javascript'>");

            sw.WriteLine("function onOk()");
            sw.WriteLine("{");
            sw.WriteLine("document.getElementById('{0}').value = {1}.toXml().replace(/</g, '&lt;').replace(/>/g, '&gt;');", this.hiddenScheduleXml.ClientID, this.policySchedule.ClientID);
            sw.WriteLine("{0}.toXml().replace(/</g, '&lt;').replace(/>/g, '&gt;');", this.policySchedule.ClientID);
            sw.WriteLine("}	");
            sw.WriteLine("</script>");

            Page.ClientScript.RegisterStartupScript(typeof(string), "policyScheduleScripts", sw.ToString());
        }

        /// <summary>
        /// Replaces every character returned by Path.GetInvalidFileNameChars with an underscore,
        /// using those characters as a regex character class. For example, "Daily/Weekly" becomes
        /// "Daily_Weekly".
        /// </summary>
        private string EscapeFilesystemChar(string strPath)
        {
            string invalidPathChars = new string(Path.GetInvalidFileNameChars());
            invalidPathChars = "[" + invalidPathChars + "]";
            return Regex.Replace(strPath, invalidPathChars, "_");
        }

        #endregion
        #region Events
        /// <summary>
        /// Steps run in order: clear old messages, read the control's XML, check the name, then
        /// check the schedule content. Each failed check adds an error message and returns before
        /// anything is saved.
        /// </summary>
        private void ButtonOK_Click(object sender, EventArgs e)
        {
            Brareza.Common.Scheduling.Schedule schedule = new Brareza.Common.Scheduling.Schedule();
            m_statusPanel.RemoveAllMessages();
            // The first child of the control's XML is treated as the schedule element, and an
            // empty InnerXml means no schedule was defined.
            XmlElement res = (XmlElement)policySchedule.ToXml().FirstChild;
            // Only an exactly empty name is rejected, so a name made only of spaces passes.
            if (this.txtScheduleName.Text == string.Empty)
            {
                m_statusPanel.AddMessage(Resources.GetString("newSharedName"), StatusType.Error);
                return;
            }
            if (res.InnerXml == string.Empty)
            {
                m_statusPanel.AddMessage(Resources.GetString("newSharedAddSchedule"), StatusType.Error);
                return;
            }

            // The control's XML is parsed and rewritten in Serialization format. This string is
            // what Page_Load later reads back with LoadXml.
            schedule.FromXml(res);

            StringWriter sw = new StringWriter();
            XmlTextWriter writer = new XmlTextWriter(sw);
            schedule.ToXml(writer, Brareza.Common.Scheduling.Schedule.XmlFormat.Serialization);
            // The writer is flushed before sw is read, so the StringWriter holds the complete XML.
            writer.Flush();
            writer.Close();

            // In edit mode this new instance is replaced by the loaded item.
            Brareza.NS.Scheduling.Schedule sharedSchedule = new Brareza.NS.Scheduling.Schedule();

            if (!IsEdit)
            {
                sharedSchedule.Create(Brareza.TaskManagement.Constants.Guids.Product);
            }
            else
            {
                // The item is loaded as writeable so that Save can store the changes.
                sharedSchedule = (Brareza.NS.Scheduling.Schedule)Brareza.NS.ItemManagement.Item.GetItem(SharedScheduleGuid, Brareza.NS.ItemManagement.ItemLoadFlags.Writeable);                
            }


            sharedSchedule.ScheduleXml = sw.ToString();
            // The stored name has invalid file-name characters replaced, so it can differ from
            // what was typed.
            sharedSchedule.Name = EscapeFilesystemChar(this.txtScheduleName.Text);
            sharedSchedule.Description = this.txtScheduleDescription.Text;
            sharedSchedule.Enabled = true;

            sharedSchedule.Save();
            // Registered after Save, so the guid passed to the opener is that of the stored item.
            Page.ClientScript.RegisterStartupScript(GetType(), "tmCommonCloseDialogWindow", "<script type=\"text/javascript\">tmCommonCloseDialogWindow('" + sharedSchedule.Guid +"');</script>");
        }

		#endregion
    }
}
