<%@ Control Language="C#" Inherits="Brareza.SV.Web.Controls.ctrlNameDescription" AutoEventWireup="false" %>
<asp:Panel id="pnlControls" runat="server" />
<asp:Label id="lblName" runat="server" />
<asp:TextBox id="txtName" runat="server" />
<asp:Label id="lblDescription" runat="server" />
<asp:TextBox id="txtDescription" runat="server" />
<asp:Label id="lblPriority" runat="server" />
<asp:DropDownList id="ddPriority" runat="server" />
<table id="tbNameDesc" runat="server"></table>
