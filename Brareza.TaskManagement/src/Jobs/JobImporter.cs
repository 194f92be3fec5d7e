/*
 * Converts older job-script XML into the current job node tree and writes it back. UpdateXml first
 * remaps old GUIDs across the item's XML. It then parses the jobScript's root "node" element
 * recursively, dispatching on each element's designerType attribute. ParseJobRoot stores the root
 * in the shared JobParseInfo before parsing children, so condition nodes further down can add
 * entries to the root's input parameter map. Each condition is rebuilt as a newly created
 * condition task that compares an output of an earlier task node.
 */
using System;
using System.Xml;

using Brareza.NS.ItemManagement;
using Brareza.TaskManagement.Common.Jobs;
using Brareza.TaskManagement.Common.Execution;
using Brareza.TaskManagement.ClientTask.Jobs;
using Brareza.TaskManagement.ClientTask.Jobs.Conditions;
using Brareza.TaskManagement.ClientTask.Jobs.Conditions.HelperTasks;
using Brareza.TaskManagement.Jobs.Conditions;

using cltasks = Brareza.TaskManagement.ClientTask.Jobs;
using cltcond = Brareza.TaskManagement.ClientTask.Jobs.Conditions;
using srvcond = Brareza.TaskManagement.Jobs.Conditions;
using Brareza.DotNetLib.Collections;
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.Constants;

namespace Brareza.TaskManagement.Jobs
{
	public static class JobImporter
	{
		/// <summary>
		/// Parse state shared by every recursive call for one document.
		/// </summary>
		internal class JobParseInfo
		{
			/// <summary>
			/// Set by ParseJobRoot and read by ConfigurePreviousReturnCondition when registering
			/// previous-task output parameters.
			/// </summary>
			internal BaseJobRoot m_root;
			internal System.Xml.XmlNode m_jobScriptNode;
			
			internal JobParseInfo(BaseJobRoot root)
			{
			}
		}

		public static void UpdateXml(XmlNode itemNode)
		{
			// The remap runs on the raw text before parsing, so every GUID read during parsing is
			// already the current one.
			itemNode.InnerXml = JobImportHelper.ConvertOldGuids(itemNode.InnerXml);

			XmlNode jobScriptNode = itemNode.SelectSingleNode("jobScript");
			if ( ! (null == jobScriptNode))
			{
				BaseJobRoot root = Parse60JobDocument(jobScriptNode);
				// Replaces the jobScript content with the serialized form of the rebuilt tree.
				jobScriptNode.InnerXml = root.ToXml();
			}
		}
		
		public static BaseJobRoot Parse60JobDocument(System.Xml.XmlNode jobScriptNode)
		{
			JobParseInfo info = new JobParseInfo(null);
			info.m_jobScriptNode = jobScriptNode;

			XmlNode rootNode = jobScriptNode.SelectSingleNode("node");
			
			// The "as" cast yields null if the top node parses to a node that is not a
			// BaseJobRoot.
			return ParseJobNode(rootNode, null, info) as BaseJobRoot;
		} 

		static BaseJobNode CreateNode(XmlNode node, Type type, IBaseJobNodeContainer parent)
		{
			// Builds the concrete node from the given Type. The node must be an XmlElement,
			// otherwise the cast for its guid attribute throws.
			BaseJobNode retVal = (BaseJobNode) type.Assembly.CreateInstance(type.FullName);
			retVal.JobNodeGuid = new JobNodeGuid(((XmlElement) node).GetAttribute("guid"));
			retVal.Parent = parent;
			return retVal;
		}
		
		static BaseJobNode ParseJobNode(XmlNode node, IBaseJobNodeContainer parent, JobParseInfo info)
		{
			BaseJobNode job;

			// Matching is by substring and the first match wins, so the order matters. The
			// specific "Brareza.ClientTask.Jobs.*ConditionNode," checks come before the broader
			// "InCollection," and "ServerPreviousReturnValueConditionNode," checks. Any unmatched
			// designer type aborts the whole import.
			string designerType = ((XmlElement) node).GetAttribute("designerType");

			if (-1 != designerType.IndexOf("ClientJobNode,"))
			{
				job = ParseJobRoot(node, typeof(cltasks.ClientJobNode), info);
			}
			else if (-1 != designerType.IndexOf("ServerJobRoot,"))
			{
				job = ParseJobRoot(node, typeof(ServerJobRoot), info);
			}
			else if (-1 != designerType.IndexOf("ClientIfThenElseJobNode,"))
			{
				job = ParseIfThenElseJobNode(node, typeof(cltcond.ClientIfThenElseJobNode), parent, info);
			}
			else if (-1 != designerType.IndexOf("ServerIfThenElseJobNode,"))
			{
				job = ParseIfThenElseJobNode(node, typeof(Conditions.ServerIfThenElseJobNode), parent, info);
			}
			else if (-1 != designerType.IndexOf("Brareza.ClientTask.Jobs.PreviousReturnValueConditionNode,"))
			{
				job = ParsePreviousReturnValueConditionNode(node, typeof(cltcond.ClientTaskConditionNode), parent, info);
			}
			else if (-1 != designerType.IndexOf("ServerPreviousReturnValueConditionNode,"))
			{
				job = ParsePreviousReturnValueConditionNode(node, typeof(srvcond.ServerTaskConditionNode), parent, info);
			}
			else if (-1 != designerType.IndexOf("ClientJobNodeGroup,"))
			{
				job = ParseJobNodeGroup(node, typeof(cltasks.ClientJobNodeGroup), parent, info);
			}
			else if (-1 != designerType.IndexOf("ServerJobNodeGroup,"))
			{
				job = ParseJobNodeGroup(node, typeof(Conditions.ServerJobNodeGroup), parent, info);
			}
			else if (-1 != designerType.IndexOf("Brareza.ClientTask.Jobs.ComputerInCollectionConditionNode,"))
			{
				job = ParseComputerInCollectionConditionNode(node, typeof(cltcond.ClientTaskConditionNode), parent, info);
			}
			else if (-1 != designerType.IndexOf("InCollection,"))
			{
				job = ParseComputerInCollectionConditionNode(node, typeof(srvcond.ServerTaskConditionNode), parent, info);
			}
			else if (-1 != designerType.IndexOf("ClientTaskJobNode,"))
			{
				job = ParseTaskJobNode(node, typeof(cltasks.ClientTaskJobNode), parent, info);
			}
			else if (-1 != designerType.IndexOf("ServerTaskJobNode,"))
			{
				job = ParseTaskJobNode(node, typeof(ServerTaskJobNode), parent, info);
			}
			else
			{
				throw new Exception(string.Format("Unknown node type {0}", designerType));
			}

			return job;
		}

		static BaseJobNode ParseTaskJobNode(XmlNode node, Type type, IBaseJobNodeContainer parent, JobParseInfo info)
		{
			// The task node only takes the taskVersionGuid attribute from its "execute" child
			// element.
			BaseTaskJobNode job = (BaseTaskJobNode) CreateNode(node, type, parent);

			XmlNode exhibitNode = Brareza.DotNetLib.Xml.XmlNodeHelper.SelectSingleNode("execute", node);
			job.TaskVersionGuid = new TaskVersionGuid(Brareza.DotNetLib.Xml.XmlNodeHelper.GetAttrGuid(exhibitNode, "taskVersionGuid"));

			return job;
		}

		static BaseJobNode ParseComputerInCollectionConditionNode(XmlNode node, Type type, IBaseJobNodeContainer parent, JobParseInfo info)
		{
			BaseJobConditionNode retVal = (BaseJobConditionNode) CreateNode(node, type, parent);

			XmlNode collNode = Brareza.DotNetLib.Xml.XmlNodeHelper.SelectSingleNode("collection", node);
			Guid collGuid = Brareza.DotNetLib.Xml.XmlNodeHelper.GetAttrGuid(collNode, "guid");

			ComputerInCollectionTask task;

			if (type == typeof(cltcond.ClientTaskConditionNode))
			{
				task = new ComputerInCollectionTask();
			}
			else
			{
				throw new Exception("The ComputerInCollectionTask is only for Client Jobs");
			}

			task.Name = task.GetType().Name;
			
			task.CollectionGuid = new NSItemGuid(collGuid);
			// Create must come before task.Guid is read, which happens below.
			task.Create(Brareza.TaskManagement.Constants.Guids.Product);

			ClientTaskJobNode execTaskNode = new ClientTaskJobNode();
			execTaskNode.Parent = parent.Parent;
			execTaskNode.TaskVersionGuid = new TaskVersionGuid(task.Guid);
			parent.Parent.AddNode(execTaskNode);

			//Now configure the condition
			ConfigurePreviousReturnCondition(retVal, type, info, execTaskNode, "@Success", bool.TrueString);

			return retVal;
		}

		static BaseJobNode ParseJobNodeGroup(XmlNode node, Type type, IBaseJobNodeContainer parent, JobParseInfo info)
		{
			BaseJobNodeGroup group = (BaseJobNodeGroup) CreateNode(node, type, parent);

			XmlNodeList subNodeList = node.SelectNodes("subNodes/node");
			foreach (XmlNode subNode in subNodeList)
			{
				group.SubNodes.Add(ParseJobNode(subNode, group, info));
			}

			return group;
		}

		static BaseJobConditionNode ParsePreviousReturnValueConditionNode(XmlNode node, Type type, IBaseJobNodeContainer parent, JobParseInfo info)
		{
			BaseJobConditionNode retVal = (BaseJobConditionNode) CreateNode(node, type, parent);

			IBaseTaskJobNode prevJobTask = FindPreviousTask(parent);
			if (null == prevJobTask)
			{
				throw new Exception("Cannot find previous task for previous return value condition task.");
			}

			string propertyName = string.Empty;
			string propertyValue = string.Empty;
			
			XmlNode infoNode = Brareza.DotNetLib.Xml.XmlNodeHelper.SelectSingleNode("info", node);
			int prevReturnType = Brareza.DotNetLib.Xml.XmlNodeHelper.GetAttrInt(infoNode, "type");

			if (1 == prevReturnType)
			{
				propertyName = "@ReturnValue";
				propertyValue = Brareza.DotNetLib.Xml.XmlNodeHelper.GetAttr(infoNode, "returnCode");
			}
			else
			{
				propertyName = "@Success";
				propertyValue = (0 == string.Compare("0", Brareza.DotNetLib.Xml.XmlNodeHelper.GetAttr(infoNode, "successOrFailure")))
					? bool.TrueString
					: bool.FalseString;
			}

			ConfigurePreviousReturnCondition(retVal, type, info, prevJobTask, propertyName, propertyValue);

			return retVal;
		}
		
		/// <summary>
		/// Creates a client or server previous-return-value task, chosen by the node type, with one
		/// Output-equals entry. The condition node is then pointed at that task's GUID. Finally,
		/// the compared output is registered as an input of the condition node in the root's input
		/// parameter map.
		/// </summary>
		static void ConfigurePreviousReturnCondition(BaseJobConditionNode retVal, Type type, JobParseInfo info, IBaseTaskJobNode previousTask, string outputProperty, string outputValue)
		{
			srvcond.IPreviousReturnValueTask condition;

			if (type == typeof(cltcond.ClientTaskConditionNode))
			{
				condition = new cltcond.ClientPreviousReturnValueTask();
			}
			else
			{
				condition = new srvcond.ServerPreviousReturnValueTask();
			}

			BaseConditionEntry condEntry = new BaseConditionEntry();
			condEntry.Condition = ConditionLineType.Output;
			condEntry.Operator = ConditionOperator.Equals;
			// For example, "<previous node guid>.@Success" is compared against "True".
			condEntry.Output = string.Format("{0}.{1}", previousTask.JobNodeGuid, outputProperty);
			condEntry.Value = outputValue;

			condition.PrevReturnConfig.ConditionList.Add(condEntry);

			condition.Name = condition.GetType().Name;
			condition.Create(Brareza.TaskManagement.Constants.Guids.Product);

			retVal.TaskVersionGuid = new TaskVersionGuid(condition.Guid);

			// Need use the previous task output. So create a PreviousTaskOutputParameter and 
			//  put it in the input map for this condition.
			ParameterValueCollection paramValueCollection;
			// Relies on info.m_root, which ParseJobRoot sets before any sub-node is parsed. The
			// condition node's collection is created on first use.
			if ( ! info.m_root.InputParameterMap.TryGetValue(retVal.JobNodeGuid, out paramValueCollection))
			{
				paramValueCollection = new ParameterValueCollection();
				info.m_root.InputParameterMap[retVal.JobNodeGuid] = paramValueCollection;
			}

			// The key is "<guid>_<property>", so a repeated reference to the same output
			// overwrites the entry rather than adding a second one.
			paramValueCollection[String.Format("{0}_{1}", previousTask.JobNodeGuid, outputProperty)] = new PreviousTaskOutputParameterValue(previousTask.JobNodeGuid, outputProperty);
		}

		/// <summary>
		/// This method finds the first task node in a job tree, assuming the previous tree topology for jobs (a flat structure)
		/// If a task is not found on the current level of the "tree", it searches up until a task is found on a node up the "tree"
		/// </summary>
		/// <param name="parent">The top level job container used when parsing the XML job scrip</param>
		static IBaseTaskJobNode FindPreviousTask(IBaseJobNodeContainer parent)
		{
			// GetAllNodes fills the list from this container. The backward scan picks the last
			// task node in list order that is not also a condition node. If none is found here,
			// the search moves to the parent container. Null comes back only when no container up
			// to the top holds one, and the caller turns that into an exception.
			IBaseTaskJobNode previousTask = null;
			
			//First assume to be a flat tree with all task nodes on the same level
			System.Collections.Generic.List<IBaseJobNode> nodes = new System.Collections.Generic.List<IBaseJobNode>();
			parent.GetAllNodes(nodes);
			
			for (int i = nodes.Count-1; i > -1; i--)
			{
				if (nodes[i] is IBaseTaskJobNode && !(nodes[i] is IBaseJobConditionNode))
				{
					previousTask = nodes[i] as IBaseTaskJobNode;
					break;
				}
			}

			//It's not, so go up one "tree" level to find another task node
			if (previousTask == null && parent.Parent != null)
				previousTask = FindPreviousTask(parent.Parent);
			
			return previousTask;
		}
		
		static BaseIfThenElseJobNode ParseIfThenElseJobNode(XmlNode node, Type type, IBaseJobNodeContainer parent, JobParseInfo info)
		{
			// Sub-nodes are parsed with this node as their parent. That is why a condition's
			// parent.Parent is the container holding the if-then-else node.
			BaseIfThenElseJobNode job = (BaseIfThenElseJobNode) CreateNode(node, type, parent);

			XmlNodeList subNodeList = node.SelectNodes("ifSubNodes/node");
			// The three sub-nodes are taken in order as condition, then-group and else-group. The
			// casts below throw if their parsed types do not match.
			if (3 != subNodeList.Count)
			{
				throw new Exception("IfThenElseJobNode does not have 3 sub-nodes.  Don't know how to parse.");
			}

			job.Condition = (IBaseJobConditionNode) ParseJobNode(subNodeList[0], job, info);
			job.ThenGroup = (IBaseJobNodeContainer) ParseJobNode(subNodeList[1], job, info);
			job.ElseGroup = (IBaseJobNodeContainer) ParseJobNode(subNodeList[2], job, info);

			return job;
		}

		static BaseJobRoot ParseJobRoot(XmlNode node, Type type, JobParseInfo info)
		{
			BaseJobRoot job = (BaseJobRoot) CreateNode(node, type, null);
			// Must be set before the sub-nodes are parsed, because conditions among them write
			// into this root's InputParameterMap.
			info.m_root = job;
			
			XmlNode inputMapNode = node.SelectSingleNode("inputMap");
			if ( ! (null == inputMapNode))
			{
				// Type names are rewritten in the XML before deserialization, so the new types
				// resolve when FromXml reads them.
				FixupInputMapXml(inputMapNode);
				job.InputParameterMap =  JobInputParameterMap.FromXml(new XmlNodeReader(inputMapNode));
			}
			
			XmlNodeList subNodeList = node.SelectNodes("subNodes/node");
			foreach (XmlNode subNode in subNodeList)
			{
				job.SubNodes.Add(ParseJobNode(subNode, job, info));
			}

			return job;
		}

		/// <summary>
		/// Rewrites old type references in every input/params/param type attribute. Only values
		/// containing "Brareza." are changed.
		/// </summary>
		static void FixupInputMapXml(XmlNode inputMapNode)
		{
			XmlNodeList inputList = inputMapNode.SelectNodes("input");
			foreach (XmlNode input in inputList)
			{
				XmlNodeList paramList = input.SelectNodes("params/param");
				foreach (XmlNode param in paramList)
				{
					// Throws if a param has no type attribute. Only values that mention
					// "Brareza." are rewritten.
					string ptype = param.Attributes["type"].Value;
					if (!string.IsNullOrEmpty(ptype)
						&& -1 != ptype.IndexOf("Brareza.", StringComparison.OrdinalIgnoreCase))
					{
						ptype = ptype.Replace("Brareza.ClientTask.Common.ClientTaskCompletionRequirements",
                            typeof(Brareza.TaskManagement.Common.ClientTask.ClientTaskCompletionRequirements).FullName);
						// The trailing comma limits this replacement to the assembly-name part of
						// the type string.
						ptype = ptype.Replace("Brareza.ClientTask.Common,", "Brareza.TaskManagement.Common,");

						int versionIndex = ptype.IndexOf("6.0.");
						if (-1 != versionIndex)
						{
							int firstCommaIndex = ptype.IndexOf(',', versionIndex);
							if (-1 != firstCommaIndex)
							{
								ptype = ptype.Substring(0, versionIndex) + "8.0.0.0" + ptype.Substring(firstCommaIndex);
							}
						}
						
						param.Attributes["type"].Value = ptype;
					}
				}
			}
		}
	}	// end of	JobImporter
}	// end of	Brareza.TaskManagement.Jobs
