<%@ Page Language="C#" Inherits="Brareza.SV.Web.Portal.SWRPermissionsGrid" AutoEventWireup="false" %>
<%@ Register TagPrefix="nsui" Namespace="Brareza.NS.UI.Controls" Assembly="Brareza" %>
<html>
<body>
<form runat="server">
<asp:Label id="lblInstallSoftware" runat="server" />
<asp:ListBox id="lstInstallSoftware" runat="server" />
<asp:Label id="lblInstallOnApproval" runat="server" />
<asp:ListBox id="lstInstallOnApproval" runat="server" />
<nsui:AutoResizeButton id="btnModify" runat="server" />
<nsui:ReportGrid id="rptPrograms" runat="server" />
<table id="tblNoItems" runat="server"></table>
<table><tr><td id="tdNoItems" runat="server"></td></tr></table>
<asp:Label id="lblNoItem" runat="server" />
</form>
</body>
</html>
