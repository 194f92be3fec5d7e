<%@ Page Language="C#" Inherits="Brareza.SV.Web.Wizard.SVTaskStatusDialog" AutoEventWireup="false" %>
<%@ Register TagPrefix="nsui" Namespace="Brareza.NS.UI.Controls" Assembly="Brareza" %>
<html>
<body>
<form runat="server">
<asp:Label id="lblBanner" runat="server" />
<nsui:AutoResizeHtmlInput id="btnClose" runat="server" />
<input type="hidden" id="tbTaskGuid" runat="server" />
</form>
</body>
</html>
