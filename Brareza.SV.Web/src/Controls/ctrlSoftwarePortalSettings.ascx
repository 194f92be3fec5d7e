<%@ Control Language="C#" Inherits="Brareza.SV.Web.Controls.ctrlSoftwarePortalSettings" AutoEventWireup="false" %>
<asp:Label id="lblInstallSoftware" runat="server" />
<asp:DataGrid id="dgInstallSoftware" runat="server" />
<asp:DataGrid id="dgInstallOnApproval" runat="server" />
<asp:ImageButton id="imgBtnRemoveInstallSoftware" runat="server" />
<asp:ImageButton id="imgBtnRemoveInstallOnApproval" runat="server" />
<asp:ImageButton id="imgBtnAddInstallSoftware" runat="server" />
<asp:ImageButton id="imgBtnAddInstallOnApproval" runat="server" />
<asp:Label id="lblInstallOnApproval" runat="server" />
<input type="hidden" id="hdnRoleSid" runat="server" />
<input type="hidden" id="hidFlag" runat="server" />
<input type="hidden" id="hdnResults" runat="server" />
<input type="hidden" id="hndGrantFlag" runat="server" />
<asp:Label id="lblOwner" runat="server" />
<asp:Label id="lblOwnerValue" runat="server" />
<asp:Panel id="pnlOwner" runat="server" />
<asp:Button id="btnGrant" runat="server" />
<asp:Label id="lblISNoData" runat="server" />
<asp:Label id="lblIOANoData" runat="server" />
<input type="hidden" id="hdnACETrusteesIS" runat="server" />
<input type="hidden" id="hdnACETrusteesIOA" runat="server" />
