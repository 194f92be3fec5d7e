/*
 * Label that shows a task's status messages: Initialize looks up the named output property and, if
 * it holds a List<StatusMsg>, appends each message HTML-encoded and followed by a newline to Text.
 * A missing property or a value of any other type leaves Text unchanged. ShouldDisplay is always
 * true, so the control is shown even with no messages.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Collections.Generic;
using Brareza.TaskManagement.UI;
using Brareza.TaskManagement.Data;

using Brareza.AssetContractCommon.Operation.Controls.Output;
using Brareza.AssetContractCommon.Operation.ItemActions;
using System.Runtime.InteropServices;

namespace Brareza.AssetContractCommon.Operation.Controls.Output
{
    [Guid("9e9d601a-6406-4609-8eb0-60d4f80bb6ae")]
    public class StatusMsgCollectionDisplay : Label, ITaskPropertyDisplayCtrl
    {
        #region ITaskPropertyDisplayCtrl Members

        public void Initialize(System.Attribute parameterAttribute, string propertyName, ITaskExecutionInstance instance)
        {
            object outputValue;

            instance.OutputPropertyValues.TryGetValue(propertyName, out outputValue);
            List<StatusMsg> msgs = outputValue as List<StatusMsg>;
            if (msgs != null)
            {
                foreach (StatusMsg msg in msgs)
                {
                    this.Text += HttpUtility.HtmlEncode(msg.Msg) + "\n";
                }
            }
        }

        public bool ShouldDisplay
        {
            get
            {
                return true;
            }
        }

        #endregion
    }
}
