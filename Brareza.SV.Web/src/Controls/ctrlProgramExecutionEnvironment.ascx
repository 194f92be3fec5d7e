<%@ Control Language="C#" Inherits="Brareza.SV.Web.Controls.ctrlProgramExecutionEnvironment" AutoEventWireup="false" %>
<%@ Register TagPrefix="nsui" Namespace="Brareza.NS.UI.Controls" Assembly="Brareza" %>
<asp:Label id="lblRunWithRights" runat="server" />
<asp:DropDownList id="ddRunWithRights" runat="server" />
<asp:Label id="lblUserDomain" runat="server" />
<asp:TextBox id="tbUserDomain" runat="server" />
<nsui:UserPasswordCtrl id="ctlUserPasswordExe" runat="server" />
<asp:Label id="lblProgramCanRun" runat="server" />
<asp:DropDownList id="ddProgramCanRun" runat="server" />
<asp:Panel id="pnlStartWindow" runat="server" />
<asp:Label id="lblStartingWindow" runat="server" />
<asp:DropDownList id="ddStartingWindow" runat="server" />
<script language="javascript">
// Run-with-rights drop-down: the domain, user and password boxes apply to a specified user alone
// (RunWithRightsTypes.SpecifiedUser, 3), as validate reads them.
function OnRunWithRights()
{
	var bUser = document.getElementById("<%= ddRunWithRights.ClientID %>").value == "3";
	document.getElementById("<%= tbUserDomain.ClientID %>").disabled = !bUser;
	var aInputs = document.getElementById("<%= ctlUserPasswordExe.ClientID %>").getElementsByTagName("input");
	for (var i = 0; i < aInputs.length; i++)
		aInputs[i].disabled = !bUser;
}

// Program-can-run drop-down: no other field of the control follows the logon condition; the server
// reads the drop-down alone.
function UpdateProgramCanRunUI(bChanged)
{
}
</script>
