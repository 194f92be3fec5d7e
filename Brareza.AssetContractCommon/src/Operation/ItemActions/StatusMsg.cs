using System;
using Brareza.WebControls;

namespace Brareza.AssetContractCommon.Operation.ItemActions
{
    /// <summary>
    /// A status message (type and text) returned by an item action.
    /// </summary>
    [Serializable]
    public class StatusMsg
    {
        private StatusType m_type;
        private string m_msg;

        public StatusMsg(StatusType type, string msg)
        {
            m_type = type;
            m_msg = msg;
        }

        public StatusType Type
        {
            get { return m_type; }
        }

        public string Msg
        {
            get { return m_msg; }
        }
    }
}
