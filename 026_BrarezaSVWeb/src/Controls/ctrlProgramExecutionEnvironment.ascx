<%@ Control Language="C#" Inherits="Brareza.SV.Web.Controls.ctrlProgramExecutionEnvironment" AutoEventWireup="false" %>
<%@ Register TagPrefix="nsui" Namespace="Brareza.NS.UI.Controls" Assembly="Brareza" %>
<asp:Label id="lblRunWithRights" runat="server" />
<asp:DropDownList id="ddRunWithRights" runat="server" />
<asp:Label id="lblUserDomain" runat="server" />
<asp:TextBox id="tbUserDomain" runat="server" />
<nsui:UserPasswordCtrl id="ctlUserPasswordExe" runat="server" />
<asp:Label id="lblProgramCanRun" runat="server" />
<asp:DropDownList id="ddProgramCanRun" runat="server" />
<asp:Panel id="pnlStartWindow" runat="server" />
<asp:Label id="lblStartingWindow" runat="server" />
<asp:DropDownList id="ddStartingWindow" runat="server" />
