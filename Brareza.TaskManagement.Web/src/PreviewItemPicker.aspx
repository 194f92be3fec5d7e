<%@ Page Language="C#" Inherits="Brareza.TaskManagement.Web.PreviewItemPicker" %>
<%@ Register TagPrefix="bw" Namespace="Brareza.WebControls" Assembly="Brareza" %>
<%@ Register TagPrefix="dnl" Namespace="Brareza.DotNetLib.UI.WebControls" Assembly="Brareza" %>
<%@ Register TagPrefix="tmc" Namespace="Brareza.TaskManagement.UI.Controls" Assembly="Brareza" %>
<html>
<body>
<form id="mainForm" runat="server">
<dnl:SectionLayoutControl id="m_pageLayout" runat="server" />
<bw:DialogTitleControl id="m_dialogTitle" runat="server" />
<tmc:PreviewItemPickerControl id="m_picker" runat="server" />
<tmc:DialogBannerBottomControl id="m_dialogBottom" runat="server" />
<bw:CallbackControl id="ctlPageCallback" runat="server" />
</form>
</body>
</html>
