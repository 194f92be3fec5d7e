using System;
using System.Runtime.InteropServices;
using Brareza.NS.Utilities;
using Brareza.TaskManagement.Common.ClientTask;
using Brareza.TaskManagement.DisplayTypes;

namespace Brareza.TaskManagement.ClientTask.DisplayTypes
{
    // The completion requirements of a client task (how many computers, within what time).
    [GuidAttribute("25df2b05-1964-4b46-9f60-8417b103d8cc")]
    public class ClientTaskCompletionRequirementsDisplayType : BasePropertyDisplayType
    {
        static private readonly BrarezaResourceManager _rm = BrarezaResourceManager.GetResourceManager(typeof(ClientTaskCompletionRequirementsDisplayType));

        static private readonly Guid _displayTypeItemGuid = new Guid("f29ebc8f-1f97-426f-8be9-7c73dc5374a6");
        static public Guid DisplayTypeItemGuid
        {
            get { return _displayTypeItemGuid; }
        }

        public override string DisplayName
        {
            get { return _rm.GetString("typename"); }
        }

        public override Type FrameworkType
        {
            get { return typeof(ClientTaskCompletionRequirements); }
        }

        public override Type[] CanConvertFrom
        {
            get { return new Type[] { typeof(ClientTaskCompletionRequirements) }; }
        }

        public override object Convert(object from)
        {
            return (ClientTaskCompletionRequirements)from;
        }
    }
}
