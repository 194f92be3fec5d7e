<%@ Control Language="C#" Inherits="Brareza.SV.Web.Controls.ctrlPackageSourceLocationPurgingOption" AutoEventWireup="false" %>
<%@ Register TagPrefix="nsui" Namespace="Brareza.NS.UI.Controls" Assembly="Brareza" %>
<input type="hidden" id="hidPkgValue" runat="server" />
<input type="hidden" id="tbServerHostName" runat="server" />
<asp:Label id="lblPDM" runat="server" />
<asp:DropDownList id="ddPDM" runat="server" />
<asp:Panel id="pnlDistribution" runat="server" />
<asp:Label id="lblPackageLocation" runat="server" />
<asp:TextBox id="tbPackageLocation" runat="server" />
<asp:Label id="lblPackageDirectory" runat="server" />
<asp:TextBox id="tbPackageDirectory" runat="server" />
<asp:Panel id="pnlSize_Local" runat="server" />
<asp:Label id="lblDlRemoveTime" runat="server" />
<asp:DropDownList id="ddRemoveTime" runat="server" />
<input type="hidden" id="hidPackageSource" runat="server" />
<asp:ImageButton id="ImageButton1" runat="server" />
<span id="spBrowse" runat="server"></span>
<span id="spBrowsePkgDir" runat="server"></span>
<asp:Label id="lblApplySettings" runat="server" />
<asp:Label id="lblArchiveFileHeading" runat="server" />
<asp:LinkButton id="lbtnPackageInfo" runat="server" />
<table><tr id="pnlApp_info" runat="server"></tr></table>
<input type="hidden" id="hidInstallerNotFound" runat="server" />
<nsui:ErrorCtrl id="m_ErrCtrl" runat="server" />
<input type="hidden" id="hidPackageGuid" runat="server" />
<input type="hidden" id="hidPackageSettings" runat="server" />
<input type="hidden" id="hidAccessKey" runat="server" />
<script language="javascript">
// Source drop-down (RegisterClientScript): Empty, Local, Unc, Url by index, as PopulatePackageSource adds
// them. The location applies to every source but Empty, the directory to Url alone; the selected index
// goes to hidPackageSource.
function UpdatePackageUI()
{
	var ddPDM = document.getElementById("<%= ddPDM.ClientID %>");
	document.getElementById("<%= hidPackageSource.ClientID %>").value = ddPDM.selectedIndex;
	if (ddPDM.disabled)
		return;
	document.getElementById("<%= tbPackageLocation.ClientID %>").disabled = ddPDM.selectedIndex == 0;
	document.getElementById("<%= tbPackageDirectory.ClientID %>").disabled = ddPDM.selectedIndex != 3;
}

// Package directory changed: hidPkgValue is "false" while it holds a character no path may hold, which
// Validate reports as an invalid directory path.
function ValidatePkgDir()
{
	var sDir = document.getElementById("<%= tbPackageDirectory.ClientID %>").value;
	document.getElementById("<%= hidPkgValue.ClientID %>").value = /[<>"|?*]/.test(sDir) ? "false" : "true";
}
</script>
