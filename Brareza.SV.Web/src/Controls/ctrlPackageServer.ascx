<%@ Control Language="C#" Inherits="Brareza.SV.Web.Controls.ctrlPackageServer" AutoEventWireup="false" %>
<asp:Label id="lblPackageServers" runat="server" />
<asp:RadioButton id="rdAllPackageServers" GroupName="PackageServers" runat="server" />
<asp:RadioButton id="rdSelectedPackageServers" GroupName="PackageServers" runat="server" />
<asp:DataGrid id="pkgServerGrid" runat="server">
<Columns>
<asp:TemplateColumn><ItemTemplate> <asp:CheckBox id="cbPackageServer" runat="server" /></ItemTemplate></asp:TemplateColumn>
<asp:BoundColumn DataField="Name" />
<asp:TemplateColumn />
<asp:BoundColumn DataField="Guid" Visible="false" />
</Columns>
</asp:DataGrid>
<asp:Label id="lblPackageDestination" runat="server" />
<asp:TextBox id="tbPackageDestination" runat="server" />
<div id="divPackageServer" runat="server"></div>
<script language="javascript">
// A package server's check box: its guid is added to or taken from hidSelectedPackageServers
// ("guid#guid#"), which the control reads back on postback.
function CollectSelectedPackageServers(cb, sGuid)
{
	var hid = document.getElementById("hidSelectedPackageServers");
	hid.value = hid.value.replace(sGuid + "#", "");
	if (cb.checked)
		hid.value += sGuid + "#";
}
</script>
