<%@ Page Language="C#" Inherits="Brareza.TaskManagement.Web.ManageTask" %>
<%@ Register TagPrefix="bw" Namespace="Brareza.WebControls" Assembly="Brareza" %>
<%@ Register TagPrefix="tmc" Namespace="Brareza.TaskManagement.UI.Controls" Assembly="Brareza" %>
<html>
<head>
<title id="title" runat="server"></title>
</head>
<body>
<form id="mainForm" runat="server">
<bw:VirtualWindowManagerControl id="windowManager" runat="server" />
<bw:BreadCrumbControl id="m_BreadCrumb" runat="server" />
<bw:HelpControl id="m_helpCtrl" runat="server" />
<bw:PageTitleControl id="m_PageTitle" runat="server" />
<asp:Label id="m_modifiedDetails" runat="server" />
<bw:StatusPanelControl id="m_statusPanel" runat="server" />
<bw:ExpandableSectionControl id="m_topSection" runat="server">
<asp:PlaceHolder id="m_placeTaskControl" runat="server" />
</bw:ExpandableSectionControl>
<bw:ExpandableSectionControl id="m_bottomSection" runat="server">
<asp:PlaceHolder id="m_placeTaskStatusControl" runat="server" />
</bw:ExpandableSectionControl>
<bw:PageDirtyControl id="m_basePageDirtyCtrl" runat="server" />
<tmc:TaskManagementPersonalizationControl id="m_basePersonalization" runat="server" />
</form>
</body>
</html>
