/*
 * Defines a Wake-on-LAN client task built on the client task server's shutdown handler. It
 * registers that handler under ".NETCLR Client Task Server" and writes fixed advanced properties
 * with sendWakeOnLanOnly set to True. It declares the handler keys for Windows, Windows CE and Mac
 * OS X. Execution is the base behaviour wrapped in a profiling scope.
 */
using Brareza.TaskManagement.ClientTask;
using Brareza.TaskManagement.Common.ClientTask;

using System.Xml;
using Brareza.Profiling.CodeProfiling;
using Brareza.TaskManagement;
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.Common.Execution;
using Brareza.TaskManagement.ServerTasks;

namespace Brareza.SoftwareManagement.ClientTasks
{
    [System.Runtime.InteropServices.GuidAttribute("78dc369b-0a90-4764-a9bb-3a9db0fcfb42")]
    public class WakeOnLan : OnlineClientTask
    {
        /// <summary>
        /// Name of a runtime setting and a default of 60 minutes. Both are static and not readonly.
        /// </summary>
        internal static string WolTaskMaxRuntimeSettingName = "WolTaskMaxRuntimeMinutes";
        internal static int DefaultWolTaskMaxRuntimeMinutes = 60;

        
        protected override void OnGetClientTaskHandlerList(ClientAgentHandlerCollection handlerList)
        {
            base.OnGetClientTaskHandlerList(handlerList);
            // Added after the base entries; the key names the handler host and the value is the
            // handler's assembly-qualified type name.
            handlerList.Add(".NETCLR Client Task Server", "Brareza.ClientTask.Server.Tasks.ShutdownTaskHandler, Brareza.ClientTask.Server, Version=7.0.1000.0, Culture=neutral, PublicKeyToken=99b1e4cc0d03f223");
        }

        protected override void OnSaveAdvancedProperties(XmlTextWriter wr)
        {
            base.OnSaveAdvancedProperties(wr);
            // All values are constants, so every instance writes the same shutdownAdvanced
            // element; "True" and "true" are written exactly as given.
            wr.WriteStartElement("shutdownAdvanced");
                wr.WriteAttributeString("useDefaultPort", "true");
                wr.WriteAttributeString("port", "50200");
                wr.WriteAttributeString("sendWakeOnLanOnly", "True");
            wr.WriteEndElement();
        }
        
        public override TaskEditControlClassGuid TaskEditControl
        {
            get {return new TaskEditControlClassGuid(System.Guid.Empty); }
        }

        public override TaskTypeItemGuid TaskTypeItem
        {
            get {return new TaskTypeItemGuid("ccdd3609-1d53-4f23-9293-0310f8dfd227"); }
        }

        /// <summary>
        /// Returns list of platforms that are supported by the task
        /// </summary>
        public override Brareza.TaskManagement.Common.ClientTask.Platforms.PlatformInformationCollection SupportedAgentPlatforms
        {
            get
            {
                Brareza.TaskManagement.Common.ClientTask.Platforms.PlatformInformationCollection platforms = new Brareza.TaskManagement.Common.ClientTask.Platforms.PlatformInformationCollection();
                // The handler keys come from this task's own handler list, so any handler added
                // above appears on each platform.
                Brareza.TaskManagement.Common.ClientTask.ClientAgentHandlerCollection handlerList = this.ClientTaskHandlerList;
                System.Collections.Specialized.StringCollection handlers = new System.Collections.Specialized.StringCollection();
                foreach (string handler in handlerList.Keys)
                {
                    handlers.Add(handler);
                }
                platforms.Add(new Brareza.TaskManagement.Common.ClientTask.Platforms.PlatformInformation(Brareza.TaskManagement.Common.ClientTask.Platforms.PlatformType.Windows, handlers));
                platforms.Add(new Brareza.TaskManagement.Common.ClientTask.Platforms.PlatformInformation(Brareza.TaskManagement.Common.ClientTask.Platforms.PlatformType.WindowsCE, handlers));
                platforms.Add(new Brareza.TaskManagement.Common.ClientTask.Platforms.PlatformInformation(Brareza.TaskManagement.Common.ClientTask.Platforms.PlatformType.MacOsX, handlers));
                return platforms;
            }
        }

        protected override ExecutionResult OnExecute(IServerTaskExecutionInstance instance)
        {
            // The using block closes the profiling scope even if the base execution throws; the
            // base result is returned unchanged.
            using (CodeProfiler.StartProfiling("WakeOnLan", "OnExecute"))
            {
                return base.OnExecute(instance);
            }
        }
    }
}
