<%@ Control Language="C#" Inherits="Brareza.SV.Web.Controls.ctrlRunOptions" AutoEventWireup="false" %>
<asp:RadioButton id="rdManual" GroupName="RunOption" runat="server" />
<asp:RadioButton id="rdScheduled" GroupName="RunOption" runat="server" />
<asp:Label id="lblpnlManualSubTitle1" runat="server" />
<asp:CheckBox id="cbNotifyAvailableManual" runat="server" />
<asp:CheckBox id="cbWarnBeforeRunningManual" runat="server" />
<asp:Label id="lblpnlScheduleSubTitle1" runat="server" />
<asp:CheckBox id="cbASAP" runat="server" />
<asp:CheckBox id="cbSchedule" runat="server" />
<asp:RadioButton id="rdSchedASAP" GroupName="SchedOption" runat="server" />
<asp:RadioButton id="rdSchedOnly" GroupName="SchedOption" runat="server" />
<asp:Label id="lblpnlSchedulesubTitle2" runat="server" />
<asp:CheckBox id="cbWakeOnLAN" runat="server" />
<asp:CheckBox id="cbTickle" runat="server" />
<asp:Label id="lblpnlScheduleSubTitle3" runat="server" />
<asp:CheckBox id="cbUserCanRun" runat="server" />
<asp:CheckBox id="cbNotifyAvailableSched" runat="server" />
<asp:CheckBox id="cbUserMustActivate" runat="server" />
<asp:CheckBox id="cbWarnBeforeRunningSched" runat="server" />
<asp:Label id="lblMaximumDeferral" runat="server" />
<asp:TextBox id="tbMaximumDeferral" runat="server" />
<asp:Label id="lblMinutes" runat="server" />
<asp:Label id="lblpnlScheduleSubTitle4" runat="server" />
<asp:CheckBox id="cbSnapshot" runat="server" />
<asp:Panel id="pnlSnapshot" runat="server" />
<a id="lnkSchedule" runat="server"></a>
<input type="hidden" id="tbScheduleXml" runat="server" />
<asp:Label id="lblSchedule" runat="server" />
<asp:Label id="lblManual" runat="server" />
<table><tr id="hrRule" runat="server"></tr></table>
<table><tr id="trTickleWarning" runat="server"><td><asp:Label id="lblTickleWarning" runat="server" /></td></tr></table>
<script language="javascript">
// Manual or scheduled (rdManual, rdScheduled): the options of the other choice are disabled, as the
// wizard reads only those of the chosen one. Returns true, so the click goes on.
function SchedOptions_onChange()
{
	var bManual = document.getElementById("<%= rdManual.ClientID %>").checked;
	var aManual = ["<%= cbNotifyAvailableManual.ClientID %>", "<%= cbWarnBeforeRunningManual.ClientID %>"];
	var aScheduled = ["<%= cbASAP.ClientID %>", "<%= cbSchedule.ClientID %>", "<%= rdSchedASAP.ClientID %>", "<%= rdSchedOnly.ClientID %>",
		"<%= cbWakeOnLAN.ClientID %>", "<%= cbTickle.ClientID %>", "<%= cbUserCanRun.ClientID %>", "<%= cbNotifyAvailableSched.ClientID %>",
		"<%= cbUserMustActivate.ClientID %>", "<%= cbWarnBeforeRunningSched.ClientID %>", "<%= tbMaximumDeferral.ClientID %>", "<%= cbSnapshot.ClientID %>"];
	for (var i = 0; i < aManual.length; i++)
		document.getElementById(aManual[i]).disabled = !bManual;
	for (var i = 0; i < aScheduled.length; i++)
		document.getElementById(aScheduled[i]).disabled = bManual;
	return true;
}

// The tickle warning row shows while cbTickle is checked. Returns true, so the click goes on.
function cbTickle_onclick()
{
	document.getElementById("<%= trTickleWarning.ClientID %>").style.display = document.getElementById("<%= cbTickle.ClientID %>").checked ? "" : "none";
	return true;
}
</script>
