<%@ Page Language="C#" Inherits="Brareza.TaskManagement.Web.LastNumDays" %>
<html>
<body>
<asp:PlaceHolder id="m_placeGrid" runat="server" />
</body>
</html>
