<%@ Control Language="C#" Inherits="Brareza.SV.Web.Controls.ctrlTaskRemovalAvailability" AutoEventWireup="false" %>
<%@ Register TagPrefix="cui" Namespace="Brareza.Common.UI" Assembly="Brareza" %>
<asp:Label id="lblRemoveTitle" runat="server" />
<asp:CheckBox id="cbRemove" runat="server" />
<asp:Label id="lblAvailability" runat="server" />
<asp:CheckBox id="cbValidFrom" runat="server" />
<asp:Label id="lblValidFrom" runat="server" />
<cui:DateTimeCtrl id="ctrlStartDate" runat="server" />
<asp:DropDownList id="ddUntil" runat="server" />
<asp:CheckBox id="cbValidTill" runat="server" />
<cui:DateTimeCtrl id="ctrlEndDate" runat="server" />
<asp:CheckBox id="cbUTC" runat="server" />
<asp:Panel id="pnlRemove" runat="server" />
<script language="javascript">
// Until drop-down: the end date applies to ExpiresOn (index 1, as SetupDDLBs adds it) alone.
function setXon()
{
	var ddUntil = document.getElementById("<%= ddUntil.ClientID %>");
	document.getElementById("<%= ctrlEndDate.ClientID %>").disabled = ddUntil.disabled || ddUntil.selectedIndex != 1;
}

// A date changed: its text goes to the page's tbHdnFromDate or tbHdnToDate, which the wizard's
// collection step reads back with DateTime.Parse.
function UpdateFromToDates(bFrom)
{
	var sDate = document.getElementById(bFrom ? "<%= ctrlStartDate.ClientID %>" : "<%= ctrlEndDate.ClientID %>").value;
	document.getElementById(bFrom ? "tbHdnFromDate" : "tbHdnToDate").value = sDate;
}
</script>
