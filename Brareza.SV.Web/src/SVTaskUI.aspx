<%@ Page Language="C#" Inherits="Brareza.SV.Web.SVTaskUI" AutoEventWireup="false" %>
<%@ Register TagPrefix="nsui" Namespace="Brareza.NS.UI.Controls" Assembly="Brareza" %>
<%@ Register TagPrefix="cuic" Namespace="Brareza.Common.UI.Controls" Assembly="Brareza" %>
<html>
<body>
<form runat="server">
<nsui:PageDirtyCtrl id="pageDirtyCtrl" runat="server" />
<input type="hidden" id="hdnMyPageDirtyFlag" runat="server" />
<input type="hidden" id="tbddDateFilterID" runat="server" />
<nsui:ToolBar id="contextToolBar" runat="server" />
<nsui:ToolBar id="topToolBar" runat="server" />
<cuic:TabHostCtrl id="TabHostCtrl1" runat="server" />
<nsui:AutoResizeButton id="btnApply" runat="server" />
<nsui:AutoResizeButton id="btnCancel" runat="server" />
<nsui:ErrorCtrl id="errorControl" runat="server" />
<nsui:NavigationCtrl id="NavigationCtrl1" runat="server" />
<input type="hidden" id="tbGuidSelected" runat="server" />
<div id="divToolBar" runat="server"></div>
<table id="tbBtnErrCtrl" runat="server"></table>
</form>
</body>
</html>
