<%@ Page Language="C#" Inherits="Brareza.TaskManagement.Web.SessionItem" %>
<html>
<body>
<form id="form1" runat="server">
</form>
</body>
</html>
