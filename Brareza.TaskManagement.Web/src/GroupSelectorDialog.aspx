<%@ Page Language="C#" Inherits="Brareza.TaskManagement.Web.GroupSelectorDialog" %>
<%@ Register TagPrefix="bw" Namespace="Brareza.WebControls" Assembly="Brareza" %>
<%@ Register TagPrefix="tmc" Namespace="Brareza.TaskManagement.UI.Controls" Assembly="Brareza" %>
<html>
<head>
<title id="title" runat="server"></title>
</head>
<body>
<form id="mf" runat="server">
<bw:ResourceTargetBuilderControl id="m_selector" runat="server" />
<bw:PageDirtyControl id="m_basePageDirtyCtrl" runat="server" />
<tmc:TaskManagementPersonalizationControl id="m_basePersonalization" runat="server" />
</form>
</body>
</html>
