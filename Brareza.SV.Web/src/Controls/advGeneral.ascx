<%@ Control Language="C#" Inherits="Brareza.SV.Web.Controls.advGeneral" AutoEventWireup="false" %>
<%@ Register TagPrefix="nsui" Namespace="Brareza.NS.UI.Controls" Assembly="Brareza" %>
<%@ Register TagPrefix="sv" TagName="ctrlRunOptions" Src="~/Controls/ctrlRunOptions.ascx" %>
<%@ Register TagPrefix="sv" TagName="ctrlTaskRemovalAvailability" Src="~/Controls/ctrlTaskRemovalAvailability.ascx" %>
<%@ Register TagPrefix="sv" TagName="ctrlNameDescription" Src="~/Controls/CtrlNameDescription.ascx" %>
<asp:DropDownList id="ddProgramName" runat="server" />
<asp:Label id="lblAppliesToCollection" runat="server" />
<asp:Label id="lblProgramName" runat="server" />
<asp:Label id="lblSchedulingOptions" runat="server" />
<asp:HyperLink id="lnkShowProgram" runat="server" />
<nsui:CollectionPickerCtrl id="collectionPicker" runat="server" />
<nsui:NavigationCtrl id="navControl" runat="server" />
<nsui:PolicyEnabledCtrl id="policyEnabledCtrl" runat="server" />
<asp:Label id="lblPackagePicker" runat="server" />
<asp:LinkButton id="lnkSelectPackage" runat="server" />
<asp:ImageButton id="imgSelectPackage" runat="server" />
<input type="hidden" id="tbPackageGuid" runat="server" />
<asp:HyperLink id="lnkShowPackage" runat="server" />
<sv:ctrlRunOptions id="ctrlRunOptions" runat="server" />
<sv:ctrlTaskRemovalAvailability id="ctrlTaskRemovalAvailability" runat="server" />
<sv:ctrlNameDescription id="ctrlNameDesc" runat="server" />
<asp:TextBox id="hndRetText" runat="server" />
