<%@ Page Language="C#" Inherits="Brareza.TaskManagement.Web.TaskServers" %>
<html>
<body>
<asp:PlaceHolder id="m_placeGrid" runat="server" />
</body>
</html>
