<%@ Page Language="C#" Inherits="Brareza.TaskManagement.Web.TokenView" %>
<%@ Register TagPrefix="bw" Namespace="Brareza.WebControls" Assembly="Brareza" %>
<%@ Register TagPrefix="tmc" Namespace="Brareza.TaskManagement.UI.Controls" Assembly="Brareza" %>
<html>
<body>
<form id="form1" runat="server">
<bw:PersonalizationControl id="pszControl" runat="server" />
<bw:HelpControl id="m_helpControl" runat="server" />
<bw:VirtualWindowManagerControl id="windowManager" runat="server" />
<bw:PageDirtyControl id="m_basePageDirtyCtrl" runat="server" />
<bw:DialogTitleControl id="dialogTitle" runat="server" />
<bw:GridControl id="gridTokens" runat="server" />
<bw:GridControlServerTemplate id="tImgName" runat="server" />
<bw:ToolbarButtonControl id="tbAdd" runat="server" />
<bw:PageTitleControl id="pageTitle" runat="server" />
<bw:StatusPanelControl id="m_statusPanel" runat="server" />
<asp:Label id="expSql" runat="server" />
<input type="button" id="btnSaveChanges" runat="server" />
<input type="button" id="btnCancelChanges" runat="server" />
<input type="button" id="btnTokenTest" runat="server" />
<bw:VirtualWindowControl id="vwt" runat="server" />
<input type="button" id="btnTestSubsOK" runat="server" />
<input type="button" id="btnTestSubsCancel" runat="server" />
<tmc:DialogBannerBottomControl id="m_okCancel" runat="server" />
<tmc:TaskManagementPersonalizationControl id="m_basePersonalization" runat="server" />
</form>
</body>
</html>
