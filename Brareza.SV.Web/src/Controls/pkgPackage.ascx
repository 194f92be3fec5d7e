<%@ Control Language="C#" Inherits="Brareza.SV.Web.Controls.pkgPackage" AutoEventWireup="false" %>
<%@ Register TagPrefix="sv" TagName="ctrlNameDescription" Src="~/Controls/CtrlNameDescription.ascx" %>
<%@ Register TagPrefix="sv" TagName="ctrlPackageSourceLocationPurgingOption" Src="~/Controls/pkgSourceLocationPurgingOption.ascx" %>
<table><tr id="trDistribution2" runat="server"></tr></table>
<asp:Label id="lblFilesDownloading" runat="server" />
<asp:Label id="lblLanguage" runat="server" />
<asp:Label id="lblPublisher" runat="server" />
<asp:Label id="lblVersion" runat="server" />
<asp:TextBox id="tbLanguage" runat="server" />
<asp:TextBox id="tbPublisher" runat="server" />
<asp:TextBox id="tbVersion" runat="server" />
<asp:Label id="lblPackageType" runat="server" />
<select id="ddPackageType" runat="server"></select>
<sv:ctrlNameDescription id="ctrlNameDesc" runat="server" />
<sv:ctrlPackageSourceLocationPurgingOption id="ctrlPackageSourceLocationPurgingOption" runat="server" />
<asp:Panel id="pnlFilesDownloading" runat="server" />
