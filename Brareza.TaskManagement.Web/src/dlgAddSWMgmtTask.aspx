<%@ Page Language="C#" Inherits="Brareza.TaskManagement.Web.dlgAddSWMgmtTask" %>
<%@ Register TagPrefix="bw" Namespace="Brareza.WebControls" Assembly="Brareza" %>
<html>
<head id="Head1" runat="server">
</head>
<body>
<form id="form1" runat="server">
<bw:VirtualWindowManagerControl id="windowManager" runat="server" />
<bw:HelpControl id="ctrlHelp" runat="server" />
<bw:PageDirtyControl id="m_basePageDirtyCtrl" runat="server" />
<bw:DialogTitleControl id="ctrlDialogTitle" runat="server" />
<bw:StatusPanelControl id="ctrlStatusPanel" runat="server" />
<img id="imgTask" runat="server" />
<asp:TextBox id="txtTaskName" runat="server" />
<asp:TextBox id="txtTaskDesc" runat="server" />
<bw:SectionHeadingControl id="lblTaskText" runat="server" />
<asp:PlaceHolder id="ctrlTaskPlaceHolder" runat="server" />
<input type="hidden" id="hdnInit" runat="server" />
<asp:PlaceHolder id="ctrlAdvPlaceHolder" runat="server" />
<bw:PageConfirmationControl id="ctrlPageConfirm" runat="server" />
</form>
</body>
</html>
