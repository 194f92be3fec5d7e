/*
 * Object model for deserializing old report XML with XmlSerializer and applying it to a Report.
 * LegacyReport is the root, and its Configuration holds SQL parameters, queries, views, row links
 * and builders. ReportConfiguration.ModifyReport copies parameters and filter operators into the
 * report's common collections, fills the report's query list in ascending level order, and gives
 * each query one view per configured LegacyReportView through ToReportView. Chart settings come
 * from line-based text parsed by ReportViewProperties, and column numbers from ReportViewData.
 * Unknown XML nodes are logged rather than rejected.
 */
using System;
using System.Collections;
using System.Xml.Serialization;
using System.Xml;
using Brareza.NS.Exceptions;
using System.Diagnostics;
using Brareza.NS.Logging;
using EventLog = Brareza.NS.Logging.EventLog;
using System.Runtime.InteropServices;
using System.Collections.Specialized;
using Brareza.NS.ItemManagement;
using Brareza.Common;
using Brareza.NS.StandardItems.Query;

namespace Brareza.NS.StandardItems.Query.Legacy
{
    /// <summary>
    /// Used for deserialization of the (old) reports that do not include their own configurations
    /// </summary>
    [Obsolete("Legacy reporting.")]
    [Guid("91b8fb35-cd7c-468c-969a-168631b9279a")]
    [XmlRoot("Report")]
    public class LegacyReport
    {
        /// <summary>
        /// One serializer is shared by every caller, built once in the static constructor with the
        /// unknown-node handlers attached, so the costly XmlSerializer type mapping is generated
        /// only once.
        /// </summary>
        public static XmlSerializer LegacyReportXmlSerializer;

        static LegacyReport()
        {
            LegacyReportXmlSerializer = new XmlSerializer(typeof(LegacyReport));
            // Attributes and elements with no matching member do not fail deserialization; they
            // raise these events, which log the node as information under the LegacyConvert
            // source.
            LegacyReportXmlSerializer.UnknownAttribute += new XmlAttributeEventHandler(Serializer_UnknownAttribute);
            LegacyReportXmlSerializer.UnknownElement += new XmlElementEventHandler(Serializer_UnknownElement);
        }

        public LegacyReport()
        {
        }

        // Attributes
        [XmlAttribute]
        public bool updateable;
        [XmlAttribute]
        public bool updated;
        /// <summary>
        /// Type and typeLower let both a capitalized Type element and a lowercase type element
        /// deserialize, each into its own field.
        /// </summary>
        public string Type;
        [XmlElement("type")]
        public string typeLower;
        [XmlAttribute]
        public string schemaVersion;
        public string IsSystem;
        public Guid GUID;
        public Guid TemplateGUID;
        public string[] TemplateVersion;
        public string Version;
        public Guid SolutionGroupGUID;
        public Guid SolutionGUID;

        // Elements
        public string Name;
        public string Manufacturer;
        public string Description;
        public LegacyReportPresentation Presentation;
        public DemoReportRunType DemoReportRun;
        [XmlElement("Configuration")]
        public ReportConfiguration Configuration;

        #region unknown event handling
        static void Serializer_UnknownAttribute(object sender, XmlAttributeEventArgs e)
        {
            // The message ends with the owning document's whole OuterXml, so each unknown node
            // logs a full copy of the document.
            String val = String.Format("Unknown Attribute:'{0}' value:'{1}' LineNumber:{2} LinePosition:{3} Sender:{4} OuterXml:'{5}' Object:'{6}' DocumentXml:'{7}'",
                                e.Attr.Name, e.Attr.InnerXml, e.LineNumber, e.LinePosition, sender, e.Attr.OuterXml, e.ObjectBeingDeserialized.ToString(), e.Attr.OwnerDocument.OuterXml);
            EventLog.ReportInfo(val, "LegacyConvert");

        }
        static void Serializer_UnknownElement(object sender, XmlElementEventArgs e)
        {
            String val = String.Format("\nUnknown Elemement:'{0}' value:'{1}' LineNumber: '{2}' LinePosition: '{3}' Sender: '{4}' OuterXml: '{5}'  Object: '{6}' DocumentXml: '{7}'",
                                e.Element.Name, e.Element.InnerXml, e.LineNumber, e.LinePosition, sender, e.Element.OuterXml, e.ObjectBeingDeserialized.ToString(), e.Element.OwnerDocument.OuterXml);
            EventLog.ReportInfo(val, "LegacyConvert");
        }
        #endregion unknown event handling
    }

    [Obsolete("Legacy reporting.")]
    public class LegacyReportPresentation
    {
        public LegacyReportPresentation()
        {
        }

        // Attributes
        [XmlAttribute]
        public bool updateable;

        /// <summary>
        /// Only the src attribute of the Configuration element is captured; any other content goes
        /// to the unknown-node handlers.
        /// </summary>
        public ConfigurationType Configuration;

        // Types
        public class ConfigurationType
        {
            public ConfigurationType()
            {
            }

            [XmlAttribute]
            public string src;
        }
    }

    [Obsolete("Legacy reporting.")]
    public class DemoReportRunType
    {
        public DemoReportRunType(){}
        [Obsolete("Legacy reporting.")]
        public class ResultsType
        {
            /// <summary>
            /// XmlText maps the element's character content, CDATA sections included, into this
            /// single string.
            /// </summary>
            [XmlText(typeof(string))]
            public string dummycdata;

            public ResultsType() { }
        }

        public ResultsType Results;
    }

    [Obsolete("Legacy reporting.")]
    public class ReportViewProperties
    {
        /// <summary>
        /// The text holds one setting per line; each getter below searches it for a key name and
        /// reads the rest of that line.
        /// </summary>
        [XmlText(typeof(string))]
        public string cdata;

        public ReportViewProperties()
        {
            Console.Write(" ReportViewProperties ");
        }

        public string GraphTitle
        {
            get
            {
                string returnValue = "";
                string cdataTemp = "";
                int i = 0;

                // A null or empty text throws in every getter, but only a missing GraphTitle key
                // throws; the other titles fall back to an empty string and GraphType to
                // ColumnChart3D.
                if (cdata == null)
                    throw new BrireRenException("CData type not valid");
                if (cdata == string.Empty)
                    throw new BrireRenException("CData type not valid");
                cdataTemp = cdata;
                // IndexOf is case-sensitive and takes the first occurrence, so the key must appear
                // exactly as written and an earlier match anywhere in the text wins.
                i = cdataTemp.IndexOf("GraphTitle");

                if (i < 0)
                    throw new BrireRenException("Invalid GraphTitle");
                else
                {
                    // Skips the ten letters of GraphTitle plus whatever single character follows;
                    // for "GraphTitle:Sales" followed by a line feed the value is "Sales", and a
                    // carriage return before the line feed would stay in the value.
                    i += 11;
                    // Reads up to a line feed, (char)10, or the end of the text, so a value on
                    // the last line needs no trailing newline.
                    while (i < cdataTemp.Length && cdataTemp[i] != (char)10)
                    {
                        returnValue += cdataTemp[i];
                        i++;
                    }
                    return returnValue;

                }
            }
        }

        public string BottomTitle
        {
            get
            {
                string returnValue = "";
                string cdataTemp = "";
                int i = 0;

                if (cdata == null)
                    throw new BrireRenException("CData type not valid");
                if (cdata == string.Empty)
                    throw new BrireRenException("CData type not valid");
                cdataTemp = cdata;
                i = cdataTemp.IndexOf("BottomTitle");

                if (i < 0)
                    return "";
                else
                {
                    // BottomTitle has eleven letters, so 12 skips the key and one separator
                    // character.
                    i += 12;
                    while (i < cdataTemp.Length && cdataTemp[i] != '\n')
                    {
                        returnValue += cdataTemp[i];
                        i++;
                    }

                    return returnValue;

                }
            }
        }
        public string LeftTitle
        {
            get
            {
                string returnValue = "";
                string cdataTemp = "";
                int i = 0;

                if (cdata == null)
                    throw new BrireRenException("CData type not valid");
                if (cdata == string.Empty)
                    throw new BrireRenException("CData type not valid");
                cdataTemp = cdata;
                i = cdataTemp.IndexOf("LeftTitle");

                if (i < 0)
                    return "";
                else
                {
                    // LeftTitle has nine letters, so 10 skips the key and one separator character.
                    i += 10;
                    while (i < cdataTemp.Length && cdataTemp[i] != '\n')
                    {
                        returnValue += cdataTemp[i];
                        i++;
                    }

                    return returnValue;

                }
            }
        }

        public string RightTitle
        {
            get
            {
                string returnValue = "";
                string cdataTemp = "";
                int i = 0;

                if (cdata == null)
                    throw new BrireRenException("CData type not valid");
                if (cdata == string.Empty)
                    throw new BrireRenException("CData type not valid");
                cdataTemp = cdata;
                i = cdataTemp.IndexOf("RightTitle");

                if (i < 0)
                    return "";
                else
                {
                    // RightTitle has ten letters, so 11 skips the key and one separator character.
                    i += 11;
                    // The loop stops at the end of the text, so a right title on the last line
                    // needs no trailing newline.
                    while (i < cdataTemp.Length && cdataTemp[i] != '\n')
                    {
                        returnValue += cdataTemp[i];
                        i++;
                    }

                    return returnValue;

                }
            }
        }
        public ChartingTypes GraphType
        {
            get
            {
                string returnValue = "";
                string cdataTemp = "";
                int i = 0;
                ChartingTypes chartType = ChartingTypes.ColumnChart3D;

                if (cdata == null)
                    throw new BrireRenException("CData type not valid");
                if (cdata == string.Empty)
                    throw new BrireRenException("CData type not valid");
                cdataTemp = cdata;
                i = cdataTemp.IndexOf("GraphType");

                if (i < 0)
                    return ChartingTypes.ColumnChart3D;
                else
                {
                    // GraphType has nine letters; the value is then compared as exact text, so
                    // "14" matches but " 14" or "14" with a trailing carriage return falls to the
                    // default.
                    i += 10;
                    while (i < cdataTemp.Length && cdataTemp[i] != '\n')
                    {
                        returnValue += cdataTemp[i];
                        i++;
                    }


                    // Several numeric codes can share one chart type; for example "14" gives
                    // AreaChart3D and "16" gives LineChart. Any unlisted value, an empty one
                    // included, yields ColumnChart3D.
                    switch (returnValue)
                    {
                        case "8":
                            chartType = ChartingTypes.AreaChart;
                            break;
                        case "14":
                            chartType = ChartingTypes.AreaChart3D;
                            break;
                        case "12":
                            chartType = ChartingTypes.BubbleChart;
                            break;
                        case "11":
                        case "17":
                        case "18":
                        case "19":
                            chartType = ChartingTypes.CandleChart;
                            break;
                        case "3":
                            chartType = ChartingTypes.ColumnChart;
                            break;
                        case "4":
                            chartType = ChartingTypes.ColumnChart3D;
                            break;
                        case "20":
                            chartType = ChartingTypes.HeatMapChart3D;
                            break;
                        case "6":
                        case "7":
                        case "13":
                        case "15":
                        case "16":
                            chartType = ChartingTypes.LineChart;
                            break;
                        case "21":
                            chartType = ChartingTypes.LineChart3D;
                            break;
                        case "1":
                            chartType = ChartingTypes.PieChart;
                            break;
                        case "2":
                            chartType = ChartingTypes.PieChart3D;
                            break;
                        case "5":
                        case "9":
                        case "10":
                            chartType = ChartingTypes.ScatterChart;
                            break;
                        default:
                            chartType = ChartingTypes.ColumnChart3D;
                            break;
                    }

                    return chartType;
                }
            }
        }

    }

    [Obsolete("Legacy reporting.")]
    public class ReportViewData
    {
        public ReportViewData()
        {

        }

        [XmlElement]
        public string Labels;
        [XmlElement]
        public string Legend;
        [XmlElement]
        public string LegendSource;
        [XmlElement]
        public string DataSets;
        [XmlText(typeof(string))]
        public string Text;

        /// <summary>
        /// Builds a new collection on each read from the comma-separated DataSets text, turning
        /// 1-based numbers into 0-based column indexes: "1,3," gives 0 and 2, and the empty piece
        /// after the trailing comma is skipped. A non-numeric piece makes Convert.ToInt32 throw
        /// FormatException, and DataSets must be set.
        /// </summary>
        public ColumnCollection Columns
        {
            get
            {
                ColumnCollection returnValue = new ColumnCollection();
                string[] sDataSetNumbers = null;
                sDataSetNumbers = DataSets.Split(new char[] { ',' });
                foreach (string theNum in sDataSetNumbers)
                {
                    if (theNum != "")
                        returnValue.Add(Convert.ToInt32(theNum) - 1);
                }
                return returnValue;
            }
        }
    }

    [Obsolete("Legacy reporting.")]
    public class LegacyReportView
    {
        public LegacyReportView() { }

        [XmlAttribute] public string name;


        /// <summary>
        /// default and enabled are kept as raw strings; ToReportView overwrites the isDefault and
        /// enabled fields from them.
        /// </summary>
        [XmlAttribute("default")] public string sIsDefault;

        [XmlAttribute("enabled")] public string sEnabled;
        public bool isDefault;
        public bool enabled;
        [XmlElement] public ReportViewProperties Properties;

        [XmlElement("Data")]
        public ReportViewData data;

        /// <summary>
        /// The element's own text serves as the pivot XML for pivot views and as the document for
        /// html views.
        /// </summary>
        [XmlText(typeof(string))]
        public string dataForPivot;

        /// <summary>
        /// data2 exposes the same field as data under a lowercase element name, so both Data and
        /// data elements deserialize into one value.
        /// </summary>
        [XmlElement("data")]
        public ReportViewData data2
        {
            get
            {
                return data;
            }
            set
            {
                data = value;
            }
        }

        /// <summary>
        /// Chooses the view class by the view name, ignoring case, copies the settings into it, and
        /// reports through Default whether the view was marked as the default.
        /// </summary>
        public ViewBase ToReportView(ref bool Default)
        {
            // A missing default attribute means not default, and a missing enabled attribute means
            // enabled; when present, only the exact lowercase text "true" counts, so "True" gives
            // false.
            if (sIsDefault == null)
                isDefault = false;
            else
                isDefault = (sIsDefault == "true");

            if (sEnabled == null)
                enabled = true;
            else
                enabled = (sEnabled == "true");

            ViewBase returnValue = null;

            switch (name.ToLower())
            {
                case "table":
                    returnValue = new GridView { Default = isDefault, Enabled = enabled };
                    break;

                case "graph":
                    ChartView theView = new ChartView();
                    theView.Default = isDefault;
                    theView.Enabled = enabled;
                    theView.MainTitle = Properties.GraphTitle;
                    theView.BottomTitle = Properties.BottomTitle;
                    theView.LeftTitle = Properties.LeftTitle;
                    theView.RightTitle = Properties.RightTitle;
                    theView.ChartType = Properties.GraphType;
                    theView.IncludedColumns.Add(data.Columns);
                    // Labels is a 1-based column number: "3" gives LabelColumn 2, "0" or a
                    // negative value gives 0, and empty or missing text gives -1. Non-numeric text
                    // makes int.Parse throw.
                    if (String.IsNullOrEmpty(data.Labels))
                        theView.LabelColumn = -1;
                    else
                        theView.LabelColumn = (int.Parse(data.Labels) > 0 ? int.Parse(data.Labels) - 1 : 0);
                    // Any non-empty Legend text places the legend on the right; its content is not
                    // otherwise used.
                    if (String.IsNullOrEmpty(data.Legend))
                        theView.LegendLocation = ChartLegendLocation.None;
                    else
                        theView.LegendLocation = ChartLegendLocation.Right;
                    returnValue = theView;
                    break;

                case "pivot":
                    PivotView pivotView = new PivotView();
                    pivotView.Default = isDefault;
                    pivotView.Enabled = enabled;
                    // A pivot view is built only when pivot XML is present; empty text throws
                    // instead of returning a view.
                    if (dataForPivot != null && dataForPivot != string.Empty)
                    {
                        pivotView.PivotXml = dataForPivot;
                        returnValue = pivotView;
                    }
                    else
                        throw new BrireRenException("Pivot view does not contain any pivot xml information.");
                    break;
                case "html":
                    // The html view takes the element text as its document, whatever that text
                    // holds.
                    HtmlView htmlView = new HtmlView();
                    htmlView.Document = dataForPivot;
                    returnValue = htmlView;
                    break;
                // Any other name throws, and ModifyReport does not catch it, so the whole
                // conversion stops.
                default:
                    throw new BrireRenException("Unknown view type '" + name + "'");
            }

            // The ref value is written only after a view was built, since every failing case above
            // throws first.
            Default = isDefault;

            return returnValue;
        }
    }

    /// <summary>
    /// Holds the configuration information for a legacy report.
    /// </summary>
    [Obsolete("Legacy reporting.")]
    public class ReportConfiguration
    {
        public ReportConfiguration() { }

        public string Description;
        [XmlArray("SqlParams")]
        [XmlArrayItem("SqlParam", typeof(Param))]
        [XmlArrayItem("FilterOperator", typeof(FilterOperator))]
        public ArrayList SqlParams;
        [XmlElement]
        public SqlQueryType[] SqlQuery;
        [XmlElement] public LegacyReportView[] View;
        [XmlElement] public LegacyRowLink[] RowLink;
        [XmlElement] public LegacySqlBuilder[] SqlBuilder;

        /// <summary>
        /// Orders queries by ascending level so ModifyReport places lower levels first; a null
        /// entry asserts in debug builds and compares as equal.
        /// </summary>
        private class SqlQueryTypeComparer : System.Collections.IComparer
        {
            public int Compare(object x, object y)
            {
                SqlQueryType one = x as SqlQueryType;
                SqlQueryType two = y as SqlQueryType;

                if (one == null || two == null)
                {
                    Debug.Assert(false, "Should not be comparing null SqlQuery objects!");
                    return 0;
                }
                else
                {
                    return one.level.CompareTo(two.level);
                }
            }
        }

        /// <summary>
        /// Applies the configuration in a fixed order: parameters and filter operators first, then
        /// queries with their views, then row links last, once the queries are in place.
        /// </summary>
        public void ModifyReport(Report report)
        {
            //Go through each section of Configuration and update report's properties.
            Parameter param = null;

            foreach (object sqlParam in SqlParams)
            {
                param = null;

                // Each converted parameter is marked as substituted and goes to the common filters
                // if it is a FilterParameter, otherwise to the common parameters; a null result
                // from ToParameter is skipped.
                if (sqlParam is Param)
                {
                    Param param2 = (Param)sqlParam;
                    param = param2.ToParameter();
                    if (param != null)
                    {
                        param.IsSubstituted = true;

                        if (param is FilterParameter)
                        {
                            report.Queries.CommonFilters.Add(param);
                        }
                        else
                        {
                            report.Queries.CommonParameters.Add(param);
                        }
                    }
                }
                else if (sqlParam is FilterOperator)
                {
                    FilterOperator filtOper = (FilterOperator)sqlParam;

                    StringDictionary filtParams = report.Queries.CommonFilters.FilterOperators;
                    // StringDictionary ignores key case, and the first operator registered for a
                    // name is kept, so later entries with the same name are dropped.
                    if (!filtParams.ContainsKey(filtOper.name))
                    {
                        filtParams.Add(filtOper.name, filtOper.op);
                    }
                }
                else
                    throw new ReportParsingException("Unknown SqlParam type.");
            }

            //allocate empty queries
            for (int i = 0; i < SqlQuery.Length; i++)
            {
                // One empty slot is appended per SqlQuery so the sorted queries can be stored by
                // index below; j starts at zero, so they fill the first slots, and the report is
                // expected to hold no queries beforehand.
                report.Queries.Add(null);
            }

            //iterate each SqlQuery
            RawSqlQuery query;

            ArrayList sorted = new ArrayList();
            foreach (SqlQueryType type in SqlQuery)
            {
                sorted.Add(type);
            }
            // ArrayList.Sort is not stable, so queries with equal levels may not keep their XML
            // order.
            sorted.Sort(new SqlQueryTypeComparer());

            int j = 0;
            foreach (object obj in sorted)
            {
                SqlQueryType type = (SqlQueryType)obj;

                query = type.ToRawSqlQuery();

                report.Queries[j] = query;

                bool inDefaultView = false;
                if (View != null)
                {
                    foreach (LegacyReportView view in View)
                    {
                        ViewBase viewBase = null;
                        bool defaultView = false;

                        // ToReportView runs once for every query, so each query gets its own view
                        // objects rather than sharing them.
                        viewBase = view.ToReportView(ref defaultView);

                        report.Queries[j].Views.Add(viewBase);

                        // If several views are marked default, the last one wins because each
                        // match overwrites both indexes; for views [table, graph marked default]
                        // both indexes become 1.
                        if (defaultView)
                        {
                            inDefaultView = true;
                            int currentView = report.Queries[j].Views.Count - 1;
                            report.Queries[j].Views.CurrentViewIndex = currentView;
                            report.Queries[j].Views.DefaultViewIndex = currentView;
                        }
                    }
                }

                // With no default view, the first view becomes current and default; the indexes
                // are set to 0 even when no views were added.
                if (!inDefaultView)
                {
                    report.Queries[j].Views.DefaultViewIndex = 0;
                    report.Queries[j].Views.CurrentViewIndex = 0;
                }

                j++;
            }

            //rowlinks
            if (RowLink != null)
            {
                foreach (LegacyRowLink thelink in RowLink)
                {
                    thelink.AddToReport(report);
                }
            }
        }
    }
    [Obsolete("Legacy reporting.")]
    public class ReportParsingException : BrireRenException
    {
        /// <summary>
        /// Fixed messages for this exception; ModifyReport throws with text equal to
        /// UnknownParmType.
        /// </summary>
        public const string NameMissing = "Name missing from report.";
        public const string UnknownParmType = "Unknown SqlParam type.";

        public ReportParsingException(string message)
            : base(message)
        {
        }
    }
}
