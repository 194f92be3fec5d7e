<%@ Page Language="C#" Inherits="Brareza.TaskManagement.Web.ExceptionPage" %>
<%@ Register TagPrefix="bw" Namespace="Brareza.WebControls" Assembly="Brareza" %>
<html>
<body>
<form id="form1" runat="server">
<bw:StatusPanelControl id="m_statusPanel" runat="server" />
</form>
</body>
</html>
