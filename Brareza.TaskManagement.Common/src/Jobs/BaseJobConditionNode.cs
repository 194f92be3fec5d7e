/*
 * Base for condition nodes in a job: it turns off UseAvailableOutput, adds no display nodes, and
 * leaves GetDescription, which takes a description type and the job root, to subclasses.
 */
using System;
using System.Runtime.InteropServices;

using Brareza.DotNetLib;

namespace Brareza.TaskManagement.Common.Jobs
{
	/// <summary>
	/// Summary description for BaseJobConditionNode.
	/// </summary>
	[Guid( "6763ee28-8f09-42d2-88f7-ad150d6a43da" )]
	public abstract class BaseJobConditionNode : BaseTaskJobNode, IBaseJobConditionNode
	{
		public override bool UseAvailableOutput
		{
			get
			{
				return false;
			}
		}

		public override void AddDisplayNodes( JobDisplayNode node )
		{
		}

		public BaseJobConditionNode()
		{
		}

		#region IBaseJobConditionNode Members
		public abstract string GetDescription( JobConditionDescriptionType type, BaseJobRoot root );
		#endregion
	}
}
