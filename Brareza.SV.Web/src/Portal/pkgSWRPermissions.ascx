<%@ Control Language="C#" Inherits="Brareza.SV.Web.Portal.pkgSWRPermissions" AutoEventWireup="false" %>
<%@ Register TagPrefix="nsui" Namespace="Brareza.NS.UI.Controls" Assembly="Brareza" %>
<iframe id="frameGrid" runat="server"></iframe>
<asp:Image id="imgPage" runat="server" />
<nsui:NavigationCtrl id="navCtrl" runat="server" />
<asp:Label id="lblPrograms1" runat="server" />
<asp:Label id="lblPrograms2" runat="server" />
<asp:Label id="lblPageDesc1" runat="server" />
<asp:Label id="lblPageDesc2" runat="server" />
<a id="lnkPageDesc" runat="server"></a>
<a id="lnkPrograms" runat="server"></a>
