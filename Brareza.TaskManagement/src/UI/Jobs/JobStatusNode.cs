/*
 * Represents one line of the job status tree: a display node, the task instance matched to it if
 * any, its depth and whether it is the flagged last node. Initialize builds the subtree
 * recursively from a display node tree and the instance map. ToXml writes each node as an item
 * element followed by its descendants, so the output is a flat list in depth-first order, with
 * depth shown only as indentation.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Web;
using System.Xml;
using Brareza.DotNetLib.Xml;
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.Common.Jobs;
using Brareza.TaskManagement.Data;

namespace Brareza.TaskManagement.UI.Jobs
{
	public class JobStatusNode
	{
		protected ITaskExecutionInstance m_taskInstance;

		protected JobDisplayNode m_jobDisplayNode;

		public int Depth
		{
			set{m_depth = value;}
			get{return m_depth;}
		}

		public bool IsLastNodeWithStatus
		{			
			set{m_bIsLastNodeWithStatus = value;}
			get{return m_bIsLastNodeWithStatus;}
		}

		protected JobStatusNodeCollection m_subNodes = new JobStatusNodeCollection();

		protected bool m_bIsLastNodeWithStatus;

		protected int m_depth;

		public JobDisplayNode JobDisplayNode
		{
			get
			{
				return m_jobDisplayNode;
			}
		}

		public JobStatusNodeCollection SubNodes
		{
			get
			{
				return m_subNodes;
			}
		}

		public string DrilldownUrl
		{
			get
			{
				if( m_taskInstance == null )
				{
					return "";
				}

				return m_taskInstance.StatusDrilldownUrl;
			}
		}

		public string Progress
		{
			get
			{
				if( m_taskInstance != null )
				{
					return m_taskInstance.Progress;
				}
				return string.Empty;
			}
		}

		/// <summary>
		/// Succeeded and failed instances get their own icons whatever the flag says. Any other
		/// status, or no instance, shows the arrow only on the flagged node and otherwise returns
		/// an empty string.
		/// </summary>
		public string StatusIconUrl
		{
			get
			{
				string sIconUrl = "";
					
				if( m_taskInstance != null )
				{
					if( m_taskInstance.InstanceStatus.IsSucceeded() )
					{
						sIconUrl = "/Brareza/images/icnBtnOK2.gif";
					}
					else if( m_taskInstance.InstanceStatus.IsFailed() )
					{
						sIconUrl = "/Brareza/images/icnDelete.gif";
					}
					else
					{
						if( IsLastNodeWithStatus )
						{
							sIconUrl = "/Brareza/images/icnArrowRight.gif";
						}
					}
				}
				else
				{
					if( IsLastNodeWithStatus )
					{
						sIconUrl = "/Brareza/images/icnArrowRight.gif";
					}
				}
				return sIconUrl;
			}
		}


		/// <summary>
		/// NodeID is checked before SecondaryNodeID, so a node matching both takes the NodeID's
		/// instance. lastNodeGuid is set before the children are visited, so a matched descendant
		/// overrides its parent.
		/// </summary>
		public void Initialize(Dictionary<JobNodeGuid, ITaskExecutionInstance> jobNodeMap, JobDisplayNode node, ref JobNodeGuid lastNodeGuid, int depth)
		{
			m_depth = depth;
			if( jobNodeMap.ContainsKey(node.NodeID) )
			{
				m_taskInstance = jobNodeMap[node.NodeID];
				lastNodeGuid = node.NodeID;
			}
			else if( jobNodeMap.ContainsKey(node.SecondaryNodeID) )
			{
				m_taskInstance = jobNodeMap[node.SecondaryNodeID];
				lastNodeGuid = node.SecondaryNodeID;
			}
			m_jobDisplayNode = node;

			for( int i = 0; i < node.SubNodes.Count; i++ )
			{
				JobStatusNode jobStatusNode = new JobStatusNode();
				jobStatusNode.Initialize(jobNodeMap, node.SubNodes[i], ref lastNodeGuid, depth + 1);
				SubNodes.Add(jobStatusNode);
			}
		}

		public void ToXml(XmlTextWriter wr, JobNodeGuid lastNodeGuid)
		{
			// The item element closes before the children are written, so in the output the
			// children are siblings of it, not nested inside it.
			using( new ElementWriter(wr, "item") )
			{
				wr.WriteAttributeString("drilldownUrl", DrilldownUrl);
				// true when no instance was matched to this display node.
				wr.WriteAttributeString("skipped", (m_taskInstance == null ? "true" : "false"));

				using( new ElementWriter(wr, "icon") )
				{
					string sIconUrl = StatusIconUrl;
					if( sIconUrl.Length == 0 )
					{
						// CDATA keeps the markup as raw text; an empty icon URL writes a
						// non-breaking space instead of an img tag.
						wr.WriteCData("&nbsp;");
					}
					else
					{
						wr.WriteCData(String.Format("<img src='{0}'>", sIconUrl));
					}
				}

				using( new ElementWriter(wr, "viewHtml") )
				{
					string sIndent = "";
					// Three non-breaking spaces per level, e.g. depth 2 gives six.
					for( int i = 0; i < m_depth; i++ )
					{
						sIndent += "&nbsp;&nbsp;&nbsp;";
					}
					// The icon URL and the text are HTML-encoded; the indent is not encoded
					// because it is already markup.
					wr.WriteCData( String.Format("<table width='100%' cellpadding='0' cellspacing='0'><tr><td width='1' style='padding-right: 4px'><nobr>{0}<img src='{1}'></nobr></td><td>{2}</td></tr></table>", sIndent, HttpUtility.HtmlEncode(m_jobDisplayNode.IconUrl), HttpUtility.HtmlEncode(m_jobDisplayNode.Text) ) );
				}
				
				using( new ElementWriter(wr, "statusHtml") )
				{
					string sStatus = "&nbsp;";
					if( m_taskInstance != null )
					{
						sStatus = HttpUtility.HtmlEncode(m_taskInstance.Progress);
					}
					wr.WriteCData(String.Format("<span>{0}</span>", sStatus));
				}
			}
			for( int i = 0; i < m_subNodes.Count; i++ )
			{
				m_subNodes[i].ToXml(wr, lastNodeGuid);
			}
		}

		/// <summary>
		/// Compares only NodeID, not SecondaryNodeID, and returns the first match in depth-first
		/// order, or null.
		/// </summary>
		public JobStatusNode FindNode( Guid nodeGuid )
		{
			if( JobDisplayNode.NodeID == nodeGuid  )
			{
				return this;
			}


			return m_subNodes.FindNode(nodeGuid);
		}
	}

	/// <summary>
	/// Typed list over CollectionBase. FindNode tries each child subtree in order and returns null
	/// when the collection is empty or nothing matches.
	/// </summary>
	public class JobStatusNodeCollection : CollectionBase
	{
		public JobStatusNode this[int index]
		{
			get
			{
				return (JobStatusNode)InnerList[index];
			}
		}

		public int Add( JobStatusNode node)
		{
			return InnerList.Add(node);
		}

		public JobStatusNode FindNode( Guid nodeGuid )
		{
			JobStatusNode jsn = null;
			foreach( JobStatusNode node in InnerList )
			{
			 jsn = node.FindNode(nodeGuid);
			 if( jsn != null )
			 {
				 break;
			 }
			}
			return jsn;
		}
	}
}
