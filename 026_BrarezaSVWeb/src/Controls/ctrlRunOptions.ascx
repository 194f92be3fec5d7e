<%@ Control Language="C#" Inherits="Brareza.SV.Web.Controls.ctrlRunOptions" AutoEventWireup="false" %>
<asp:RadioButton id="rdManual" runat="server" />
<asp:RadioButton id="rdScheduled" runat="server" />
<asp:Label id="lblpnlManualSubTitle1" runat="server" />
<asp:CheckBox id="cbNotifyAvailableManual" runat="server" />
<asp:CheckBox id="cbWarnBeforeRunningManual" runat="server" />
<asp:Label id="lblpnlScheduleSubTitle1" runat="server" />
<asp:CheckBox id="cbASAP" runat="server" />
<asp:CheckBox id="cbSchedule" runat="server" />
<asp:RadioButton id="rdSchedASAP" runat="server" />
<asp:RadioButton id="rdSchedOnly" runat="server" />
<asp:Label id="lblpnlSchedulesubTitle2" runat="server" />
<asp:CheckBox id="cbWakeOnLAN" runat="server" />
<asp:CheckBox id="cbTickle" runat="server" />
<asp:Label id="lblTickleWarning" runat="server" />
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
<table><tr id="trTickleWarning" runat="server"></tr></table>
