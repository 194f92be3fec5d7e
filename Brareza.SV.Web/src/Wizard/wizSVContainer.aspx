<%@ Page Language="C#" Inherits="Brareza.SV.Web.Wizard.wizSVContainer" AutoEventWireup="false" %>
<%@ Register TagPrefix="nsui" Namespace="Brareza.NS.UI.Controls" Assembly="Brareza" %>
<html>
<body>
<form runat="server">
<nsui:WebWizard id="webWizard" runat="server" />
</form>
</body>
</html>
