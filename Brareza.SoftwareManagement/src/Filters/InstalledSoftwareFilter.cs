/*
 * Replaces an InstalledSoftwareFilter's data source with a raw SQL query that selects managed
 * computers having every requested software installed. The query text is assembled from a fixed
 * head, one AND clause per SoftwareFilterItem and a fixed tail. It is wrapped in a configuration
 * document that RawSqlDataSource reads, and the filter is then given that data source and saved.
 */
using System;
using System.Xml;
using Brareza.Common;
using Brareza.Reporting.DataSource;
using Brareza.NS.StandardItems.Collection;
using Brareza.NS.ItemManagement;
using DataSource = Brareza.Reporting.DataSource.DataSource;
using System.Collections.Generic;

namespace Brareza.SoftwareManagement.Filters
{
	[System.Runtime.InteropServices.GuidAttribute("c85749cf-d432-468a-b332-dee79604600c")]
	public class InstalledSoftwareFilter : NSDataSrcBasedWithExplicitResourceCollection
	{
		public InstalledSoftwareFilter()
		{}

		#region BuildRelatedFilter
		public static bool BuildSoftwareFilter(List<SoftwareFilterItem> SoftwareFilterItems, ref InstalledSoftwareFilter filter)
		{
			// Returns false without building anything when no filter is given or the filter has
			// not been created yet.
			if ((filter == null) || (!filter.IsCreated))
			{
				return false;
			};


			string sqlHead = @"<configuration>
                              <base>
                                 <parameters /> 
                              </base>
                              <query>
                              <![CDATA[ 
                                 SELECT DISTINCT
                                    [vri1_Computer].[Guid] AS [_ResourceGuid]
                                 FROM
                                    [vRM_Computer_Item] AS [vri1_Computer]
                                    INNER JOIN [Inv_InstalledSoftware] AS [dca2_InstalledSoftware]
                                       ON [vri1_Computer].[Guid] = [dca2_InstalledSoftware].[_ResourceGuid]
                                    INNER JOIN [vComputerResource] AS [ajs3_vComputerResource]
                                       ON [vri1_Computer].[Guid] = [ajs3_vComputerResource].[Guid]
                                 WHERE
                                    (
                                       (
                                        ([ajs3_vComputerResource].[IsManaged] = 1)";

			string sqlTail = @")
                                    )
                              ]]> 
                              </query>
                           </configuration>";


			//InstallFlag must be 1 for installed

			string relatedSql = string.Empty;
			// Each item adds one condition: the computer needs an installed entry (InstallFlag =
			// 1) for the item's component or for any of its related components. For example, item
			// A with related B, plus item C alone, gives one clause matching A or B and a second
			// clause matching C, joined by AND. An empty list leaves only the managed-computer
			// condition.
			foreach (SoftwareFilterItem softwareFilterItem in SoftwareFilterItems)
			{
				relatedSql += " AND _ResourceGuid IN (SELECT _ResourceGuid FROM Inv_InstalledSoftware WHERE InstallFlag = 1 AND (_SoftwareComponentGuid = ";
				relatedSql += "'" + softwareFilterItem.SoftwareResourceGuid.ToString() + "'";
				foreach (Guid relatedResourceGuid in softwareFilterItem.RelatedSoftwareResources)
				{
					relatedSql += " OR _SoftwareComponentGuid = '" + relatedResourceGuid.ToString() + "'";
				}
				relatedSql += "))";
			}

			// The head leaves the WHERE group open after the IsManaged test, so the clauses join
			// with AND and the tail closes the parentheses, the CDATA section and the XML
			// elements.
			string configurationXml = sqlHead + relatedSql + sqlTail;

			RawSqlDataSource ds = new RawSqlDataSource();
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(configurationXml);

			// The configuration string begins directly with its root element, so FirstChild is the
			// configuration element handed to FromXml.
			ds.FromXml(doc.FirstChild);
            filter.DataSource = ds;
			filter.Save();

			return true;
		}
		#endregion
	}
}
