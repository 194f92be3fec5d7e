<%@ Control Language="C#" Inherits="Brareza.SV.Web.Controls.ctrlDownloadExecutionOption" AutoEventWireup="false" %>
<asp:Label id="lblDownloadOptions" runat="server" />
<asp:Label id="lblDownloadWarning" runat="server" />
<asp:RadioButton id="rdUseDefaults" runat="server" />
<asp:RadioButton id="rdUseSpecific" runat="server" />
<asp:Label id="lblExecuteLocal" runat="server" />
<asp:RadioButton id="rdImmediate" runat="server" />
<asp:RadioButton id="rdBeforeExecution" runat="server" />
<asp:CheckBox id="cbMulticast" runat="server" />
<table><tr><td id="trMulticastPackage" runat="server"></td></tr></table>
