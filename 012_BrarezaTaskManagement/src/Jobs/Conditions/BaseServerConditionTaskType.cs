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
            // The node type is a fully qualified assembly name, so it must change with the
            // assembly version or key.
            get { return "Brareza.TaskManagement.Jobs.Conditions.ServerTaskConditionNode, Brareza.TaskManagement, Version=7.0.1000.0, Culture=neutral, PublicKeyToken=99b1e4cc0d03f223"; }
        }

        #endregion
    }
}
