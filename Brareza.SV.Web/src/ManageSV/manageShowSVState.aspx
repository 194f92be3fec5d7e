<%@ Page Language="C#" Inherits="Brareza.SV.Web.ManageSV.manageShowSVState" AutoEventWireup="false" %>
<%@ Register TagPrefix="nsui" Namespace="Brareza.NS.UI.Controls" Assembly="Brareza" %>
<html>
<body>
<form runat="server">
<input type="hidden" id="tbGridID" runat="server" />
<asp:Label id="lblMessage" runat="server" />
<asp:ListBox id="lstSV" runat="server" />
<asp:HyperLink id="hlinkSVState" runat="server" />
<nsui:AutoResizeButton id="btnOk" runat="server" />
<nsui:AutoResizeButton id="btnCancel" runat="server" />
<asp:Label id="lblGuid" runat="server" />
<input type="hidden" id="txtSVText" runat="server" />
<input type="hidden" id="txtSVState" runat="server" />
<input type="hidden" id="txtSVIndex" runat="server" />
<input type="hidden" id="txtClearAll" runat="server" />
<asp:TextBox id="txtType" runat="server" />
<nsui:ReportCtrl id="ReportControl" runat="server" />
<nsui:ErrorCtrl id="errorControl" runat="server" />
<input type="hidden" id="txtSVStateOriginal" runat="server" />
<input type="hidden" id="txtResourceGuid" runat="server" />
<input type="hidden" id="txtTaskName" runat="server" />
<input type="hidden" id="txtSVGuid" runat="server" />
</form>
</body>
</html>
