<%@ Page Language="C#" Inherits="Brareza.TaskManagement.Web.UnauthorizedAccess" %>
<html>
<body>
<form id="form1" runat="server">
<asp:Label id="messageText" runat="server" />
<asp:Label id="messageContact" runat="server" />
</form>
</body>
</html>
