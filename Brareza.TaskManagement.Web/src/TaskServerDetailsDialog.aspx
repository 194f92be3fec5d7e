<%@ Page Language="C#" Inherits="Brareza.TaskManagement.Web.TaskServerDetailsDialog" %>
<%@ Register TagPrefix="bw" Namespace="Brareza.WebControls" Assembly="Brareza" %>
<%@ Register TagPrefix="dnl" Namespace="Brareza.DotNetLib.UI.WebControls" Assembly="Brareza" %>
<%@ Register TagPrefix="tmc" Namespace="Brareza.TaskManagement.UI.Controls" Assembly="Brareza" %>
<html>
<head runat="server">
<title id="title" runat="server"></title>
</head>
<body>
<form id="mainForm" runat="server">
<dnl:SectionLayoutControl id="m_layout" runat="server" />
<bw:PageTitleControl id="m_pageTitle" runat="server" />
<asp:PlaceHolder id="m_placeStatusControl" runat="server" />
<tmc:DialogBannerBottomControl id="m_okCancel" runat="server" />
<tmc:PageInstanceCache id="m_cache" runat="server" />
<tmc:TaskManagementPersonalizationControl id="m_basePersonalization" runat="server" />
</form>
</body>
</html>
