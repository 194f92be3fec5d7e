<%@ Page Language="C#" Inherits="Brareza.TaskManagement.Web.Default" AutoEventWireup="false" %>
<html>
<body>
<form id="Form1" runat="server">
<asp:Label id="lblHeading" runat="server" />
</form>
</body>
</html>
