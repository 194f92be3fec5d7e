<%@ Page Language="C#" Inherits="Brareza.SV.Web.Wizard.wizSVCollectionSchedule1" AutoEventWireup="false" %>
<%@ Register TagPrefix="nsui" Namespace="Brareza.NS.UI.Controls" Assembly="Brareza" %>
<%@ Register TagPrefix="sv" TagName="ctrlRunOptions" Src="~/Controls/ctrlRunOptions.ascx" %>
<%@ Register TagPrefix="sv" TagName="ctrlTaskRemovalAvailability" Src="~/Controls/ctrlTaskRemovalAvailability.ascx" %>
<html>
<body>
<form runat="server">
<asp:Label id="lblTitle" runat="server" />
<asp:CheckBox id="CheckBox2" runat="server" />
<asp:CheckBox id="Checkbox3" runat="server" />
<asp:CheckBox id="Checkbox4" runat="server" />
<asp:CheckBox id="Checkbox6" runat="server" />
<asp:CheckBox id="Checkbox7" runat="server" />
<asp:CheckBox id="Checkbox8" runat="server" />
<asp:ImageButton id="Imagebutton2" runat="server" />
<asp:Panel id="Panel1" runat="server" />
<asp:Label id="lblAppliesToCollection" runat="server" />
<nsui:CollectionPickerCtrl id="collectionPicker" runat="server" />
<asp:Label id="lblScheduleTitle" runat="server" />
<asp:Label id="lblCollectionTitle" runat="server" />
<asp:Label id="lblRequiredField" runat="server" />
<input type="hidden" id="tbHdnScheduleDescription" runat="server" />
<input type="hidden" id="tbHdnBeginDate" runat="server" />
<input type="hidden" id="tbHdnFromDate" runat="server" />
<input type="hidden" id="tbHdnToDate" runat="server" />
<input type="hidden" id="tbHidden" runat="server" />
<sv:ctrlRunOptions id="ctrlRunOptions" runat="server" />
<sv:ctrlTaskRemovalAvailability id="ctrlTaskRemovalAvailability" runat="server" />
<asp:Label id="lblNameMandatory" runat="server" />
</form>
<script language="javascript">
// Both controls of this step call UpdateUI(): ctrlRunOptions from cbSchedule and cbWarnBeforeRunningSched,
// ctrlTaskRemovalAvailability from cbValidFrom. The schedule link follows cbSchedule, the maximum deferral
// cbWarnBeforeRunningSched (as updateUI sets them on the server), the validity dates cbValidFrom.
function UpdateUI()
{
	var lnkSchedule = document.getElementById("ctrlRunOptions_lnkSchedule");
	if (document.getElementById("ctrlRunOptions_cbSchedule").checked)
		lnkSchedule.removeAttribute("disabled");
	else
		lnkSchedule.setAttribute("disabled", "disabled");
	var sDisplay = document.getElementById("ctrlRunOptions_cbWarnBeforeRunningSched").checked ? "inline" : "none";
	document.getElementById("ctrlRunOptions_lblMaximumDeferral").style.display = sDisplay;
	document.getElementById("ctrlRunOptions_lblMinutes").style.display = sDisplay;
	document.getElementById("ctrlRunOptions_tbMaximumDeferral").style.display = sDisplay;
	var bValid = document.getElementById("ctrlTaskRemovalAvailability_cbValidFrom").checked;
	document.getElementById("ctrlTaskRemovalAvailability_ctrlStartDate").disabled = !bValid;
	document.getElementById("ctrlTaskRemovalAvailability_ddUntil").disabled = !bValid;
	setXon();
}
</script>
</body>
</html>
