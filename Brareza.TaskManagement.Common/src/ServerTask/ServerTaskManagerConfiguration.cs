/*
 * Wraps the task execution engine settings in a serverTaskManager XML element. ToXml writes that
 * element around the engine's own output, and Create or FromXml reads it back.
 */
using System.Xml;
using Brareza.TaskManagement.Common.Execution.Engine;
using Brareza.DotNetLib.Xml;

namespace Brareza.TaskManagement.Common.ServerTask
{
    public class ServerTaskManagerConfiguration
    {
        /// <summary>
        /// Starts as a default engine configuration, so ToXml works on an instance never loaded
        /// from XML.
        /// </summary>
        private ServerTaskExecutionEngineConfiguration _taskExecutionEngine = new ServerTaskExecutionEngineConfiguration();

        public ServerTaskExecutionEngineConfiguration TaskExecutionEngine
        {
            get { return _taskExecutionEngine; }
            set { _taskExecutionEngine = value; }
        }

        public void ToXml(XmlTextWriter wr)
        {
            using (new ElementWriter(wr, "serverTaskManager"))
            {
                _taskExecutionEngine.ToXml(wr);
            }
        }

        public static ServerTaskManagerConfiguration Create(XmlNode node)
        {
            ServerTaskManagerConfiguration config = new ServerTaskManagerConfiguration();
            config.FromXml(node);

            return config;
        }

        public void FromXml(XmlNode itemElem)
        {
            // FromXml expects the parent of the serverTaskManager element, not that element
            // itself, and hands the found child to the engine configuration.
            XmlNode xnTMConfiguration = XmlNodeHelper.SelectSingleNode("serverTaskManager", itemElem);
            _taskExecutionEngine.FromXml(xnTMConfiguration);
        }
    }
}
