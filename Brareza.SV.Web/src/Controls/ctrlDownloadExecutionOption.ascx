<%@ Control Language="C#" Inherits="Brareza.SV.Web.Controls.ctrlDownloadExecutionOption" AutoEventWireup="false" %>
<asp:Label id="lblDownloadOptions" runat="server" />
<asp:Label id="lblDownloadWarning" runat="server" />
<asp:RadioButton id="rdUseDefaults" GroupName="DownloadOption" runat="server" />
<asp:RadioButton id="rdUseSpecific" GroupName="DownloadOption" runat="server" />
<asp:Label id="lblExecuteLocal" runat="server" />
<asp:RadioButton id="rdImmediate" GroupName="ExecuteOption" runat="server" />
<asp:RadioButton id="rdBeforeExecution" GroupName="ExecuteOption" runat="server" />
<asp:CheckBox id="cbMulticast" runat="server" />
<table><tr><td id="trMulticastPackage" runat="server"></td></tr></table>
<script language="javascript">
// Defaults or specific settings: the download and multicast choices apply to specific settings alone,
// as MulticastPackage reads them.
function UpdateOptions()
{
	var bSpecific = document.getElementById("<%= rdUseSpecific.ClientID %>").checked;
	document.getElementById("<%= rdImmediate.ClientID %>").disabled = !bSpecific;
	document.getElementById("<%= rdBeforeExecution.ClientID %>").disabled = !bSpecific;
	document.getElementById("<%= cbMulticast.ClientID %>").disabled = !bSpecific;
}
</script>
