<%@ Page Language="C#" Inherits="Brareza.SV.Web.Wizard.wizSVSummary" AutoEventWireup="false" %>
<%@ Register TagPrefix="sv" TagName="ctrlNameDescription" Src="~/Controls/CtrlNameDescription.ascx" %>
<html>
<body>
<form runat="server">
<asp:Label id="lblSVTitle" runat="server" />
<asp:Label id="lblSVTaskName" runat="server" />
<asp:TextBox id="tbSVTaskName" runat="server" />
<asp:Label id="lblPackageName" runat="server" />
<asp:TextBox id="tbPackageName" runat="server" />
<asp:Label id="lblSummaryTitle" runat="server" />
<asp:DataGrid id="dgSummary" runat="server" />
<asp:Label id="lblRequiredField" runat="server" />
<input type="hidden" id="tbHidden" runat="server" />
<asp:CheckBox id="cbEnabled" runat="server" />
<asp:Panel id="pnlPackageProgramName" runat="server" />
<asp:Label id="lblProgramName" runat="server" />
<asp:TextBox id="tbProgramName" runat="server" />
<sv:ctrlNameDescription id="ctrlNameDesc" runat="server" />
</form>
<script language="javascript">
// The task's enabled check box: its caption reads the enabled or the disabled text, first and second of
// tbHidden's ";"-ended entries (Page_Init). Returns true, so the click goes on.
function cbEnabled_onclick()
{
	var cbEnabled = document.getElementById("cbEnabled");
	var aCaptions = document.getElementById("tbHidden").value.split(";");
	var aLabels = document.getElementsByTagName("label");
	for (var i = 0; i < aLabels.length; i++)
	{
		if (aLabels[i].htmlFor == "cbEnabled")
			aLabels[i].innerHTML = cbEnabled.checked ? aCaptions[0] : aCaptions[1];
	}
	return true;
}
</script>
</body>
</html>
