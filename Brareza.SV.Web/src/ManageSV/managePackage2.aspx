<%@ Page Language="C#" Inherits="Brareza.SV.Web.ManageSV.managePackage2" AutoEventWireup="false" %>
<%@ Register TagPrefix="nsui" Namespace="Brareza.NS.UI.Controls" Assembly="Brareza" %>
<html>
<body>
<form runat="server">
<input type="hidden" id="txtRowNo" runat="server" />
<asp:ListBox id="lstSV" runat="server" />
<asp:HyperLink id="hlinkSVState" runat="server" />
<asp:Label id="lblGuid" runat="server" />
<input type="hidden" id="txtSVText" runat="server" />
<input type="hidden" id="txtSVGuid" runat="server" />
<input type="hidden" id="txtSVName" runat="server" />
<input type="hidden" id="txtClearAll" runat="server" />
<asp:TextBox id="lblType" runat="server" />
<input type="hidden" id="txtResourceGuid" runat="server" />
<asp:Label id="Label1" runat="server" />
<nsui:ReportCtrl id="ReportControl" runat="server" />
<nsui:AutoResizeButton id="btnOk" runat="server" />
<nsui:AutoResizeButton id="btnCancel" runat="server" />
<nsui:ErrorCtrl id="errorControl" runat="server" />
<input type="hidden" id="txtDataSetChangeValues" runat="server" />
<input type="hidden" id="txtCompName" runat="server" />
</form>
</body>
</html>
