<%@ Page Language="C#" Inherits="Brareza.SV.Web.Wizard.wizAdvancedSetting" AutoEventWireup="false" %>
<%@ Register TagPrefix="sv" TagName="ctrlDownloadExecutionOption" Src="~/Controls/ctrlDownloadExecutionOption.ascx" %>
<%@ Register TagPrefix="sv" TagName="ctrlNameDescription" Src="~/Controls/CtrlNameDescription.ascx" %>
<html>
<body>
<form runat="server">
<asp:Label id="lblSubHeading1" runat="server" />
<asp:CheckBox id="cbTrackStatusEvent" runat="server" />
<sv:ctrlDownloadExecutionOption id="ctrlDownloadExecutionOption" runat="server" />
<sv:ctrlNameDescription id="ctrlNameDesc" runat="server" />
</form>
</body>
</html>
