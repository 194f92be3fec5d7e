<%@ Control Language="C#" Inherits="Brareza.SV.Web.Controls.pkgAdvanced" AutoEventWireup="false" %>
<%@ Register TagPrefix="sv" TagName="ctrlNameDescription" Src="~/Controls/CtrlNameDescription.ascx" %>
<%@ Register TagPrefix="sv" TagName="ctrlPackageServer" Src="~/Controls/ctrlPackageServer.ascx" %>
<asp:CheckBox id="cbEnablePackageStatus" runat="server" />
<asp:CheckBox id="cbAlternateDownload" runat="server" />
<asp:TextBox id="tbAlternateDownload" runat="server" />
<sv:ctrlNameDescription id="ctrlNameDesc" runat="server" />
<sv:ctrlPackageServer id="ctrlPackageServer" runat="server" />
