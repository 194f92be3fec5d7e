<%@ Page Language="C#" Inherits="Brareza.SV.Web.Wizard.wizPackageServer" AutoEventWireup="false" %>
<%@ Register TagPrefix="sv" TagName="ctrlPackageServer" Src="~/Controls/ctrlPackageServer.ascx" %>
<html>
<body>
<form runat="server">
<asp:Label id="lblPackageServerTitle" runat="server" />
<sv:ctrlPackageServer id="ctrlPackageServer" runat="server" />
<asp:CheckBox id="cbTrackPackageStatusEvent" runat="server" />
<asp:Label id="lblEventTracking" runat="server" />
</form>
</body>
</html>
