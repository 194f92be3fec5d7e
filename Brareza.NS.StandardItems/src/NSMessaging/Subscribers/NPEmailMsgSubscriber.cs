/*
 * Sends notification results as HTML email. The configuration is the to, from, cc, subject and
 * body, plus whether to send one mail per result row. It round-trips through ConfigurationXml,
 * which writes an emailPolicyAction document and reads either that layout or one with capitalized
 * element names. The subject and body may hold a reference key, in which case the getters return
 * localized text stored under the item Guid, and OnSave stores edited literal text under those
 * keys. OnNPMessage falls back to the admin address, expands macros for each row, can swap
 * %Results% for an HTML table of the first result table, and sends each mail over SMTP.
 */
using System;
using System.Xml;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Text;
using System.Drawing.Design;
using System.Net.Mail;

using Brareza.NS;
using Brareza.NS.Logging;
using Brareza.NS.Messaging;
using Brareza.NS.Exceptions;
using Brareza.NS.Utilities;
using Brareza.NS.ItemManagement;
using System.Runtime.InteropServices;
using Brareza.NS.StandardItems.Policies;
using Brareza.NS.StandardItems.Messaging;
using Brareza.NS.Configuration;
using Brareza.NS.Installation;

namespace Brareza.NS.StandardItems.NSMessaging.Subscribers
{
	[Guid("A0C42A97-67E9-4e30-B392-7076999DFD2D")]
	public class NPEmailMsgSubscriber:NPMessageSubscriber
	{
        /// <summary>
        /// When the subject or message equals one of these keys, ignoring case, the getters return
        /// the localized string stored under the key instead.
        /// </summary>
        static public readonly string SUBJECTREF = "item.emailsubject";
        static public readonly string MESSAGEREF = "item.emailmessage";

		private bool m_bEachRow;

		#region Configuration item members
        private string m_toAddress;
		public string ToAddress { 
			get{ return m_toAddress; }
			set { m_toAddress = value; }
		}
		private string m_fromAddress;
		public string FromAddress	{
			get{ return m_fromAddress; }
			set { m_fromAddress = value; }
		}
        private string m_ccAddress;
        public string CcAddress
	    {
            get { return m_ccAddress; }
            set { m_ccAddress = value; }
        }

        private string m_subject;
        public string SubjectLine
        {
            get
            {
                // A subject of "Item.EmailSubject" matches the key ignoring case and returns the
                // stored string for this Guid; any other text comes back as is.
                if (string.Compare(m_subject,SUBJECTREF,true) == 0)
                    return StringManager.GetString(this.Guid, SUBJECTREF);
                else
                    return m_subject;
            }

            set { m_subject = value; }
        }

        private string m_message;
        public string MessageBody
        {
            get
            {
                if (string.Compare(m_message,MESSAGEREF,true) == 0)
                    return StringManager.GetString(this.Guid, MESSAGEREF);
                else
                    return m_message;
            }
            set { m_message = value; }
        }

        // retain to optionally send one email for each result (if supported by the Subscriber)
        // (false is default, meaning just 1 email will be sent)
        public bool EachRow	
        {
            get { return m_bEachRow; }
            set { m_bEachRow = value; }
        }
		#endregion

        /// <summary>
        /// Created on first use and kept for later lookups of error text and HTML templates.
        /// </summary>
        private BrarezaResourceManager m_resMgr=(BrarezaResourceManager)null;
        private BrarezaResourceManager NPStringsResMgr
        {
            get{
                if (null == m_resMgr)
                    m_resMgr = new BrarezaResourceManager(typeof(NPMessageStrings));
                return m_resMgr;
            }
        }

        protected override void OnSave(bool bExistingItem)
        {
            // check ref
            if (string.Compare(m_subject,SUBJECTREF,true) != 0)
            {
                // Only literal text is written, never the key itself. The old string is deleted
                // first, and then the current text is stored under the key with the invariant
                // culture.
                StringManager.DeleteString(Guid,SUBJECTREF);
                StringManager.SetString(Guid,SUBJECTREF,System.Globalization.CultureInfo.InvariantCulture,m_subject);
            }
            
            if (string.Compare(m_message,MESSAGEREF,true) != 0)
            {
                StringManager.DeleteString(Guid,MESSAGEREF);
                // When the body is literal, the old message string is always deleted. A body
                // longer than 1024 characters is not stored again, so the key is then left with no
                // string.
                if (m_message.Length <= 1024)
                {
                    StringManager.SetString(Guid,MESSAGEREF,System.Globalization.CultureInfo.InvariantCulture,m_message);
                }
            }
            
            // Base save runs after the strings are written.
            base.OnSave(bExistingItem);
        }

        public override string ConfigurationXml
		{
			get
			{
				 
				// Each value is written as CDATA so addresses and HTML keep their raw text, and
				// eachRow becomes a "true" or "false" attribute on the root.
				System.IO.StringWriter sw = null;
				XmlTextWriter xmlw = null;
				sw = new System.IO.StringWriter();
				xmlw = new XmlTextWriter(sw);
				xmlw.Formatting = Formatting.Indented;
				xmlw.WriteStartElement("emailPolicyAction");
				xmlw.WriteAttributeString("eachRow",(m_bEachRow)?("true"):("false"));

				xmlw.WriteStartElement("to");
				xmlw.WriteCData(m_toAddress);
				xmlw.WriteEndElement();

				xmlw.WriteStartElement("from");
				xmlw.WriteCData(m_fromAddress);
				xmlw.WriteEndElement();

				xmlw.WriteStartElement("cc");
				xmlw.WriteCData(m_ccAddress);
				xmlw.WriteEndElement();

				xmlw.WriteStartElement("subject");
				xmlw.WriteCData(m_subject);
				xmlw.WriteEndElement();

				xmlw.WriteStartElement("message");
				xmlw.WriteCData(m_message);
				xmlw.WriteEndElement();

				xmlw.WriteEndElement();
				return sw.ToString();
			}
			set
			{
                XmlDocument xmld = new XmlDocument();
                // LoadXml throws on malformed input before any field is assigned, so the earlier
                // configuration stays in place.
                xmld.LoadXml(value);

                // A case-sensitive check on the root name picks the layout. Any other root is read
                // with capitalized child names, and EachRow is read as an element rather than an
                // attribute.
                if (string.Compare(xmld.DocumentElement.Name,"emailPolicyAction") == 0)
                {
                    m_bEachRow = StringUtils.IsTrueText(XmlUtils.GetXmlNodeText(xmld.DocumentElement , "@eachRow"));
                    // To and From are trimmed, while Cc, Subject and Message keep any surrounding
                    // whitespace.
                    m_toAddress = XmlUtils.GetXmlNodeText(xmld.DocumentElement,"to").Trim();
                    m_fromAddress = XmlUtils.GetXmlNodeText(xmld.DocumentElement,"from").Trim();
                    m_ccAddress = XmlUtils.GetXmlNodeText(xmld.DocumentElement,"cc");
                    m_subject = XmlUtils.GetXmlNodeText(xmld.DocumentElement,"subject");
                    m_message = XmlUtils.GetXmlNodeText(xmld.DocumentElement,"message");
                }
                else
                {
                    m_bEachRow = StringUtils.IsTrueText(XmlUtils.GetXmlNodeText(xmld.DocumentElement, "EachRow"));
                    m_toAddress = XmlUtils.GetXmlNodeText(xmld.DocumentElement, "To").Trim();
                    m_fromAddress = XmlUtils.GetXmlNodeText(xmld.DocumentElement, "From").Trim();
                    m_ccAddress = XmlUtils.GetXmlNodeText(xmld.DocumentElement, "Cc");
                    m_subject = XmlUtils.GetXmlNodeText(xmld.DocumentElement, "Subject");
                    m_message = XmlUtils.GetXmlNodeText(xmld.DocumentElement, "Message");
                }
			}
		}

        public override void CheckMandatory()
        {
            // Disabled items skip the check. An enabled item with no To address passes only if the
            // AdminEmail setting is non-empty; otherwise it throws the localized errNoTo text.
            if (!Enabled)
                return;

            if (m_toAddress.Length <= 0)
            {
                string AdminEmail = Core.Settings["AdminEmail"] as string;
                if (null == AdminEmail || AdminEmail.Length <= 0)
                    throw new BrireRenException(NPStringsResMgr.GetString("errNoTo"));
            }
        }

		/// <summary>
		/// Sends the email for one notification message. Any failure is wrapped in an BrireRenException
		/// that names this type.
		/// </summary>
		protected override void OnNPMessage(NotificationPolicy np,NPMessage msg)
		{
			DataSet ds = msg.ResultsData;
			DataRow dr = null;
			
			// Number of mails to send. It starts at 1 so that a message with no results still
			// sends one mail.
			int iRepeatCount = 1;
			try
			{
				string toAddress = m_toAddress;
				string fromAddress = m_fromAddress;
				string ccAddress = m_ccAddress;
				string subject = this.SubjectLine;
				// CRLF is replaced before bare LF, so each Windows line break becomes one <br>
				// rather than a stray CR followed by <br>.
				string msgBody = this.MessageBody.Replace("\r\n","<br>");
                msgBody = msgBody.Replace("\n","<br>");

                // note that if Config email does not have an address, check admin email
                if (m_toAddress.Length <= 0)
                {
                    toAddress = Core.Settings["AdminEmail"] as string;
                    // When there is no admin address either, a warning is logged and the method
                    // returns without sending anything or throwing.
                    if (null == toAddress || 0 == toAddress.Length)
                    {
                        EventLog.ReportWarning(string.Format("{0}. \r\nThe NPEmailMsgSubscriber '{1}' ({2}) is unable to deliver the NP email as there is either no 'To Address' set or the Administrator's email has not been set (under the Configuration tab)", NPStringsResMgr.GetString("errNoTo"), (this.Name != null) ? this.Name : string.Empty, this.Guid));
                        return;
                    }
                }

                // Uses the first table's row count, with a minimum of 1: 5 rows gives 5 and 0 rows
                // gives 1. With no tables at all, ds is cleared so the later steps skip the
                // results.
                if (ds.Tables.Count > 0) iRepeatCount = Math.Max(1,ds.Tables[0].Rows.Count);
                else ds = null;

                // Without EachRow only one mail is sent, whatever the row count.
                if (!m_bEachRow) iRepeatCount = 1;

                for (int iLoop = 0; iLoop < iRepeatCount; iLoop++)
				{
					dr = null;
                    // dr stays null in the single pass over an empty table, so the macros are
                    // replaced without row data.
                    if (ds != null && iLoop < ds.Tables[0].Rows.Count) dr = ds.Tables[0].Rows[iLoop];

					// swap out macros (inside the msgBody)
					string replacedToAddress = np.ReplaceActionParameters(toAddress,msg,dr);
					string replacedFromAddress = np.ReplaceActionParameters(fromAddress,msg,dr);
					string replacedCcAddress = np.ReplaceActionParameters(ccAddress,msg,dr);
					string replacedSubject = np.ReplaceActionParameters(subject,msg,dr);
					string replacedMsgBody = np.ReplaceActionParameters(msgBody,msg,dr);
										                    

					// replace %Results%
					if ((ds != null && ds.Tables[0].Rows.Count > 0) && (replacedMsgBody.IndexOf("%Results%") >= 0))
					{
						// Reached only when there is at least one row and the expanded body
						// contains %Results%; otherwise the token is left in the text.
						StringBuilder sb = new StringBuilder();
						int iColumnCount = ds.Tables[0].Columns.Count;
						// build up the table in html
						string rowTemplate = NPStringsResMgr.GetString("htmlEmailResultsTableRowTemplate");
						// The row template is filled with a class attribute and the cell markup,
						// and the cell template with an attribute and the cell text.
						string cellTemplate = NPStringsResMgr.GetString("htmlEmailResultsTableCellTemplate");
						sb.AppendFormat(NPStringsResMgr.GetString("htmlEmailResultsTableHeaderTemplate"),"style='font:8pt'");

						StringBuilder cells = new StringBuilder();
						// The header row lists the column names using the RowHeader class.
						for (int i = 0; i < iColumnCount; i++)
                            cells.AppendFormat(cellTemplate, "class=\"RowHeader\"", ds.Tables[0].Columns[i].ColumnName); 
						sb.AppendFormat(rowTemplate, "", cells.ToString());
						
						// each row
                        if (iLoop == 0 && !m_bEachRow)
                        {
                            // In single-mail mode every row goes into the one table, switching
                            // between light and dark row classes.
                            bool isOddRow = true;
                            foreach (DataRow row in ds.Tables[0].Rows)
                            {
                                cells = new StringBuilder();
                                for (int i = 0; i < iColumnCount; i++)
                                    cells.AppendFormat(cellTemplate, "", row[i].ToString());
                                sb.AppendFormat(rowTemplate, isOddRow ? "class='RowAltLight'" : "class='RowAltDark'", cells.ToString());
                                isOddRow = !isOddRow;

                                // if the query's results are too long, stop after about 100000 characters
                                if (sb.Length > 100000)
                                {
                                    // The overflow row gets the column count and the localized
                                    // "more" label, and no further rows are added after it.
                                    sb.AppendFormat(NPStringsResMgr.GetString("htmlEmailResultsTableOverflowTemplate"), iColumnCount, "", NPStringsResMgr.GetString("txtMoreLabel"));
                                    break;
                                }

                            }
                        }
                        else if (m_bEachRow && dr != null)
                        {
                            // In per-row mode only the current row goes under the header, so each
                            // mail carries its own row.
                            bool isOddRow = true;
                            DataRow row = dr;
                            cells = new StringBuilder();
                            for (int i = 0; i < iColumnCount; i++)
                                cells.AppendFormat(cellTemplate, "", row[i].ToString());
                            sb.AppendFormat(rowTemplate, isOddRow ? "class='RowAltLight'" : "class='RowAltDark'", cells.ToString());
                            isOddRow = !isOddRow;

                            // if the query's results are too long, stop after about 100000 characters
                            if (sb.Length > 100000)
                            {
                                sb.AppendFormat(NPStringsResMgr.GetString("htmlEmailResultsTableOverflowTemplate"), iColumnCount, "", NPStringsResMgr.GetString("txtMoreLabel"));
                                break;
                            }
                        }
						// The footer closes the table whether or not the overflow row was added.
						sb.AppendFormat(NPStringsResMgr.GetString("htmlEmailResultsTableFooterTemplate"),"");
						// only replace once (if more results - they are all in the one msg)
						if (iLoop == 0 || m_bEachRow)
						{
							replacedMsgBody = replacedMsgBody.Replace("%Results%",sb.ToString());
						}                        
					}
				
					// Sending SMTP Email
					MailStdScripting emailMan = new MailStdScripting();
					// An empty From address after macro expansion falls back to the from address
					// in the SMTP settings.
					if (null == replacedFromAddress || replacedFromAddress.Length == 0)
					{
						// default notification server equivalent 
                        SMTPSettings smtpSettings = new SMTPSettings();
                        replacedFromAddress = smtpSettings.SMTPFromAddress;
					}
                    // The body is wrapped as an HTML document just before sending, after every
                    // replacement is done.
                    replacedMsgBody = "<html><body>" + replacedMsgBody + "</body></html>";
                    emailMan.SendSMTP(replacedFromAddress
											, replacedToAddress
											, replacedSubject
											, replacedMsgBody
                                            , 0
                                            , replacedCcAddress);
				}
			}
            catch(Exception ex)
            {
                // Mails already sent in earlier passes stay sent, and the remaining rows are not
                // attempted.
                throw new BrireRenException(string.Format(NPStringsResMgr.GetString("errPolicyActionFailed"),GetType().ToString(),ex.Message),ex);
            }
			return;
		}
    }
}
