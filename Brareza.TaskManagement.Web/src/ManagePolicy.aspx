<%@ Page Language="C#" Inherits="Brareza.TaskManagement.Web.ManagePolicy" %>
<%@ Register TagPrefix="bw" Namespace="Brareza.WebControls" Assembly="Brareza" %>
<%@ Register TagPrefix="nsc" Namespace="Brareza.NS.UI.Controls" Assembly="Brareza" %>
<%@ Register TagPrefix="tmc" Namespace="Brareza.TaskManagement.UI.Controls" Assembly="Brareza" %>
<html>
<head runat="server">
<title id="pageTitle" runat="server"></title>
</head>
<body>
<form id="mainForm" runat="server">
<nsc:PageTitleTreeHookupControl id="pageTitleTreeHookupControl" runat="server" />
<nsc:MessagingCtrl id="m_messagingCtrl" runat="server" />
<bw:VirtualWindowManagerControl id="windowManager" runat="server" />
<bw:HelpControl id="m_helpCtrl" runat="server" />
<bw:BreadCrumbControl id="m_breadCrumbCtrl" runat="server" />
<bw:HierarchyControl id="hierarchyControl" runat="server" />
<bw:PageTitleControl id="m_pageTitleCtrl" runat="server" />
<bw:StatusPanelControl id="m_statusPanel" runat="server" />
<bw:ExpandableStatusControl id="m_policySection" runat="server" />
<bw:ExpandableStatusControl id="m_statusSection" runat="server" />
<bw:PageConfirmationControl id="m_pageConfirmation" runat="server" />
<bw:PageDirtyControl id="m_basePageDirtyCtrl" runat="server" />
<tmc:TaskManagementPersonalizationControl id="m_basePersonalization" runat="server" />
</form>
</body>
</html>
