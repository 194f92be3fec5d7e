<%@ Control Language="C#" Inherits="Brareza.SV.Web.Controls.advAdvanced" AutoEventWireup="false" %>
<%@ Register TagPrefix="sv" TagName="ctrlNameDescription" Src="~/Controls/CtrlNameDescription.ascx" %>
<%@ Register TagPrefix="sv" TagName="ctrlDownloadExecutionOption" Src="~/Controls/ctrlDownloadExecutionOption.ascx" %>
<asp:CheckBox id="cbTrackEvents" runat="server" />
<sv:ctrlNameDescription id="ctrlNameDesc" runat="server" />
<sv:ctrlDownloadExecutionOption id="ctrlDownloadExecutionOption" runat="server" />
