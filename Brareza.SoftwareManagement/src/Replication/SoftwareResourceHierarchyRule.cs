using System;
using System.Xml;
using System.Data.SqlClient;
using System.Runtime.InteropServices;
using Brareza.Common;
using Brareza.Common.Collections.Generic;
using Brareza.NS.DataAccessLayer;
using Brareza.NS;
using Brareza.NS.ItemManagement;
using Brareza.NS.ResourceManagement;
using Brareza.NS.Exceptions;
using Brareza.NS.Replication;
using Brareza.NS.Replication.Hierarchy;

namespace Brareza.SoftwareManagement.Replication
{
    /// <summary>
    /// {[Rule_Display_Name,SoftwareItemHierarchyRule]}
    /// </summary>
    [Serializable, Guid("55E15365-AF83-43b3-93FF-197576F0FA19")]
    public class SoftwareResourceHierarchyRule : ResourceDataHierarchyRule
    {
        private readonly GuidCollection relations = new GuidCollection();

        /// <summary>
        /// {[SoftwareResourceHierarchyRule_Relations,Relations]}
        /// </summary>
        public GuidCollection Relations { get { return relations; } }

        /// <summary>
        /// {[SoftwareResourceHierarchyRule_ResolveRules,Should be overrided]}
        /// </summary>
        /// <param name="node">{[SoftwareResourceHierarchyRule_ResolveRules_node,Information about the distribution server]}</param>
        /// <returns>{[SoftwareResourceHierarchyRule_ResolveRules_rt,Replication rules]}</returns>
        public override ReplicationRuleCollection ResolveRules(HierarchyNodeItem node)
        {
            // A null node is rejected before any rule is built.
            if (node == null)
                throw new BrireRenNullReferenceException();

            // Resources replicate when node and rule direction agree; related items and deletions
            // are added only for inbound.
            ReplicationRuleCollection rules = new ReplicationRuleCollection();
            // Replicate resources
            if ((node.Relationship == HierarchyNodeRelationship.Outbound && Direction == HierarchyReplicationDirection.Outbound) ||
                (node.Relationship == HierarchyNodeRelationship.Inbound && Direction == HierarchyReplicationDirection.Inbound))
            {
                // Resolve resources
                GuidCollection resources = ResolveResources(Resources);

                // Verification level
                int verificationLevel = 0;
                // Level 0 is passed whenever verification is disabled, whatever VerificationLevel
                // holds.
                if (VerificationEnabled)
                    verificationLevel = VerificationLevel;

                // Create replication rule
                ResourceDataReplicationRule dataRule = new ResourceDataReplicationRule(resources, DataClasses, verificationLevel);
                // Carries the relocation setting of the hierarchy rule into the data rule.
                dataRule.Relocate = base.IsRelocation;
                rules.Add(dataRule);
            }
            // Replicate dependencies
            if (node.Relationship == HierarchyNodeRelationship.Inbound && Direction == HierarchyReplicationDirection.Inbound)
            {
                // With no relations configured, no dependency rule is built, but deletions below
                // are still populated.
                if (relations.Count > 0)
                {
                    // Resolve dependencies
                    Set<Guid> dependencies = new Set<Guid>(5);
                    foreach (Guid relationGuid in relations)
                    {
                        // Resolve the relationInstance for item with given Guid
                        IItem relationItem;
                        // Relations whose item cannot be loaded are skipped rather than failing
                        // the rule.
                        if (!Item.TryGetItem<IItem>(relationGuid, out relationItem))
                            continue;

                        // This rule only supports software replication relations
                        ISoftwareReplicationRelation relation = relationItem as ISoftwareReplicationRelation;
                        if (relation == null)
                            continue;

                        try
                        {
                            // A null result adds nothing; the set removes duplicates shared by
                            // several relations.
                            GuidCollection i = relation.GetRelatedItems();
                            if (i != null)
                                dependencies.AddRange(i);
                        }
                        catch (Exception ex)
                        {
                            //This call back can trigger a code path that leads to an exception
                            //being thrown, so we need to catch it ourselves or the exception will
                            //bubble up from the 'foreach' above to the 'outer try catch' database
                            //replication task, and that will cause the entire replication task to fail.
                            Brareza.NS.Logging.EventLog.ReportException(String.Format("ResolveRules: GetRelatedItems failed for relation '{0}'.", relationGuid), ex);
                        }
                    }

                    // Create replication rule
                    if (dependencies.Count > 0)
                    {
                        // Added only when at least one related item was found, with a fresh rule
                        // Guid on each resolve.
                        StandardReplicationRule dependencyRule = new StandardReplicationRule(
                            Guid.NewGuid(),
                            ReplicationRuleType.Item,
                            ReplicationRuleTask.AddOrUpdateItem,
                            dependencies);

                        rules.Add(dependencyRule);
                    }
                }

                // Populate deletions for items the destination does not need
                StandardReplicationRule deletionRule =
                    HierarchyRuleHelper.PopulateItemDeletionsRule(node.ServerGuid, ReplicationRuleType.Item);
                // An empty deletion rule is not added.
                if (deletionRule.Guids.Count > 0)
                    rules.Add(deletionRule);
            }
            // May be empty when node and rule direction do not match.
            return rules;
        }

        /// <summary>
        /// {[SoftwareResourceHierarchyRule_OnFromXml,This method is used to initialize an instance of a derived class from its XML representation.]}
        /// </summary>
        /// <param name="itemNode">{[SoftwareResourceHierarchyRule_OnFromXml_itemNode,XML XmlNode]}</param>
        protected override void OnFromXml(XmlNode itemNode)
        {
            base.OnFromXml(itemNode);
            // The stored list is replaced only when the XML holds at least one relation; otherwise
            // the current relations stay.
            XmlNodeList subrelationNodes = itemNode.SelectNodes("relations/relation");
            if (subrelationNodes != null && subrelationNodes.Count > 0)
            {
                relations.Clear();
                foreach (XmlNode subrelationNode in subrelationNodes)
                {
                    // Throws on text that is not a Guid; duplicates are kept once.
                    Guid subrelationGuid = new Guid(subrelationNode.InnerText);
                    if (!relations.Contains(subrelationGuid))
                        relations.Add(subrelationGuid);
                }
            }
        }

        /// <summary>
        /// {[SoftwareResourceHierarchyRule_OnToXml,This method creates and returns a rule XmlNode from a rule instance.]}
        /// </summary>
        /// <param name="xmlBuilder">{[SoftwareResourceHierarchyRule_OnToXml_xmlBuilder,Xml writer]}</param>
        protected override void OnToXml(XmlTextWriter xmlBuilder)
        {
            base.OnToXml(xmlBuilder);
            // The relations element is written only when not empty, which matches OnFromXml
            // keeping its list for a missing element.
            if (relations.Count > 0)
            {
                xmlBuilder.WriteStartElement("relations");
                foreach (Guid relationGuid in relations)
                    xmlBuilder.WriteElementString("relation", relationGuid.ToString("B"));
                xmlBuilder.WriteEndElement();
            }
        }

        /// <summary>
        /// {[,This method should return resources to be replicated.]}
        /// </summary>
        /// <param name="resources">{[,The resource guids.]}</param>
        /// <returns>{[,The resource guids.]}</returns>
        protected virtual GuidCollection ResolveResources(GuidCollection resources)
        {
            // GetResources
            Set<Guid> result = new Set<Guid>(5);

            // Each entry is a resource type; the result holds resources of that type or any
            // derived type, each once.
            foreach (Guid resourceTypeGuid in resources)
            {
                // vResourceType does not have a relation to vResource, therefore it is quicker to start searching on base resource type 
                string GetResourcesSql = @"SELECT vResource.[Guid] AS 'Guid' FROM vResource
    INNER JOIN vItem ON vItem.[Guid] = vResource.[Guid]
    INNER JOIN ResourceTypeHierarchy ON ResourceTypeHierarchy.[ResourceTypeGuid] = vResource.[ResourceTypeGuid]
    INNER JOIN ResourceType ON ResourceType.[Guid] = vResource.[ResourceTypeGuid]
    LEFT JOIN Inv_Software_Component scDetails ON scDetails._ResourceGuid = vResource.[Guid]
    WHERE ResourceTypeHierarchy.[BaseResourceTypeGuid] = @ResourceType 
    AND vItem.[ProductGuid] NOT in ('AACD4DA3-AC4F-4F44-9477-EEE8D2DF323C','C6D19F78-1434-49AC-BEC8-D18255E99F57','B1338338-5575-4A27-9808-23BEC40D79FA','C6B52EC2-597C-4EFE-8830-B92F11888A4A')
    AND (scDetails.PMImport IS NULL OR scDetails.PMImport = 0)
    ORDER BY ResourceType.[Name]";

                // ReadNonEmptyGuid runs per row and skips null or empty Guids.
                DatabaseAbilities.ExecuteContainer(GetResourcesSql, result, ReadNonEmptyGuid, "@ResourceType", resourceTypeGuid);
            }
            return new GuidCollection(result);
        }

        /// <summary>
        /// {[SoftwareResourceHierarchyRule_ReadNonEmptyGuid,Read non empty guid]}
        /// </summary>
        /// <param name="reader">{[SoftwareResourceHierarchyRule_ReadNonEmptyGuid_reader,Reader]}</param>
        /// <param name="container">{[SoftwareResourceHierarchyRule_ReadNonEmptyGuid_container,Container of non empty guid]}</param>
        private static void ReadNonEmptyGuid(SqlDataReader reader, Set<Guid> container)
        {
            // Read the guid
            Guid guid = !reader.IsDBNull(0) ? reader.GetGuid(0) : Guid.Empty;

            // Guid are empty (at least for some machines)
            if (guid != Guid.Empty)
                container.Add(guid);
        }
    }
}
