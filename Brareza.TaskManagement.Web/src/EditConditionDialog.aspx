<%@ Page Language="C#" Inherits="Brareza.TaskManagement.Web.EditConditionDialog" %>
<%@ Register TagPrefix="bw" Namespace="Brareza.WebControls" Assembly="Brareza" %>
<%@ Register TagPrefix="dnl" Namespace="Brareza.DotNetLib.UI.WebControls" Assembly="Brareza" %>
<%@ Register TagPrefix="tmc" Namespace="Brareza.TaskManagement.UI.Controls" Assembly="Brareza" %>
<html>
<body>
<form id="mainForm" runat="server">
<tmc:ModalDialogCloser id="m_closer" runat="server" />
<dnl:SectionLayoutControl id="m_layout" runat="server" />
<bw:PageTitleControl id="m_pageTitle" runat="server" />
<bw:StatusPanelControl id="m_statusPanel" runat="server" />
<asp:PlaceHolder id="m_placeCondition" runat="server" />
<tmc:DialogBannerBottomControl id="m_okCancel" runat="server" />
<bw:PageDirtyControl id="m_basePageDirtyCtrl" runat="server" />
<tmc:PageInstanceCache id="m_cache" runat="server" />
</form>
</body>
</html>
