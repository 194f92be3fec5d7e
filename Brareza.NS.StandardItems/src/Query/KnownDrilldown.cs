/*
 * Maps drilldown target aliases onto fixed console pages and classifies drilldowns as report,
 * resource or self links. A plain drilldown is looked up by its Target in a static alias table
 * that the static constructor fills once, and several aliases share one page. A registered
 * reference drilldown is instead matched by its reference name. The static factory methods build
 * reference drilldowns rather than instances of this class, and the instance constructor rejects
 * any target the table does not know.
 */
using System;
using System.Xml;
using System.Collections.Specialized;
using System.Runtime.InteropServices;


using Brareza.NS.ItemManagement;
using Brareza.NS.UI;
using Brareza.NS.Exceptions;
using Brareza.NS.Utilities;

namespace Brareza.NS.StandardItems.Query
{
	[Guid("ad90fe56-e709-4e2f-9c2d-8df8367b7174")]
	[Serializable]
	[Obsolete("6.0 reporting will be removed at some future date.")]
	public class KnownDrilldown : HtmlDrilldown
	{
		static private StringCollection knownRegistered;
		/// <summary>
		/// Maps an alias to a page URL. The default NameValueCollection matches keys without regard
		/// to case and returns null for a missing key, which IsKnownDrilldown relies on.
		/// </summary>
		static private NameValueCollection knownDrilldowns;
		
		static KnownDrilldown()
		{
			knownDrilldowns = new NameValueCollection();
			knownDrilldowns.Add("linkResourceExplorer", "/Brareza/NS/Resource_Manager/BasicSummary.aspx");
			knownDrilldowns.Add("/Brareza/NS/Resource_Manager/BasicSummary.aspx", "/Brareza/NS/Resource_Manager/BasicSummary.aspx");

			knownDrilldowns.Add("ItemConsole", "/Brareza/NS/Console.aspx");
			knownDrilldowns.Add("Item", "/Brareza/NS/Item.aspx");
			knownDrilldowns.Add("DisplayItem", "/Brareza/NS/DisplayItem.aspx");

			knownDrilldowns.Add("Report", "/Brareza/NS/Admin/Reports/Report_Summary.aspx");
			knownDrilldowns.Add("/Brareza/NS/Admin/Reports/Report_Summary.aspx", "/Brareza/NS/Admin/Reports/Report_Summary.aspx");
			// Three aliases plus the page path itself all resolve to the report summary page, so
			// the report checks compare resolved URLs rather than raw targets.
			knownDrilldowns.Add("ReportView.asp", "/Brareza/NS/Admin/Reports/Report_Summary.aspx");
			knownDrilldowns.Add("self", "/Brareza/NS/Admin/Reports/Report_Summary.aspx");

			knownDrilldowns.Add("collection_summary.aspx", "/Brareza/NS/Admin/Collections/collection_summary.aspx");
			knownDrilldowns.Add("Collection", "/Brareza/NS/Admin/Collections/collection_summary.aspx"); //Added in case initial data populate fails

			knownRegistered = new StringCollection();
			knownRegistered.Add("Core:Self");
			knownRegistered.Add("Core:Report");
			knownRegistered.Add("Core:ResourceManager");
		}
		
		static public bool IsKnownDrilldown(string target)
		{
			return knownDrilldowns[target]!=null;
		}
		
		static public bool Is_KnownDrilldown(Drilldown drilldown)
		{
			if(drilldown is RegisteredDrilldown.ReferenceDrilldown)
				return knownRegistered.Contains(((RegisteredDrilldown.ReferenceDrilldown)drilldown).ReferenceName);
			else
				return IsKnownDrilldown(drilldown.Target);
		}

		/// <summary>
		/// Throws if the target is not an alias in the table; the XML constructor below performs no
		/// such check.
		/// </summary>
		public KnownDrilldown(string name, string target, string parameterString) : 
			base(name,target, parameterString)
		{
			if(!IsKnownDrilldown(target)) throw new BrireRenException("Tried to create a known drill down for an unknown target.");
		}

		public KnownDrilldown(XmlNode xml)
		{
			FromXml(xml);
		}
		
		static public Drilldown CreateSelfDrilldown(string name, int level)
		{
			// The level travels as a constant ReportLevel parameter in its decimal text form, e.g.
			// level 2 gives "2".
			return new RegisteredDrilldown.ReferenceDrilldown("Core:Self")
			{
				AdditionalParameters = { new ConstParameter("ReportLevel", level.ToString()) },
				Name = name
			};
		}

		static public Drilldown CreateReportDrilldown(string name, Guid reportGuid)
		{
			RegisteredDrilldown.ReferenceDrilldown result = new RegisteredDrilldown.ReferenceDrilldown("Core:Report");
			ConstParameter p = new ConstParameter("Report", reportGuid.ToString());
			result.AdditionalParameters.Add(p);
			result.Name = name;
			return result;
		}

		static public Drilldown CreateResourceDrilldown(string name, string hint)
		{
			return new RegisteredDrilldown.ReferenceDrilldown("Core:ResourceManager")
			{
				AdditionalParameterString = hint, 
				Name = name
			};
		}
		
		public override string Target
		{
			get
			{
				// Returns the resolved page rather than the stored alias, and null when the alias
				// is unknown.
				return knownDrilldowns[base.Target];
			}
		}

		public bool IsReportDrilldown
		{
			get
			{
				// True for any of the report aliases, since all of them resolve to the same URL;
				// an unknown target resolves to null and yields false.
				return knownDrilldowns[base.Target] == knownDrilldowns["ReportView.asp"];
			}
		}
		
		static public bool Is_ReportDrilldown(Drilldown drilldown)
		{
			if(drilldown is RegisteredDrilldown.ReferenceDrilldown)
				return ((RegisteredDrilldown.ReferenceDrilldown)drilldown).ReferenceName==RegisteredDrilldown.ToReportName;
			else
				return knownDrilldowns[drilldown.Target] == knownDrilldowns["Report"];
		}

		public bool IsResourceDrilldown
		{
			get
			{
				return knownDrilldowns[base.Target] == knownDrilldowns["linkResourceExplorer"];
			}
		}

		static public bool Is_ResourceDrilldown(Drilldown drilldown)
		{
			if(drilldown is RegisteredDrilldown.ReferenceDrilldown)
				return ((RegisteredDrilldown.ReferenceDrilldown)drilldown).ReferenceName==RegisteredDrilldown.ToResourceManagerName;
			else
				return knownDrilldowns[drilldown.Target] == knownDrilldowns["linkResourceExplorer"];
		}

		public bool IsSelfDrilldown
		{
			get
			{
				// Exact, case-sensitive comparison with the stored alias, unlike the table lookups
				// used by the other checks.
				return base.Target=="self";
			}
		}

		static public bool Is_SelfDrilldown(Drilldown drilldown)
		{
			// A plain drilldown counts as self when it resolves to the report page and its Report
			// parameter is a SpecialParameter rather than a fixed report.
			if(drilldown is RegisteredDrilldown.ReferenceDrilldown)
				return ((RegisteredDrilldown.ReferenceDrilldown)drilldown).ReferenceName==RegisteredDrilldown.ToSelfName;
			else
				return Is_ReportDrilldown(drilldown) && drilldown.Parameters["Report"] is SpecialParameter;
		}
		
		public override void ToXml(XmlWriter xw)
		{
			xw.WriteStartElement("drilldown");
			// The type attribute marks the element as a known drilldown; the base class writes the
			// content inside it.
			xw.WriteAttributeString("type", "known");

			ToXmlContent(xw);
			
			xw.WriteEndElement();
		}

		protected override void ToXmlContent(XmlWriter xw)
		{
			base.ToXmlContent(xw);
		}

		public override void FromXml(XmlNode xmlNode)
		{
			base.FromXml(xmlNode);
		}
	}
}
