<%@ Page Language="C#" Inherits="Brareza.SV.Web.Wizard.SVTaskStatusDetails" AutoEventWireup="false" %>
<%@ Register TagPrefix="nsui" Namespace="Brareza.NS.UI.Controls" Assembly="Brareza" %>
<html>
<body>
<form runat="server">
<asp:Label id="lblPageTitle" runat="server" />
<input type="hidden" id="tbHdnActiveTab" runat="server" />
<input type="hidden" id="tbTaskGuid" runat="server" />
<input type="hidden" id="tbTaskName" runat="server" />
<div id="divNoRecord" runat="server"></div>
<nsui:ReportCtrl id="reportControl" runat="server" />
<div id="divTabActive" runat="server"></div>
<nsui:ErrorCtrl id="errorControl" runat="server" />
</form>
</body>
</html>
