<%@ Page Language="C#" Inherits="Brareza.TaskManagement.Web.TaskScheduleMaintenance" %>
<%@ Register TagPrefix="bw" Namespace="Brareza.WebControls" Assembly="Brareza" %>
<%@ Register TagPrefix="dnl" Namespace="Brareza.DotNetLib.UI.WebControls" Assembly="Brareza" %>
<%@ Register TagPrefix="tmc" Namespace="Brareza.TaskManagement.UI.Controls" Assembly="Brareza" %>
<html>
<body>
<form id="mf" runat="server">
<bw:HelpControl id="m_helpCtrl" runat="server" />
<bw:VirtualWindowManagerControl id="windowManager" runat="server" />
<bw:HierarchyControl id="hierarchyControl" runat="server" />
<dnl:SectionLayoutControl id="ml" runat="server" />
<bw:DialogTitleControl id="m_dialogBanner" runat="server" />
<tmc:TaskSchedulingControl id="m_sc" runat="server" />
<tmc:DialogBannerBottomControl id="m_okCancel" runat="server" />
<asp:PlaceHolder id="m_placeExtra" runat="server" />
<bw:PageDirtyControl id="m_basePageDirtyCtrl" runat="server" />
<tmc:TaskManagementPersonalizationControl id="m_basePersonalization" runat="server" />
</form>
</body>
</html>
