<%@ Page Language="C#" Inherits="Brareza.TaskManagement.Web.TaskManagement" %>
<html>
<body>
<asp:Label id="m_usingdescription" runat="server" />
<asp:Label id="m_usinginstall" runat="server" />
<asp:Label id="m_using" runat="server" />
<table><tr id="m_trCreateTask" runat="server"><td></td></tr></table>
</body>
</html>
