<%@ Page Language="C#" Inherits="Brareza.TaskManagement.Web.ComputerSelectorDialog" %>
<%@ Register TagPrefix="bw" Namespace="Brareza.WebControls" Assembly="Brareza" %>
<%@ Register TagPrefix="dnl" Namespace="Brareza.DotNetLib.UI.WebControls" Assembly="Brareza" %>
<%@ Register TagPrefix="tmc" Namespace="Brareza.TaskManagement.UI.Controls" Assembly="Brareza" %>
<html>
<head>
<title id="title" runat="server"></title>
</head>
<body>
<form id="mf" runat="server">
<dnl:SectionLayoutControl id="m_layout" runat="server" />
<bw:DialogTitleControl id="m_dialogBanner" runat="server" />
<bw:ComputerSelectorControl id="m_selector" runat="server" />
<bw:PageDirtyControl id="m_basePageDirtyCtrl" runat="server" />
<tmc:TaskManagementPersonalizationControl id="m_basePersonalization" runat="server" />
</form>
</body>
</html>
