<%@ Control Language="C#" Inherits="Brareza.SV.Web.Controls.ctrlAfterRunOptions" AutoEventWireup="false" %>
<asp:Label id="lblForceQuit" runat="server" />
<asp:Label id="lblAfterRunning" runat="server" />
<asp:Label id="lblMinutes3" runat="server" />
<asp:Label id="lblMaxRestartDeferral" runat="server" />
<asp:TextBox id="tbMaxRestartDeferral" runat="server" />
<asp:DropDownList id="ddAfterRunning" runat="server" />
<asp:CheckBox id="cbForceQuit" runat="server" />
<input type="hidden" id="hdnForceQuitStrings" runat="server" />
