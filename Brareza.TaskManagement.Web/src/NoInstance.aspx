<%@ Page Language="C#" Inherits="Brareza.TaskManagement.Web.NoInstance" %>
<%@ Register TagPrefix="bw" Namespace="Brareza.WebControls" Assembly="Brareza" %>
<html>
<body>
<form id="m_mainForm" runat="server">
<bw:StatusPanelControl id="m_statusPanel" runat="server" />
<div id="footer" runat="server"></div>
<bw:PageConfirmationControl id="m_pageConfirmation" runat="server" />
</form>
</body>
</html>
