<%@ Page Language="C#" Inherits="Brareza.TaskManagement.Web.BrarezaTaskTypeInfo" %>
<%@ Register TagPrefix="bw" Namespace="Brareza.WebControls" Assembly="Brareza" %>
<%@ Register TagPrefix="nsc" Namespace="Brareza.NS.UI.Controls" Assembly="Brareza" %>
<html>
<body>
<form id="mainForm" runat="server">
<bw:HelpControl id="m_helpCtrl" runat="server" />
<nsc:PageTitleTreeHookupControl id="pageTitleTreeHookupControl" runat="server" />
<bw:VirtualWindowManagerControl id="windowManager" runat="server" />
<bw:BreadCrumbControl id="m_breadCrumbCtrl" runat="server" />
<bw:PageTitleControl id="m_pageTitleCtrl" runat="server" />
<asp:Label id="m_Help" runat="server" />
<asp:HyperLink id="m_Link" runat="server" />
</form>
</body>
</html>
