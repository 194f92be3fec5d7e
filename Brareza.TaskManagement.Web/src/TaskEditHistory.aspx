<%@ Page Language="C#" Inherits="Brareza.TaskManagement.Web.TaskEditHistory" %>
<%@ Register TagPrefix="bw" Namespace="Brareza.WebControls" Assembly="Brareza" %>
<%@ Register TagPrefix="tmc" Namespace="Brareza.TaskManagement.UI.Controls" Assembly="Brareza" %>
<html>
<body>
<form id="form1" runat="server">
<bw:VirtualWindowManagerControl id="windowManager" runat="server" />
<tmc:DialogHeader id="m_dialogHeader" runat="server" />
<asp:PlaceHolder id="m_placeGrid" runat="server" />
<div id="m_selectVersion" runat="server"></div>
<tmc:DialogBannerBottomControl id="m_okCancel" runat="server" />
</form>
</body>
</html>
