<%@ Page Language="C#" Inherits="Brareza.TaskManagement.Web.Callback.CallbackControlCallback" AutoEventWireup="false" %>
<html>
<head id="m_head" runat="server">
</head>
<body>
<form id="m_mainForm" runat="server">
</form>
</body>
</html>
