<%@ Page Language="C#" Inherits="Brareza.TaskManagement.Web.MostRecentlyUsed" %>
<html>
<body>
<asp:PlaceHolder id="m_placeGrid" runat="server" />
</body>
</html>
