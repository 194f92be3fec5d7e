/*
 * Renders a hyperlink to a report page, choosing between two URL shapes by whether the report
 * resolves as the NS6 or the NS7 type. Render first builds the extra query arguments, then calls
 * GetReportLink(Guid, string), which looks up the report's item class by guid and sets
 * m_ReportType as a side effect. For the NS6 case, Render then replaces that link with one
 * carrying the control's drill-down flag. m_ReportType starts as NS6Report and keeps its value
 * when the lookup fails, so DrillDown, ReportLevel and the bool overloads of GetReportLink throw
 * only after a lookup has resolved the report as NS7.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.ComponentModel;
using System.Drawing.Design;
using System.Runtime.InteropServices;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web;
using Brareza.NS;
using Brareza.NS.ItemManagement;
using Brareza.NS.ItemManagement.DataAccessLayer;
using Brareza.NS.StandardItems.Query;
using Brareza.NS.Utilities;
using Brareza.NS.Exceptions;
using Brareza.Reporting;
using Brareza.AssetContractCommon;

namespace Brareza.AssetContractCommon.Controls
{
    [   
		DefaultProperty("Text"),        
		ToolboxData("<{0}:LinkCtrl runat=server></{0}:LinkCtrl>"),		
	    Guid("3a313c9d-bb11-47fd-8c03-2f75de212c00")  ]
    
    /// <summary>
    /// Summary description for ReportLinkCtrl.
    /// </summary>
    
    public class ReportLinkCtrl : Brareza.NS.Controls.LinkCtrl
    {
        #region constructor
        public ReportLinkCtrl() : base()
        {
            // The default constructor leaves ReportGuid as the empty guid and only sets the
            // tooltip from the resource string.
            base.Title = resMgr.DRILLDOWN;
        }

        public ReportLinkCtrl(string InnerText, Guid ReportGuid) : base(InnerText)
        {
            m_ReportGuid = ReportGuid;
            base.Title = resMgr.DRILLDOWN;
        }
        public ReportLinkCtrl (string InnerText, Guid ReportGuid, string URLArgString) :this(InnerText, ReportGuid)
        {
            m_URLArgString = URLArgString;
        }
        public ReportLinkCtrl(string InnerText, Guid ReportGuid, string URLArgString,string sTarget) : this(InnerText, ReportGuid, URLArgString)
        {
            base.Target = sTarget;
        }
        /// <summary>
        /// sTitle replaces the resource-based title that the chained constructors set.
        /// </summary>
        public ReportLinkCtrl(string InnerText, Guid ReportGuid, string URLArgString,string sTarget,string sTitle) 
            : this(InnerText, ReportGuid, URLArgString, sTarget)
        {
            base.Title = sTitle;
        }
        #endregion

        #region properties

        [DefaultValue("0x0")]
		[Bindable(true)]
		[Category("Behaviour")]		
        public Guid ReportGuid
        {
            get { return m_ReportGuid; }
            set { m_ReportGuid = value; }
        }
        [Bindable(true)]
        [Category("Behaviour")]
        [DefaultValue("true")]
        public Boolean DrillDown
        {
            get
            {
                // m_ReportType is changed only inside GetReportLink(Guid, string), so this throws
                // only after that call has seen an NS7 item.
                if (m_ReportType != ReportType.NS6Report)
                {
                    throw new BrireRenInvalidOperationException("Not supported for NS 7.0 type report");
                }

                return m_DrillDown;
            }
            set 
            {
                if (m_ReportType != ReportType.NS6Report)
                {
                    throw new BrireRenInvalidOperationException("Not supported for NS 7.0 type report");
                }

                m_DrillDown = value; 
            }
        }
        [Bindable(true)]
        [Category("Behaviour")]
        [DefaultValue(int.MinValue)]
        public int ReportLevel
        {
            get
            {
                if (m_ReportType != ReportType.NS6Report)
                {
                    throw new BrireRenInvalidOperationException("Not supported for NS 7.0 type report");
                }

                return m_ReportLevel;
            }
            set
            {
                if (m_ReportType != ReportType.NS6Report)
                {
                    throw new BrireRenInvalidOperationException("Not supported for NS 7.0 type report");
                }
                m_ReportLevel = value;
            }
        }

        [Bindable(true)]
        [Category("Behaviour")]
        [DefaultValue("")]
        public string URLArgString
        {
            get
            {
                return m_URLArgString;
            }
            set
            {
                m_URLArgString = value;
            }
        }

        public enum ReportType
        {
            NS6Report = 0,
            NS7Report = 1
        }

        #endregion

        #region bind to ctrl
        protected override void Render(HtmlTextWriter output)
        {
            string urlArgStr = string.Empty;
            
            // Normalizes the arguments so they start with "&", because they are appended after an
            // existing query string. For example, "a=1" becomes "&a=1", and "&a=1" is kept as it
            // is.
            if (m_URLArgString!=null && m_URLArgString.Length>0)
           {
               if (m_URLArgString.StartsWith("&"))
                   urlArgStr = urlArgStr + m_URLArgString;
               else
                   urlArgStr = urlArgStr + "&" + m_URLArgString;
            }

            if (m_ReportType == ReportType.NS6Report && this.m_ReportLevel > 0)
            {
                urlArgStr = urlArgStr + "&level=" + this.m_ReportLevel.ToString();
            }



            // The call is needed even for NS6, because it sets m_ReportType. Its NS6 link always
            // carries isdrilldown=False, so the next line replaces it.
            HRef = this.GetReportLink(ReportGuid, urlArgStr);
            if (m_ReportType == ReportType.NS6Report)
                HRef = GetNS6ReportLink(ReportGuid, m_DrillDown, urlArgStr);

            base.Render(output);
        }

        /// <summary>
        /// Reading DrillDown and ReportLevel throws unless this control's type is NS6Report, so
        /// the clone copies their fields directly and works for a control resolved as NS7.
        /// </summary>
        public override object Clone()
        {
            ReportLinkCtrl ctrl = new ReportLinkCtrl();
            // base.Clone(ctrl) fills the given instance with the base state, and this class's
            // fields are copied after it. m_ReportType is not copied, so the clone starts as
            // NS6Report.
            ctrl = (ReportLinkCtrl)base.Clone(ctrl);
            ctrl.m_DrillDown = m_DrillDown;
            ctrl.ReportGuid = ReportGuid;
            ctrl.m_ReportLevel = m_ReportLevel;
            ctrl.URLArgString = URLArgString;
            return ctrl;
        }

        #endregion

        #region protected data members
        protected Guid m_ReportGuid;
        /// <summary>
        /// int.MinValue means "no level"; Render appends a level only when the value is greater
        /// than zero.
        /// </summary>
        protected int m_ReportLevel = int.MinValue;
        protected string m_URLArgString = "";
        protected Boolean m_DrillDown = true;
        #endregion

        #region link resMar
        protected class ReportLinkCtrlStrings : BrarezaResourceManager
        {
            public string DRILLDOWN { get { return this.GetString("drilldown"); } }

            public ReportLinkCtrlStrings()
                : base( typeof( ReportLinkCtrl ) )
            {
            }
        }
        /// <summary>
        /// Field initializers run before constructor bodies, so resMgr is already set when the
        /// constructors read resMgr.DRILLDOWN.
        /// </summary>
        protected ReportLinkCtrlStrings resMgr = new ReportLinkCtrlStrings();
        #endregion

        #region Report Url Factory Function
        private string GetNS6ReportLink(Guid reportGuid, bool isDrilldown, string otherOptions)
        {
            // bool.ToString gives "True" or "False", so the result looks like
            // ".../report_summary.aspx?ItemGuid=<guid>&isdrilldown=True". otherOptions is appended
            // raw and is expected to start with "&".
            string sURL = string.Format("/Brareza/NS/Admin/Reports/report_summary.aspx?ItemGuid={0}&isdrilldown={1}",
                reportGuid.ToString(), isDrilldown.ToString());
            
            if (otherOptions != string.Empty)
                sURL += otherOptions;

            return sURL;
        }

        private string GetNS7ReportLink(Guid reportGuid, string otherOptions)
        {
            // string.Format writes the guid in its default hyphenated form, matching
            // Guid.ToString() in the NS6 builder.
            string sURL = string.Format("/Brareza/Reporting/Report.aspx?ItemGuid={0}", reportGuid);

            if (otherOptions != string.Empty)
                sURL += otherOptions;

            return sURL;
        }

        public virtual string GetReportLink(Guid reportGuid, string otherOptions)
        {
            // use report guid to find report type
            try
            {
                // If no class row comes back, icr[0] throws and the catch below keeps the previous
                // m_ReportType. Any lookup or activation failure has the same result.
                List<ItemClassRow> icr = Brareza.NS.DataAccessLayer.DataAccessLayer<ItemDataAccessLayer>.Instance.spItemClassGet(reportGuid);
                IItem item = ClassActivator.CreateInstance(icr[0].Assembly, icr[0].Type) as IItem;
                
                // An item matching neither type leaves m_ReportType unchanged. If the item is
                // both, the Report check runs last, so NS6 wins.
                if (item is IReportManagementItem)
                    m_ReportType = ReportType.NS7Report;

                if (item is Report)
                    m_ReportType = ReportType.NS6Report;
                
            }
            catch (global::System.Exception)
            {
                // ignore, this means we deal with 6.0 design
            }

            switch (m_ReportType)
            {
                case ReportType.NS6Report:
                    // The NS6 link always gets isdrilldown=False here; Render builds its own
                    // link with the control's drill-down flag.
                    return GetNS6ReportLink(reportGuid, false, otherOptions);
                case ReportType.NS7Report:
                    return GetNS7ReportLink(reportGuid, otherOptions);
                default:
                    // This case is reached only if m_ReportType holds a value outside the two
                    // defined members.
                    return string.Empty;
            }
        }

        public virtual string GetReportLink(Guid reportGuid, bool isDrilldown)
        {
            // Unlike the string overload, these overloads do no lookup of their own; they check
            // whatever m_ReportType last held.
            if (m_ReportType != ReportType.NS6Report)
            {
                throw new BrireRenInvalidOperationException("Not supported for non-NS 6.0 type report");
            }

            return GetNS6ReportLink(reportGuid, isDrilldown, "");
        }

        public virtual string GetReportLink(Guid reportGuid, bool isDrilldown, string options)
        {
            if (m_ReportType != ReportType.NS6Report)
            {
                throw new BrireRenInvalidOperationException("Not supported for non-NS 6.0 type report");
            }

            return GetNS6ReportLink(reportGuid, isDrilldown, options);
        }
        #endregion

        /// <summary>
        /// Defaults to NS6Report, so a fresh control or a failed lookup produces the NS6 summary
        /// page link.
        /// </summary>
        private ReportType m_ReportType = ReportType.NS6Report;
    }

}
