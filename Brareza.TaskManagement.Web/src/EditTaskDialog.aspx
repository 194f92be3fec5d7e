<%@ Page Language="C#" Inherits="Brareza.TaskManagement.Web.EditTaskDialog" AutoEventWireup="false" %>
<%@ Register TagPrefix="bw" Namespace="Brareza.WebControls" Assembly="Brareza" %>
<%@ Register TagPrefix="dnl" Namespace="Brareza.DotNetLib.UI.WebControls" Assembly="Brareza" %>
<html>
<body>
<form id="mainForm" runat="server">
<dnl:SectionLayoutControl id="m_pageLayout" runat="server" />
<bw:BreadCrumbControl id="m_BreadCrumb" runat="server" />
<bw:PageTitleControl id="m_PageTitle" runat="server" />
<bw:StatusPanelControl id="m_statusPanel" runat="server" />
<asp:PlaceHolder id="m_placeTaskControl" runat="server" />
<bw:PageDirtyControl id="m_basePageDirtyCtrl" runat="server" />
</form>
</body>
</html>
