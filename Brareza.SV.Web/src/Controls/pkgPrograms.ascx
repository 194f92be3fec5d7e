<%@ Control Language="C#" Inherits="Brareza.SV.Web.Controls.pkgPrograms" AutoEventWireup="false" %>
<%@ Register TagPrefix="sv" TagName="ctrlProgramExecutionProperty" Src="~/Controls/ctrlProgramExecutionProperty.ascx" %>
<%@ Register TagPrefix="sv" TagName="ctrlNameDescription" Src="~/Controls/CtrlNameDescription.ascx" %>
<%@ Register TagPrefix="sv" TagName="ctrlProgramExecutionEnvironment" Src="~/Controls/ctrlProgramExecutionEnvironment.ascx" %>
<%@ Register TagPrefix="sv" TagName="ctrlAfterRunOptions" Src="~/Controls/ctrlAfterRunOptions.ascx" %>
<%@ Register TagPrefix="sv" TagName="ctrlPackageSourceLocationPurgingOption" Src="~/Controls/pkgSourceLocationPurgingOption.ascx" %>
<asp:Button id="btnDelProgram" runat="server" />
<asp:Button id="btnNewProgram" runat="server" />
<asp:DropDownList id="ddPrograms" runat="server" />
<asp:Label id="lblConfirmPassword" runat="server" />
<asp:Label id="lblPassword" runat="server" />
<asp:Label id="lblProgram" runat="server" />
<asp:Label id="lblUserName" runat="server" />
<asp:Panel id="pnlControls" runat="server" />
<asp:TextBox id="tbConfirmPassword" runat="server" />
<asp:TextBox id="tbPassword" runat="server" />
<asp:TextBox id="tbUserName" runat="server" />
<input type="hidden" id="hidPrgGuid" runat="server" />
<input type="hidden" id="tbSourceType" runat="server" />
<input type="hidden" id="hidPkgGuid" runat="server" />
<sv:ctrlProgramExecutionProperty id="ctrlProgramExecutionProperty" runat="server" />
<sv:ctrlNameDescription id="ctrlNameDescriptions" runat="server" />
<sv:ctrlProgramExecutionEnvironment id="ctrlProgramExecutionEnvironment" runat="server" />
<sv:ctrlAfterRunOptions id="ctrlAfterRunOption" runat="server" />
<asp:Panel id="pnlControlsOne" runat="server" />
<asp:Label id="lblHea" runat="server" />
<asp:Label id="Label1" runat="server" />
<asp:Label id="Label2" runat="server" />
<asp:Label id="lblExecution" runat="server" />
<asp:Label id="lblEnvironment" runat="server" />
<input type="hidden" id="hidPackageLocation" runat="server" />
<sv:ctrlPackageSourceLocationPurgingOption id="ctrlPackageSourceLocationPurgingOption" runat="server" />
