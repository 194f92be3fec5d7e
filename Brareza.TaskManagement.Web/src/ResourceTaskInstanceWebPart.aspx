<%@ Page Language="C#" Inherits="Brareza.TaskManagement.Web.ResourceTaskInstanceWebPart" %>
<%@ Register TagPrefix="bw" Namespace="Brareza.WebControls" Assembly="Brareza" %>
<%@ Register TagPrefix="tmc" Namespace="Brareza.TaskManagement.UI.Controls" Assembly="Brareza" %>
<html>
<head runat="server">
<title id="title" runat="server"></title>
</head>
<body>
<form id="mainForm" runat="server">
<bw:VirtualWindowManagerControl id="windowManager" runat="server" />
<asp:PlaceHolder id="m_placeStatusControl" runat="server" />
<tmc:TaskManagementPersonalizationControl id="m_basePersonalization" runat="server" />
</form>
</body>
</html>
