<%@ Control Language="C#" Inherits="Brareza.SV.Web.Controls.ctrlPackageServer" AutoEventWireup="false" %>
<asp:Label id="lblPackageServers" runat="server" />
<asp:RadioButton id="rdAllPackageServers" runat="server" />
<asp:RadioButton id="rdSelectedPackageServers" runat="server" />
<asp:DataGrid id="pkgServerGrid" runat="server" />
<asp:Label id="lblPackageDestination" runat="server" />
<asp:TextBox id="tbPackageDestination" runat="server" />
<div id="divPackageServer" runat="server"></div>
