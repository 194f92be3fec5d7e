<%@ Control Language="C#" Inherits="Brareza.SV.Web.Controls.ctrlProgramExecutionProperty" AutoEventWireup="false" %>
<asp:TextBox id="tbCommandLine" runat="server" />
<asp:Panel id="pnlAdvWiz" runat="server" />
<asp:Panel id="pnlAdvWiz1" runat="server" />
<asp:Panel id="div_cmdline" runat="server" />
<input type="button" id="btnCmdLine" runat="server" />
<span id="spBrowse" runat="server"></span>
<asp:Label id="lblEstDiskSpace" runat="server" />
<asp:TextBox id="tbEstDiskSpace" runat="server" />
<asp:Label id="lblKb" runat="server" />
<asp:Label id="lblEstRunTime" runat="server" />
<asp:Label id="lblMinutes1" runat="server" />
<asp:Label id="lblTerminateAfter" runat="server" />
<asp:Label id="lblMinutes2" runat="server" />
<input type="text" id="tbEstRunTime" runat="server" />
<input type="text" id="tbTerminateAfter" runat="server" />
<asp:Label id="lblCommandLine" runat="server" />
