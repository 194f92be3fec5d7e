/*
 * Holds two helpers. ReferencedCollections keeps a named list of GUIDs that round-trips through
 * XML and turns into item references. JavaUtil publishes resource strings to the browser as a
 * script-side name/value collection.
 */
using System;
using System.Collections;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Resources;

using Brareza.Common;
using Brareza.NS;
using Brareza.NS.Utilities;
using Brareza.NS.ResourceManagement;
using Brareza.NS.ItemManagement;
using Brareza.Resource;
using Brareza.Resource.StandardResources;
using Brareza.Reporting;
using Brareza.Database.DataAccessLayer;

namespace Brareza.AssetContractCommon.Utilities
{
	public class ReferencedCollections
	{
		protected string m_collectionName = string.Empty;
		protected GuidCollection m_collection = new GuidCollection();

		public ReferencedCollections(string name)
		{
			this.m_collectionName = name;
		}

		public static string ScheduleAppliesToCollectionHint 
		{
			get { return "AssetScheduleAppliesToCollection"; }
		}
		
		public string CollectionName
		{
			get { return m_collectionName;	}
		}

		public GuidCollection Collection
		{
			get { return m_collection;	}
			set { m_collection = value;	}
		}

		public virtual void OnFromXml(System.Xml.XmlNode itemNode)
		{
			System.Xml.XmlNodeList xn = itemNode.SelectNodes(CollectionName);
			foreach(System.Xml.XmlNode node in xn)
			{
				// Matching nodes are appended without clearing the list first, so reading the same
				// XML twice doubles the list. Text that is not a GUID makes the Guid constructor
				// throw.
				Collection.Add( new Guid(node.InnerText) );
			}
		}

		public virtual void OnToXml(System.Xml.XmlTextWriter xmlBuilder)
		{
			foreach( Guid guid in Collection)
			{
				xmlBuilder.WriteElementString(CollectionName, guid.ToString());
			}
		}

		public virtual void AddItemReferences(ManagementItem item)
		{
			foreach( Guid guid in Collection)
			{
				// Every reference gets the schedule hint, whatever this collection is named.
				item.References.Add( new ItemReference(guid, ScheduleAppliesToCollectionHint) );
			}
		}
	}

	public class JavaUtil
	{
		public static string EncodeJavaString(string s)
		{
			// Backslashes are doubled first so that the backslashes added by the later escapes are
			// not doubled again. For example, it's becomes it\'s and a line break becomes \n.
			return s.Replace(@"\",@"\\").Replace("'",@"\'").Replace("\"",@"\""").Replace("\r",@"\r").Replace("\n",@"\n");
		}

		public static void RenderStringsAsClientNVC(System.Resources.ResourceManager resMgr, System.Web.UI.Page page, string varName)
		{
			if (!page.IsClientScriptBlockRegistered(varName))
			{
				string jsCode = string.Empty;

				// Resources come from the current UI culture, which is created if needed and falls
				// back to parent cultures. Each entry becomes one SetValue call.
				foreach (System.Collections.DictionaryEntry item in resMgr.GetResourceSet(System.Globalization.CultureInfo.CurrentUICulture, true, true))
				{
					jsCode +=
						string.Format(
						   "{0}.SetValue(\"{1}\", \"{2}\");\n"
						   , varName, item.Key.ToString(), EncodeJavaString(item.Value.ToString()) );
				}

				// With no entries nothing is registered, so the client variable is never declared.
				if (jsCode != string.Empty)
				{
					page.RegisterClientScriptBlock(varName, 
						string.Format(
							"\r\n<script language=\"javascript\" src=\"/Brareza/AssetContractCommon/Include/Collection.js\"></script>\r\n<script language=\"javascript\">\r\nvar {0} = new NameValueCollection();\r\n{1}\r\n</script>"
							, varName, jsCode)
						);
				}
			}
		}
	}

}
