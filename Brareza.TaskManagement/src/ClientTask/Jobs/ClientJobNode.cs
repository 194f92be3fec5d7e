using System.Runtime.InteropServices;
using Brareza.TaskManagement.Jobs;

namespace Brareza.TaskManagement.ClientTask.Jobs
{
    /// <summary>
    /// Defines a <see cref="ClientJob"/>.
    /// </summary>
    [Guid("581276e1-bc05-4c98-80a5-fc6b5de5610b")]
    public class ClientJobNode : ServerJobRoot
    {
        /// <summary>
        /// Class name of the ClientJobExecRoot node
        /// </summary>
		public override string ExecHandlerNodeType
		{
			// The execution handler lives in another assembly and is loaded by this fully
			// qualified name, so the type name and version must match what is deployed.
			get { return "Brareza.ClientTask.Server.Jobs.ClientJobExecRoot, Brareza.ClientTask.Server, Version=8.0.0.0, Culture=neutral, PublicKeyToken=99b1e4cc0d03f223"; }
		}

        /// <summary>
        /// URL to icon for Root Display Node
        /// </summary>
        protected override string RootIconUrl
        {
            get { return "/Brareza/TaskManagement/ClientTask/images/icn20clienttask.gif"; }
        }

        /// <summary>
        /// Constructor for the client job
        /// </summary>
        public ClientJobNode()
        {
        }

        /// <summary>
        /// Determines whether a parameter is filter and should not be part
        /// of input requirements IPageInputContainer
        /// </summary>
        /// <param name="paramName">parameter to check</param>
        /// <returns>Returns true if the parameter is a built-in parameter
        /// for the client job. These parameters should not be exposed in
        /// the input requirements. Returns false if the parameter is a
        /// parameter create by the job designer.</returns>
        protected override bool IsFilteredParam(string paramName)
        {
            // Parameters whose names start with "@" are treated as built-in and kept out of the
            // required input. An empty name yields -1 and is kept; a null name throws.
            return (0 == paramName.IndexOf("@"));
        }
    }
}
