using System;
using Brareza.DotNetLib;
using Brareza.TaskManagement.TaskTypes;
using System.Runtime.InteropServices;

namespace Brareza.TaskManagement.Jobs.Conditions
{
    [GuidAttribute("9858908d-9c46-40ad-bf5e-ec3ce74b97ab")]
    public abstract class BaseServerConditionTaskType : BrarezaTaskType
    {
        #region Overriden properties

        public override string JobNodeType
        {
            // The node type names its assembly, so it must change with the assembly it is
            // built into.
            get { return "Brareza.TaskManagement.Jobs.Conditions.ServerTaskConditionNode, Brareza"; }
        }

        #endregion
    }
}
