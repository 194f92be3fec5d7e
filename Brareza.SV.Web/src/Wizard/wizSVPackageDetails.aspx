<%@ Page Language="C#" Inherits="Brareza.SV.Web.Wizard.wizSVPackageDetails" AutoEventWireup="false" %>
<html>
<body>
<form runat="server">
<asp:Label id="lblCommandStep" runat="server" />
<asp:Label id="lblPackageDetails" runat="server" />
<asp:Label id="lblDetailName" runat="server" />
<asp:Label id="lblPkgDetailHeader" runat="server" />
<asp:Label id="lblPkgInformationHeader" runat="server" />
<asp:Label id="lblPackageName" runat="server" />
<asp:Label id="lblPackageNameValue" runat="server" />
<asp:Label id="lblPackageDescription" runat="server" />
<asp:Label id="lblPackageDescriptionValue" runat="server" />
<asp:Label id="lblPackageLocation" runat="server" />
<asp:Label id="lblPackageLocationValue" runat="server" />
<asp:Label id="lblPrgDetailHeader" runat="server" />
<asp:Label id="lblPrgInformationHeader" runat="server" />
<asp:Label id="lblProgramName" runat="server" />
<asp:Label id="lblProgramNameValue" runat="server" />
<asp:Label id="lblProgramDescription" runat="server" />
<asp:Label id="lblProgramDescriptionValue" runat="server" />
<asp:Label id="lblCommandLine" runat="server" />
<asp:Label id="lblCommandLineValue" runat="server" />
<asp:Label id="lblUserRights" runat="server" />
<asp:Label id="lblUserRightsValue" runat="server" />
<asp:DropDownList id="ddProgramList" runat="server" />
<asp:Label id="lblPkg" runat="server" />
</form>
</body>
</html>
