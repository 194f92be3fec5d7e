<%@ Page Language="C#" Inherits="Brareza.TaskManagement.Web.TaskVersionView" AutoEventWireup="false" %>
<%@ Register TagPrefix="bw" Namespace="Brareza.WebControls" Assembly="Brareza" %>
<html>
<head>
<title id="title" runat="server"></title>
</head>
<body>
<form id="mainForm" runat="server">
<asp:Label id="m_versionName" runat="server" />
<asp:Label id="m_versionDescription" runat="server" />
<bw:StatusPanelControl id="m_statusPanel" runat="server" />
<bw:SectionHeadingControl id="m_scriptDetailSection" runat="server" />
<asp:PlaceHolder id="m_placeTaskControl" runat="server" />
<bw:PageDirtyControl id="m_basePageDirtyCtrl" runat="server" />
<bw:PersonalizationControl id="m_basePersonalization" runat="server" />
</form>
</body>
</html>
