<%@ Page Language="C#" Inherits="Brareza.SV.Web.Wizard.wizSVPackage" AutoEventWireup="false" %>
<%@ Register TagPrefix="nsui" Namespace="Brareza.NS.UI.Controls" Assembly="Brareza" %>
<%@ Register TagPrefix="sv" TagName="ctrlPackageSourceLocationPurgingOption" Src="~/Controls/pkgSourceLocationPurgingOption.ascx" %>
<%@ Register TagPrefix="sv" TagName="ctrlProgramExecutionProperty" Src="~/Controls/ctrlProgramExecutionProperty.ascx" %>
<html>
<body>
<form runat="server">
<asp:Label id="lblBeginText" runat="server" />
<asp:RadioButton id="rdoPkgExisting" GroupName="Package" runat="server" />
<asp:RadioButton id="rdoPkgNew" GroupName="Package" runat="server" />
<asp:Label id="lblExistingPackageTitle" runat="server" />
<nsui:TreeViewCtrl3 id="SVPackageTree" runat="server" />
<input type="hidden" id="tbHidden" runat="server" />
<input type="hidden" id="tbHdnOperation" runat="server" />
<input type="hidden" id="tbNSImagesVirtualPath" runat="server" />
<input type="hidden" id="tbNSVirtualPath" runat="server" />
<input type="hidden" id="tbPackageGuid" runat="server" />
<input type="hidden" id="tbServerHostName" runat="server" />
<input type="hidden" id="tbHdnPackageLocation" runat="server" />
<input type="hidden" id="hidCommandLine" runat="server" />
<asp:Label id="lblNewPackageTitle" runat="server" />
<asp:Label id="lblRequiredField" runat="server" />
<input type="hidden" id="tbProgramGuid" runat="server" />
<asp:Label id="lblNewProgramTitle" runat="server" />
<asp:DropDownList id="ddPrograms" AutoPostBack="true" runat="server" />
<asp:Label id="lblProgramName1" runat="server" />
<sv:ctrlPackageSourceLocationPurgingOption id="ctrlPackageSourceLocationPurgingOption" runat="server" />
<sv:ctrlProgramExecutionProperty id="ctrlProgramExecutionProperty" wizPage="Pkg" runat="server" />
</form>
</body>
</html>
