<%@ Page Language="C#" Inherits="Brareza.TaskManagement.Web.ClientTask.Default" AutoEventWireup="false" %>
<html>
<body>
<asp:Label id="lblHeading" runat="server" />
</body>
</html>
