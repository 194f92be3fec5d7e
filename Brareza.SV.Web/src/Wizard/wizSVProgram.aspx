<%@ Page Language="C#" Inherits="Brareza.SV.Web.Wizard.wizSVProgram" AutoEventWireup="false" %>
<%@ Register TagPrefix="sv" TagName="ctrlAfterRunOptions" Src="~/Controls/ctrlAfterRunOptions.ascx" %>
<%@ Register TagPrefix="sv" TagName="ctrlProgramExecutionEnvironment" Src="~/Controls/ctrlProgramExecutionEnvironment.ascx" %>
<%@ Register TagPrefix="sv" TagName="ctrlProgramExecutionProperty" Src="~/Controls/ctrlProgramExecutionProperty.ascx" %>
<html>
<body>
<form runat="server">
<asp:Label id="lblTitle" runat="server" />
<asp:Label id="lblUserRightsTitle" runat="server" />
<asp:Label id="lblWindowStyleTitle" runat="server" />
<asp:Label id="lblStartingWindow" runat="server" />
<asp:DropDownList id="ddStartingWindow" runat="server" />
<asp:Label id="lblAfterRunningTitle" runat="server" />
<input type="text" id="lblPackage" runat="server" />
<input type="hidden" id="tbHidden" runat="server" />
<input type="hidden" id="tbHdnUser" runat="server" />
<asp:Label id="lblRequiredField" runat="server" />
<asp:Label id="lblPrgExe" runat="server" />
<asp:Panel id="pnlCtrlPro" runat="server" />
<sv:ctrlAfterRunOptions id="ctrlAfterRunOptions" runat="server" />
<sv:ctrlProgramExecutionEnvironment id="ctrlProgramExecutionEnvironment" runat="server" />
<sv:ctrlProgramExecutionProperty id="ctrlProgramExecutionProperty" runat="server" />
</form>
</body>
</html>
