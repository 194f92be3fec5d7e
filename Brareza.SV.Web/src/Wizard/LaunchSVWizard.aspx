<%@ Page Language="C#" Inherits="Brareza.SV.Web.Wizard.LaunchSVWizard" AutoEventWireup="false" %>
<%@ Register TagPrefix="nsui" Namespace="Brareza.NS.UI.Controls" Assembly="Brareza" %>
<%@ Register TagPrefix="nsview" Namespace="Brareza.NS.UI.Controls.ViewControls" Assembly="Brareza" %>
<html>
<body>
<form runat="server">
<asp:DropDownList id="ddDateFilter" runat="server" />
<asp:CheckBox id="chkRequestedByUser" runat="server" />
<asp:CheckBox id="chkApprovedByAdministrator" runat="server" />
<asp:CheckBox id="chkScheduledByAdministrator" runat="server" />
<input type="hidden" id="tbHidden" runat="server" />
<nsui:ToolBar id="contextToolBar" runat="server" />
<nsui:ToolBar id="viewAddToolBar" runat="server" />
<nsview:GridViewCtrl id="gridViewCtrl" runat="server" />
<input type="hidden" id="tbGridID" runat="server" />
<nsui:ErrorCtrl id="errorControl" runat="server" />
<nsui:NavigationCtrl id="NavigationCtrl1" runat="server" />
</form>
</body>
</html>
