using System.Collections.Generic;
using System.Xml;

namespace Brareza.TaskManagement.Common.Jobs
{
	public interface IBaseJobNode
	{
		JobNodeGuid JobNodeGuid { get; set; }
		IBaseJobNodeContainer Parent { get; set; }
		string LoadTypeAttribute { get; set; }
		void AddDisplayNodes(JobDisplayNode node);
		IBaseJobNode FindNode(JobNodeGuid nodeID);
		void GetAllNodes(List<IBaseJobNode> nodeList);
		void FromXml(XmlReader r);
		void ToXml(XmlTextWriter wr);
	}
}
