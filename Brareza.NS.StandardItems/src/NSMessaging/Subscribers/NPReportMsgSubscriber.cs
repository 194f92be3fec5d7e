/*
 * Handles notification-policy messages by running a configured report, saving its results and
 * optionally emailing a link to the saved report. Settings are read and written as XML through
 * ConfigurationXml. The setter accepts either a reportPolicyAction layout or an older layout that
 * uses different element names. The subject field may hold the literal reference
 * "item.emailsubject", in which case EmailSubject returns the string stored for this item; OnSave
 * stores any other subject under that key. CheckMandatory checks the report and address settings
 * before use. OnNPMessage can copy parameter values from the policy's query or report into the
 * target report before running it, and it rethrows any failure wrapped in a localized message.
 */
using System;
using System.Data;
using System.Xml;
using System.Runtime.InteropServices;

using System.IO;

using Brareza.NS;
using Brareza.NS.Utilities;
using Brareza.NS.Exceptions;
using Brareza.NS.Logging;
using Brareza.NS.ItemManagement;
using Brareza.NS.Configuration;
using Brareza.NS.Security;
using Brareza.NS.StandardItems.Policies;
using Brareza.NS.StandardItems.NSMessaging.Subscribers;
using Brareza.NS.StandardItems.Query;

namespace Brareza.NS.StandardItems.NSMessaging.Subscribers
{
    /// <summary>
    /// This class handles launching a Report for each matching message
    /// </summary>
    [Guid("63C7DD16-4AD9-41f6-982C-F40259D4C93A")]
    public class NPReportMsgSubscriber : NPMessageSubscriber
    {
        //--------------------------------------------------------------------------------------
        // Storage members
        //--------------------------------------------------------------------------------------
        private bool m_sendEmail;
        /// <summary>
        /// When true, OnNPMessage copies parameter values by name from the policy's source into the
        /// report. It has no property and is set only through ConfigurationXml.
        /// </summary>
        private bool m_substituteParams;
        /// <summary>
        /// May contain placeholders that are expanded per message by ReplaceActionParameters. When
        /// it is empty, the AdminEmail setting is used instead.
        /// </summary>
        private string m_emailAddress;
        /// <summary>
        /// Holds either literal subject text or the SUBJECTREF key; EmailSubject resolves the key.
        /// </summary>
        private string m_subject;
        /// <summary>
        /// Guid.Empty means no report is configured; both CheckMandatory and OnNPMessage reject it.
        /// </summary>
        private Guid m_reportGuid;

        //--------------------------------------------------------------------------------------
        // Properties
        //--------------------------------------------------------------------------------------

        public Guid ReportGuid
        {
            get { return this.m_reportGuid; }
            set { this.m_reportGuid = value; }
        }
        
        public bool SendEmail
        {
            get { return this.m_sendEmail; }
            set { this.m_sendEmail = value; }
        }
        
        public string EmailAddress
        {
            get { return this.m_emailAddress; }
            set { this.m_emailAddress = value; }
        }
        
        public string EmailSubject
        {
            get 
            { 
                // The comparison ignores case, so "Item.EmailSubject" also resolves through the
                // string store for this item's Guid.
                return (String.Compare(this.m_subject, SUBJECTREF , true) == 0) ? StringManager.GetString(Guid, SUBJECTREF) : this.m_subject;
            }
            set { this.m_subject = value; }
        }

		//--------------------------------------------------------------------------------------
		// Resource Management
		//--------------------------------------------------------------------------------------
		private BrarezaResourceManager NPStringsResMgr
		{
			get
			{
				// The resource manager is created on first use and reused after that.
				if (null == m_resMgr)
					m_resMgr = new BrarezaResourceManager(typeof(NPMessageStrings));
				return m_resMgr;
			}
		}
		private BrarezaResourceManager m_resMgr = null;
		//--------------------------------------------------------------------------------------
        #region Reserved Strings
        //--------------------------------------------------------------------------------------
        public static readonly string SUBJECTREF		= "item.emailsubject";
        //--------------------------------------------------------------------------------------
        #endregion
        //--------------------------------------------------------------------------------------

        protected override void OnSave(bool bExistingItem)
        {
            // A subject equal to the key itself is not stored. Any other text replaces the stored
            // entry under the invariant culture.
            if (String.Compare(this.m_subject, SUBJECTREF, true) != 0)
            {
                //--------------------------------------------------------------
                // Save the string resources
                StringManager.DeleteString(Guid, SUBJECTREF);
                // After this, the stored string and m_subject hold the same text, so EmailSubject
                // returns the same value either way.
                StringManager.SetString(Guid, SUBJECTREF, System.Globalization.CultureInfo.InvariantCulture, this.m_subject);
                //--------------------------------------------------------------
            }

            // The base save runs after the string store has been updated.
            base.OnSave(bExistingItem);
        }

        //--------------------------------------------------------------------------------------
        // Methods
        //--------------------------------------------------------------------------------------

        /// <summary>
        /// Saves the Xml nessessary to initialize this item according to it's current properties.
        /// Or initializes the current properties from the Xml for this item.
        /// </summary>
        public override string ConfigurationXml
        {
            // Produces one reportPolicyAction element with five child elements; booleans are
            // written as lowercase "true" or "false".
            get
            {
                StringWriter xmlStringWriter         = null;
                XmlTextWriter xmlBuilder             = null;
            
                //----------------------------------------------------------------------
                // Instantiate the string writer an xml text writer with settings
                //----------------------------------------------------------------------

                xmlStringWriter = new StringWriter();
            
                //----------------------------------------------------------------------
            
                xmlBuilder = new XmlTextWriter(xmlStringWriter);
                xmlBuilder.Formatting = Formatting.Indented;
            
                //----------------------------------------------------------------------
                // Serialize this item to xml
                //----------------------------------------------------------------------
            
                xmlBuilder.WriteStartElement("reportPolicyAction");

                // Guid.ToString() with no format gives the hyphenated form without braces.
                xmlBuilder.WriteElementString("reportGuid", m_reportGuid.ToString());
                xmlBuilder.WriteElementString("substituteParameters", ((m_substituteParams) ? "true" : "false"));
                xmlBuilder.WriteElementString("sendEmail", ((m_sendEmail) ? "true" : "false"));
                xmlBuilder.WriteElementString("to", m_emailAddress);
                xmlBuilder.WriteElementString("subject", m_subject);

                xmlBuilder.WriteEndElement();

                //----------------------------------------------------------------------

                return xmlStringWriter.ToString();
            }

            // LoadXml throws on malformed input. The root name is compared with case sensitivity,
            // so any other root name is read as the older layout.
            set
            {
                XmlDocument xmlDoc             = null;

                //----------------------------------------------------------------------
                // Instantiate the document
                //----------------------------------------------------------------------

                xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(value);

                //----------------------------------------------------------------------
                 
                if ((string.Compare(xmlDoc.DocumentElement.Name, "reportPolicyAction")) == 0)
                {
                    m_reportGuid = XmlUtils.GetXmlNodeGuid(xmlDoc.DocumentElement, "reportGuid");
                    // A missing sendEmail element counts as "false".
                    m_sendEmail = StringUtils.IsTrueText(XmlUtils.GetXmlNodeText(xmlDoc.DocumentElement, "sendEmail", "false"));
                    // Surrounding whitespace is trimmed so that an address of only spaces becomes
                    // empty and triggers the AdminEmail fallback.
                    m_emailAddress = XmlUtils.GetXmlNodeText(xmlDoc.DocumentElement, "to").Trim();
                    m_subject = XmlUtils.GetXmlNodeText(xmlDoc.DocumentElement, "subject");
                    // No default text is passed for substituteParameters, unlike sendEmail.
                    m_substituteParams = StringUtils.IsTrueText(XmlUtils.GetXmlNodeText(xmlDoc.DocumentElement, "substituteParameters"));
                }
                else
                {
                    //----------------------------------------------------------------------
                    // Support legacy items
                    //----------------------------------------------------------------------

					m_reportGuid = XmlUtils.GetXmlNodeGuid(xmlDoc.DocumentElement, "Report");
					// The older layout uses the element names Report, EmailEnabled, EmailAddress
					// and EmailSubject.
					m_sendEmail = StringUtils.IsTrueText(XmlUtils.GetXmlNodeText(xmlDoc.DocumentElement, "EmailEnabled", "false"));
					m_emailAddress = XmlUtils.GetXmlNodeText(xmlDoc.DocumentElement, "EmailAddress").Trim();
					m_subject = XmlUtils.GetXmlNodeText(xmlDoc.DocumentElement, "EmailSubject");
					// Parameter substitution is always off for the older layout.
					m_substituteParams = false;
                    //----------------------------------------------------------------------

                }
            }
        }

        /// <summary>
        /// Verifies that all mandatory properties have been set
        /// </summary>
        public override void CheckMandatory()
        {
            // A disabled subscriber is not validated at all.
            if (!this.Enabled)
                return;

            // The empty check comes first, so no item lookup is made for an unset guid.
            if ((Guid.Empty == this.ReportGuid) || (!Item.ItemExists(this.ReportGuid)))
                throw new BrireRenException(this.NPStringsResMgr.GetString("errNoReportGuid"));

            // An empty address is accepted only when AdminEmail is set, which mirrors the fallback
            // used when the email is sent.
            if (this.m_sendEmail && (this.m_emailAddress.Length <= 0))
            {
                string adminEmailAddress = (string)Core.Settings["AdminEmail"];
                if (adminEmailAddress == null || adminEmailAddress.Length <= 0)
                {
                    throw new BrireRenException(this.NPStringsResMgr.GetString("errNoTo"));
                }
            }
        }

        //--------------------------------------------------------------------------------------

        /// <summary>
        /// Handle a matching message
        /// </summary>
        /// <param name="np"></param>
        /// <param name="msg"></param>
        protected override void OnNPMessage(NotificationPolicy np, NPMessage msg)
        {
            Report report = null;
            string emailAddress;
            string emailSubject;

            // Every failure below, including the ones thrown on purpose, reaches the final catch
            // and is rethrown wrapped.
            try
            {
                //----------------------------------------------------------------------
                // Get the report
                //----------------------------------------------------------------------
                if (Guid.Empty == this.ReportGuid)
                    throw new BrireRenException("Unable to get the Report guid from the configuration Xml");
                
                // Only BrireRenException is rewrapped here; a guid naming an item that is not a Report
                // comes back as null and is turned into an error too.
                try
                {
                    // The as-cast yields null when the guid names an item that is not a Report.
                    report = Item.GetItem(this.ReportGuid) as Report;

                    if (null == report)
                        throw new BrireRenException("Unexpected null returned from the Item Manager");
                }
                catch(BrireRenException ex)
                {
                    throw new BrireRenException("Unable to retrieve the Report item from the Item Manager", ex);
                }

                //----------------------------------------------------------------------
                // If substituting parameters verify we have all the existing report arguments
                //----------------------------------------------------------------------
                if (this.m_substituteParams)
                {
                    // This stays null when no source report can be found, and then nothing is
                    // copied.
                    ParameterArray currentParameters = null;

                    //----------------------------------------------------------------------
                    // Get the report arguments for the the report that is assigned to the NP
                    //----------------------------------------------------------------------

                    if (np.SourceType == Brareza.NS.StandardItems.Policies.DataSource.Query)
                        currentParameters = np.Query.Parameters;
                    else 
                    {
                        // When the policy's report is the target report itself, nothing is fetched
                        // and no values are copied.
                        if (np.ReportGuid != this.ReportGuid)
                        {
                            Report npReport = Item.GetItem(np.ReportGuid) as Report;

                            // A guid that does not name a Report leaves the parameters unset.
                            if (null != npReport)
                                currentParameters = npReport.Queries.ActiveQuery.Parameters;
                        }
                    }

                    //----------------------------------------------------------------------
                    // Set the existing report arguments
                    //----------------------------------------------------------------------

                    if (currentParameters != null && currentParameters.Count > 0)
                    {
                        foreach (Parameter npParameter in currentParameters)
                        {
                            // Parameters are matched by name, and names the target report lacks
                            // are skipped. For example, if the source has Days and Site and the
                            // report has only Days, only Days is copied.
                            Parameter parameter = report.Queries.ActiveQuery.Parameters[npParameter.Name];

                            if (null == parameter)
                                continue;

                            // The copied values change the report's active query in memory before
                            // Run is called.
                            parameter.Value = npParameter.Value;
                        }
                    }
                    //----------------------------------------------------------------------
                }
                //----------------------------------------------------------------------

                //----------------------------------------------------------------------
                // Run the report
                //----------------------------------------------------------------------
                
                // Running the report will throw an exception if there is a problem, 
                // catch it and ignore as the report may have timed out, but still contain
                // rows.

                bool hasNoResults = false;

                try
                {
                    report.Run();
                }
                catch (Exception)
                {
                    // A failed run still sets the flag, so a saved report is created and the email
                    // is sent even when HaveResults is false.
                    hasNoResults = true;
                }

                //----------------------------------------------------------------------

                if ((report.HaveResults) || (hasNoResults))
                {
                    //----------------------------------------------------------------------
                    Guid savedReportGuid = report.CreateSavedReport(string.Format(this.NPStringsResMgr.GetString("ReportDescription"), np.Name, np.Guid.ToString("B")));
                    //----------------------------------------------------------------------

                    if (this.SendEmail)
                    {
                        //----------------------------------------------------------------------
                        // Get the email address and subject from the configuration
                        emailAddress = np.ReplaceActionParameters(this.EmailAddress, msg, null);
                        // Going through EmailSubject means the SUBJECTREF key is resolved before
                        // placeholders are replaced with values from the message.
                        emailSubject = np.ReplaceActionParameters(this.EmailSubject, msg, null);

                        // Abort if email address was not defined and no admin email address was configured.
                        if (emailAddress.Length <= 0)
                        {
                            // Falls back to the AdminEmail setting. If that is also missing, a
                            // warning is logged and the method returns; the saved report already
                            // exists at that point.
                            emailAddress = Core.Settings["AdminEmail"] as string;
                            if (emailAddress == null || emailAddress.Length <= 0)
                            {
                                EventLog.ReportWarning(
                                    string.Format(
									"{0}. \r\nThe NPReportMsgSubscriber '{1}' ({2}) is unable to deliver the NP email as there is either no 'To Address' set or the Administrator's email has not been set (under the Configuration tab)",
						NPStringsResMgr.GetString("errNoTo"),
                                        (this.Name != null ? this.Name : string.Empty), this.Guid));
                                return;
                            }
                        }

                        // The subject falls back first to the localized default and then to a
                        // fixed English text, so it is never empty.
                        if (emailSubject.Length <= 0)
                        {
                            string defaultSubject = NPStringsResMgr.GetString("defaultReportSubject");
                            emailSubject = (defaultSubject != null) ? defaultSubject : string.Empty;
                            if (!(emailSubject.Length > 0))
                                emailSubject = "Report generated by Notification Policy";
                        }
                        //----------------------------------------------------------------------

                        //create a url to the summary page for the saved report
                        Uri uri = new Uri(Server.BaseUrl);
                        UriBuilder url = new UriBuilder(uri.Scheme, 
                                                          uri.Host, 
                                                          uri.Port,
                                                          "/Brareza/NS/Admin/Reports/report_summary.aspx",
                                                          string.Format("?Guid={0}&SavedGuid={1}", report.Guid.ToString(), savedReportGuid.ToString()));
                                                         
                        string savedReportUrl = url.Uri.AbsoluteUri;

                        //----------------------------------------------------------------------

                        bool useTextReportLink = Core.Settings["UseTextReportLink"] != null && Utilities.StringUtils.IsTrueText(Core.Settings["UseTextReportLink"].ToString());

                        // Compose the body of the email notification
                        string body = string.Format(NPStringsResMgr.GetString("htmlReportPolicyActionEmailTemplate"),
                            NPStringsResMgr.GetString("txtBannerTitle"),
                            NPStringsResMgr.GetString("emailLowTitle"),
                            NPStringsResMgr.GetString("emailLowTextPart1"),
                            savedReportUrl,
                            NPStringsResMgr.GetString("emailLowTextPart2"),
                            NPStringsResMgr.GetString("Server"),
							Server.HostName,
                            NPStringsResMgr.GetString("Policy"),
                            np.Name,
                            NPStringsResMgr.GetString("Report"),
                            report.Name,
                            useTextReportLink ? "style=\"DISPLAY: block\"" : "style=\"DISPLAY: none\"");

                        //----------------------------------------------------------------------

                        //----------------------------------------------------------------------
                        // Determine the from address
                        //----------------------------------------------------------------------

						string emailFrom = string.Empty;

						    // Only null is rejected here, so an empty from-address setting passes
						    // this check.
						    if (Core.Settings["SMTPFromAddress"] != null) 
						    {
						        emailFrom = Core.Settings["SMTPFromAddress"].ToString();
						    } 
						    else 
						    {
						        // This is caught by the outer handler and wrapped a second time.
						        throw new BrireRenException("Error in performing automated email action. Unable to retrieve core setting 'SMTPFromAddress'. The value returned is empty. Please return to the Brareza Setup Wizard to identify the SMTP from address.");
						    }
                        
                        //----------------------------------------------------------------------

                        //----------------------------------------------------------------------
                        // Send the email
                        //----------------------------------------------------------------------

                        MailStdScripting msgSubscriber = new MailStdScripting();
                        msgSubscriber.SendSMTP(emailFrom, emailAddress, emailSubject, body, 0);
                        //----------------------------------------------------------------------


                        //----------------------------------------------------------------------
                    }
                }
            }
            catch (Exception e)
            {
                // The localized template receives the subscriber's type name and the inner
                // message, and the original exception is kept as the inner exception.
                throw new BrireRenException(string.Format(this.NPStringsResMgr.GetString("errPolicyActionFailed"), this.GetType().ToString(), e.Message), e);
            }
        }
        //--------------------------------------------------------------------------------------
    }
}
