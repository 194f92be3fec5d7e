<%@ Page Language="C#" Inherits="Brareza.TaskManagement.Web.CreateNewSchedule" %>
<%@ Register TagPrefix="bw" Namespace="Brareza.WebControls" Assembly="Brareza" %>
<%@ Register TagPrefix="dnl" Namespace="Brareza.DotNetLib.UI.WebControls" Assembly="Brareza" %>
<%@ Register TagPrefix="tmc" Namespace="Brareza.TaskManagement.UI.Controls" Assembly="Brareza" %>
<html>
<body>
<form id="form1" runat="server">
<dnl:SectionLayoutControl id="m_createNewLayout" runat="server" />
<bw:DialogTitleControl id="m_dialogBanner" runat="server" />
<bw:StatusPanelControl id="m_statusPanel" runat="server" />
<asp:Label id="lblScheduleName" runat="server" />
<asp:TextBox id="txtScheduleName" runat="server" />
<asp:Label id="lblScheduleDescription" runat="server" />
<asp:TextBox id="txtScheduleDescription" runat="server" />
<bw:PolicyScheduleControl id="policySchedule" runat="server" />
<tmc:DialogBannerBottomControl id="m_okCancel" runat="server" />
<tmc:TaskManagementPersonalizationControl id="m_basePersonalization" runat="server" />
</form>
</body>
</html>
