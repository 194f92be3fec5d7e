<%@ Control Language="C#" Inherits="Brareza.TaskManagement.Web.Controls.TaskStatusDetailsControl" %>
<%@ Register TagPrefix="bws" Namespace="Brareza.WebControls.Secure" Assembly="Brareza" %>
<table>
<tr>
<td><bws:LabelControl id="lNameStartTime" runat="server" /></td><td><bws:LabelControl id="lValueStartTime" runat="server" /></td>
</tr>
<tr>
<td><bws:LabelControl id="lNameStartedBy" runat="server" /></td><td><bws:LabelControl id="lValueStartedBy" runat="server" /></td>
</tr>
<tr>
<td><bws:LabelControl id="lNameTotalComputers" runat="server" /></td><td><bws:LabelControl id="lValueTotalComputers" runat="server" /></td>
</tr>
<tr id="trInProgress" runat="server">
<td><bws:LabelControl id="lNameInProgress" runat="server" /></td><td><bws:LabelControl id="lValueInProgress" runat="server" /></td>
</tr>
<tr id="trQueued" runat="server">
<td><bws:LabelControl id="lNameQueued" runat="server" /></td><td><bws:LabelControl id="lValueQueued" runat="server" /></td>
</tr>
<tr id="trRunning" runat="server">
<td><bws:LabelControl id="lNameRunning" runat="server" /></td><td><bws:LabelControl id="lValueRunning" runat="server" /></td>
</tr>
<tr id="trFinished" runat="server">
<td><bws:LabelControl id="lNameFinished" runat="server" /></td><td><bws:LabelControl id="lValueFinished" runat="server" /></td>
</tr>
<tr id="trSucceeded" runat="server">
<td><bws:LabelControl id="lNameSucceeded" runat="server" /></td><td><bws:LabelControl id="lValueSucceeded" runat="server" /></td>
</tr>
<tr id="trReplicated" runat="server">
<td><bws:LabelControl id="lNameReplicated" runat="server" /></td><td><bws:LabelControl id="lValueReplicated" runat="server" /></td>
</tr>
<tr id="trFailed" runat="server">
<td><bws:LabelControl id="lNameFailed" runat="server" /></td><td><bws:LabelControl id="lValueFailed" runat="server" /></td>
</tr>
</table>
