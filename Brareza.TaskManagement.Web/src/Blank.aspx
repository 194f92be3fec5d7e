<%@ Page Language="C#" Inherits="Brareza.TaskManagement.Web.Blank" %>
<html>
<head runat="server">
<title id="title" runat="server"></title>
</head>
<body>
<form id="mainForm" runat="server">
</form>
</body>
</html>
