<%@ Page Language="C#" Inherits="Brareza.SV.Web.Portal.dlgSecurityDescriptor" AutoEventWireup="false" %>
<html>
<body>
<form runat="server">
<input type="hidden" id="txtHidden" runat="server" />
</form>
</body>
</html>
