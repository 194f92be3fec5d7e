<%@ Page Language="C#" Inherits="Brareza.TaskManagement.Web.SessionTimeout" %>
<html>
<head runat="server">
<title id="title" runat="server"></title>
</head>
<body>
<form id="mainForm" runat="server">
<asp:Label id="m_labelTitle" runat="server" />
<asp:HyperLink id="m_link" runat="server" />
</form>
</body>
</html>
