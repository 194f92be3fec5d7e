<%@ Page Language="C#" Inherits="Brareza.TaskManagement.Web.CreateSingleTask" %>
<%@ Register TagPrefix="bw" Namespace="Brareza.WebControls" Assembly="Brareza" %>
<%@ Register TagPrefix="dnl" Namespace="Brareza.DotNetLib.UI.WebControls" Assembly="Brareza" %>
<%@ Register TagPrefix="tmc" Namespace="Brareza.TaskManagement.UI.Controls" Assembly="Brareza" %>
<html>
<body>
<form id="m_mainForm" runat="server">
<bw:HelpControl id="m_helpCtrl" runat="server" />
<bw:VirtualWindowManagerControl id="windowManager" runat="server" />
<bw:PageDirtyControl id="m_basePageDirtyCtrl" runat="server" />
<dnl:SectionLayoutControl id="m_createNewLayout" runat="server" />
<bw:DialogTitleControl id="m_dialogBanner" runat="server" />
<tmc:CreateNewTaskEditControl id="m_createNewTaskEditControl" runat="server" />
<tmc:DialogBannerBottomControl id="m_okCancel" runat="server" />
<tmc:TaskManagementPersonalizationControl id="m_basePersonalization" runat="server" />
</form>
</body>
</html>
