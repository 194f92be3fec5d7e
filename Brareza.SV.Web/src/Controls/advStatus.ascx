<%@ Control Language="C#" Inherits="Brareza.SV.Web.Controls.advStatus" AutoEventWireup="false" %>
<asp:Label id="lblDisplayName" runat="server" />
<asp:Label id="lblName" runat="server" />
<asp:DropDownList id="ddDateFilter" runat="server" />
