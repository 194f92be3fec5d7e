<%@ Page Language="C#" Inherits="Brareza.SV.Web.Wizard.wizSoftwarePortal" AutoEventWireup="false" %>
<%@ Register TagPrefix="sv" TagName="ctrlSoftwarePortalSettings" Src="~/Controls/ctrlSoftwarePortalSettings.ascx" %>
<html>
<body>
<form runat="server">
<asp:Label id="lblBeginText" runat="server" />
<asp:Label id="lblSubText" runat="server" />
<sv:ctrlSoftwarePortalSettings id="ctrlSoftwarePortalSettings" runat="server" />
</form>
</body>
</html>
