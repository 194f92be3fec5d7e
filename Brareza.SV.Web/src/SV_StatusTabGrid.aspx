<%@ Page Language="C#" Inherits="Brareza.SV.Web.advStatusTabGrid" AutoEventWireup="false" %>
<%@ Register TagPrefix="nsui" Namespace="Brareza.NS.UI.Controls" Assembly="Brareza" %>
<html>
<body>
<form runat="server">
<nsui:ReportCtrl id="reportControl" runat="server" />
<nsui:ErrorCtrl id="errorControl" runat="server" />
<div id="divNoRecord" runat="server"></div>
<input type="hidden" id="tbGridID" runat="server" />
</form>
</body>
</html>
