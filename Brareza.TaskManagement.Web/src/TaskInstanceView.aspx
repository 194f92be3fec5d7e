<%@ Page Language="C#" Inherits="Brareza.TaskManagement.Web.TaskInstanceView" %>
<%@ Register TagPrefix="bw" Namespace="Brareza.WebControls" Assembly="Brareza" %>
<%@ Register TagPrefix="dnl" Namespace="Brareza.DotNetLib.UI.WebControls" Assembly="Brareza" %>
<%@ Register TagPrefix="tmc" Namespace="Brareza.TaskManagement.UI.Controls" Assembly="Brareza" %>
<html>
<body>
<form id="mainForm" runat="server">
<dnl:SectionLayoutControl id="m_createNewLayout" runat="server" />
<bw:DialogTitleControl id="m_dialogTitle" runat="server" />
<bw:StatusPanelControl id="m_statusPanel" runat="server" />
<asp:PlaceHolder id="m_placeTaskStatusControl" runat="server" />
<tmc:DialogBannerBottomControl id="m_okCancel" runat="server" />
<tmc:TaskManagementPersonalizationControl id="m_basePersonalization" runat="server" />
</form>
</body>
</html>
