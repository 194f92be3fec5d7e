<%@ Control Language="C#" Inherits="Brareza.SV.Web.Controls.ctrlTaskRemovalAvailability" AutoEventWireup="false" %>
<%@ Register TagPrefix="cui" Namespace="Brareza.Common.UI" Assembly="Brareza" %>
<asp:Label id="lblRemoveTitle" runat="server" />
<asp:CheckBox id="cbRemove" runat="server" />
<asp:Label id="lblAvailability" runat="server" />
<asp:CheckBox id="cbValidFrom" runat="server" />
<asp:Label id="lblValidFrom" runat="server" />
<cui:DateTimeCtrl id="ctrlStartDate" runat="server" />
<asp:DropDownList id="ddUntil" runat="server" />
<asp:CheckBox id="cbValidTill" runat="server" />
<cui:DateTimeCtrl id="ctrlEndDate" runat="server" />
<asp:CheckBox id="cbUTC" runat="server" />
<asp:Panel id="pnlRemove" runat="server" />
