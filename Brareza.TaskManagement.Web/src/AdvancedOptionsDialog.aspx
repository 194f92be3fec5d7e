<%@ Page Language="C#" Inherits="Brareza.TaskManagement.Web.AdvancedOptionsDialog" %>
<%@ Register TagPrefix="bw" Namespace="Brareza.WebControls" Assembly="Brareza" %>
<%@ Register TagPrefix="dnl" Namespace="Brareza.DotNetLib.UI.WebControls" Assembly="Brareza" %>
<%@ Register TagPrefix="tmc" Namespace="Brareza.TaskManagement.UI.Controls" Assembly="Brareza" %>
<html>
<body>
<form id="form1" runat="server">
<dnl:SectionLayoutControl id="m_advOptionsLayout" runat="server" />
<div id="middleDiv" runat="server"></div>
<bw:StatusPanelControl id="m_statusPanel" runat="server" />
<tmc:DialogBannerBottomControl id="m_okCancel" runat="server" />
<bw:PageDirtyControl id="m_basePageDirtyCtrl" runat="server" />
</form>
</body>
</html>
