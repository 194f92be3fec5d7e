<%@ Control Language="C#" Inherits="Brareza.SV.Web.Wizard.SVTaskStatusGrid" AutoEventWireup="false" %>
<%@ Register TagPrefix="nsui" Namespace="Brareza.NS.UI.Controls" Assembly="Brareza" %>
<input type="hidden" id="tbGridID" runat="server" />
<nsui:NavigationCtrl id="NavigationCtrl1" runat="server" />
<nsui:ReportCtrl id="reportControl" runat="server" />
<nsui:ErrorCtrl id="errorControl" runat="server" />
<asp:CheckBox id="chkRequestedByUser" runat="server" />
<asp:CheckBox id="chkApprovedByAdministrator" runat="server" />
<asp:CheckBox id="chkScheduledByAdministrator" runat="server" />
