<%@ Page Language="C#" Inherits="Brareza.SV.Web.dlgPackagePicker" AutoEventWireup="false" %>
<%@ Register TagPrefix="nsui" Namespace="Brareza.NS.UI.Controls" Assembly="Brareza" %>
<html>
<body>
<form runat="server">
<asp:Label id="lblPackageTitle" runat="server" />
<nsui:TreeViewCtrl3 id="SVPackageTree" runat="server" />
<nsui:AutoResizeHtmlInput id="btnOk" runat="server" />
<nsui:AutoResizeHtmlInput id="btnCancel" runat="server" />
<asp:Label id="lblPageTitle" runat="server" />
<asp:Label id="lblPageSpiel" runat="server" />
<input type="hidden" id="tbPackageGuid" runat="server" />
<input type="hidden" id="tbProgramGuid" runat="server" />
<input type="hidden" id="tbNSImagesVirtualPath" runat="server" />
<input type="hidden" id="tbNSVirtualPath" runat="server" />
<asp:Label id="Label1" runat="server" />
<input type="hidden" id="tbHidden" runat="server" />
<input type="hidden" id="tbHdnOperation" runat="server" />
</form>
</body>
</html>
