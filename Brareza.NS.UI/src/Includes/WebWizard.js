// Client side of the WebWizard control (Brareza.NS.UI.Controls.WebWizard, 024) and of its step
// pages (WebWizardPage), loaded from the control's BehaviourPath by both. The container page shows
// each step page in a frame inside divBody. A wizard button sets the step page's
// txtWizardEventName field to WizardNext, WizardBack, WizardFinish or WizardCancel and submits its
// form when the page's button RequiresPostBack; WebWizardPage then runs the button's server handler
// and redirects to the page that follows. Each step page sets the parent.* values below, and sends
// its buttons and messages in the state document of its xmlContent island.

// Set by each step page (WebWizardPage.RegisterWebWizardPagePropertiesOnClient)
var sWizardTitle = "", sWizardSubTitle = "", iActivePageIndex = -1, sProgressDisplayFormat = "";
var sApplyButtonText = "", sApplyButtonAccessKey = "", iWizardPagesCount = 0, iSummaryPageIndex = -1;
var fWizardNextWidth, fWizardBackWidth, fWizardFinishWidth, fWizardCancelWidth, fWizardApplyWidth;
// Set by a step page after its Cancel or Finish when the control has a redirect URL
var bCancelRedirect = false, bOKRedirect = false;

var aWizardPages = [];			// { url, name } of each page in wizardInfoXml, by PageIndex
var sWizardEventName = "";		// the last button event sent to a step page
var iWizardEventPageIndex = -1;	// the page it was sent from

function webWizard_OnLoad()
{
	var oPages = document.getElementById("wizardInfoXml").getElementsByTagName("Page");
	for (var i = 0; i < oPages.length; i++)
	{
		aWizardPages[parseInt(oPages[i].getAttribute("PageIndex"), 10)] =
			{ url: oPages[i].getAttribute("PageURL"), name: oPages[i].getAttribute("FriendlyName") };
	}
	document.getElementById("divWizLoadingMsg").innerHTML = sPageLoadingMessage;

	var oFrame = document.createElement("iframe");
	oFrame.id = oFrame.name = "frmWizardPage";
	oFrame.frameBorder = "0";
	oFrame.style.width = "100%";
	oFrame.onload = webWizard_OnPageLoad;
	webWizard_SetLoading();
	oFrame.src = aWizardPages[iStartPageIndex].url;
	document.getElementById("divBody").appendChild(oFrame);
}

function btnWizardNext_OnClick()	{ return webWizard_OnButton("Next"); }
function btnWizardBack_OnClick()	{ return webWizard_OnButton("Back"); }
function btnWizardFinish_OnClick()	{ return webWizard_OnButton("Finish"); }
function btnWizardCancel_OnClick()	{ return webWizard_OnButton("Cancel"); }

// Runs the step page's client handler (the button's OnClientClick, when the page has it), then
// posts the event to the step page, or moves on the client when the button needs no postback.
function webWizard_OnButton(sButton)
{
	var oPage = document.getElementById("frmWizardPage").contentWindow;
	var oState = webWizard_GetState(oPage, "Property:Wizard" + sButton);
	var sClientClick = webWizard_Text(oState, "OnClientClick");
	if (sClientClick && typeof(oPage[sClientClick]) == "function" && oPage[sClientClick]() == false)
	{
		return false;
	}
	sWizardEventName = "Wizard" + sButton;
	iWizardEventPageIndex = iActivePageIndex;
	if (webWizard_Text(oState, "RequiresPostBack") == "true")
	{
		bCancelRedirect = bOKRedirect = false;
		webWizard_SetLoading();
		oPage.document.getElementById("txtWizardEventName").value = sWizardEventName;
		oPage.document.forms[0].submit();
	}
	else if (sButton == "Cancel")
	{
		webWizard_Close(sCancelRedirectURL);
	}
	else if (sButton == "Finish" && iActivePageIndex == webWizard_SummaryPageIndex())
	{
		webWizard_Close(sOKRedirectURL);
	}
	else if (oState != null)	// with no step state (an error page) the wizard stays where it is
	{
		var iPage = sButton == "Next" ? iActivePageIndex + 1 : sButton == "Back" ? iActivePageIndex - 1 : webWizard_SummaryPageIndex();
		for (var i = 0; oPage.sNextActivePage && i < aWizardPages.length; i++)
		{
			if (aWizardPages[i].name == oPage.sNextActivePage)
				iPage = i;
		}
		webWizard_ShowPage(iPage);
	}
	return false;
}

// A step page has loaded: show its title, progress, buttons and messages, or close the wizard
// after its Cancel, or after a Finish on the summary page that reported no error.
function webWizard_OnPageLoad()
{
	var oPage = document.getElementById("frmWizardPage").contentWindow;
	document.getElementById("divLoadingWizard").style.display = "none";
	document.getElementById("divHeader").style.display = document.getElementById("divBody").style.display =
		document.getElementById("divFooter").style.display = "";
	var bWizardPage = oPage.document.getElementById("txtWizardEventName") != null;	// else the application's error page
	var bErrors = bWizardPage && webWizard_ShowMessages(oPage);
	var iHeight = document.documentElement.clientHeight - 20;
	var aPanels = ["divHeader", "divInformationFrame", "divWarningFrame", "divCriticalErrorFrame", "divFooter"];
	for (var i = 0; i < aPanels.length; i++)
		iHeight -= document.getElementById(aPanels[i]).offsetHeight;
	document.getElementById("frmWizardPage").style.height = Math.max(200, iHeight) + "px";
	if (!bWizardPage)
	{
		return;
	}
	if (bCancelRedirect || webWizard_Text(webWizard_GetState(oPage, "Field:m_bCloseWindow"), "boolean") == "true")
	{
		webWizard_Close(sCancelRedirectURL);
		return;
	}
	var iSummaryPage = webWizard_SummaryPageIndex();
	if (bOKRedirect || (sWizardEventName == "WizardFinish" && iWizardEventPageIndex == iSummaryPage && iActivePageIndex == iSummaryPage && !bErrors))
	{
		webWizard_Close(sOKRedirectURL);
		return;
	}
	sWizardEventName = "";

	document.getElementById("divWizTitle").innerHTML = sWizardTitle;
	document.getElementById("divWizSubTitle").innerHTML = sWizardSubTitle;
	document.getElementById("divProgress").innerHTML = sProgressDisplayFormat.replace("{0}", iActivePageIndex + 1).replace("{1}", iWizardPagesCount);
	webWizard_SetButton(oPage, "Back", fWizardBackWidth);
	webWizard_SetButton(oPage, "Next", fWizardNextWidth);
	webWizard_SetButton(oPage, "Cancel", fWizardCancelWidth);
	webWizard_SetButton(oPage, "Finish", fWizardFinishWidth);
	if (bShowSummaryPage && iActivePageIndex == iSummaryPage)
	{
		var oFinish = document.getElementById("btnWizardFinish");
		oFinish.innerHTML = sApplyButtonText;
		oFinish.accessKey = sApplyButtonAccessKey;
		oFinish.style.width = fWizardApplyWidth + "px";
	}
}

function webWizard_ShowPage(iPageIndex)
{
	webWizard_SetLoading();
	document.getElementById("frmWizardPage").src = aWizardPages[iPageIndex].url;
}

function webWizard_SetLoading()
{
	document.getElementById("divProgress").innerHTML = sPageLoadingMessage;
	if (bDisableWizardButtonsWhileLoading)
	{
		var aButtons = ["btnWizardBack", "btnWizardNext", "btnWizardFinish", "btnWizardCancel"];
		for (var i = 0; i < aButtons.length; i++)
			document.getElementById(aButtons[i]).disabled = true;
	}
}

function webWizard_SummaryPageIndex()
{
	var iIndex = parseInt(iSummaryPageIndex, 10);
	return iIndex >= 0 ? iIndex : bShowSummaryPage ? iWizardPagesCount - 1 : -1;
}

function webWizard_Close(sRedirectURL)
{
	if (sRedirectURL != "")
		window.location.href = sRedirectURL;
	else
		window.close();
}

// Shows the step page's WizardBack/Next/Cancel/Finish button (WizardButton) on the wizard's button.
function webWizard_SetButton(oPage, sButton, fWidth)
{
	var oButton = document.getElementById("btnWizard" + sButton);
	var oState = webWizard_GetState(oPage, "Property:Wizard" + sButton);
	oButton.style.display = webWizard_Text(oState, "Visible") == "false" ? "none" : "";
	oButton.disabled = webWizard_Text(oState, "Enabled") == "false";
	if (webWizard_Text(oState, "InnerHTML"))
		oButton.innerHTML = webWizard_Text(oState, "InnerHTML");
	oButton.accessKey = webWizard_Text(oState, "AccessKey") || "";
	oButton.style.width = fWidth + "px";
}

// Shows the critical errors, warnings and information the step page reported (AddMessage,
// ShowMessages); returns whether it shows a critical error.
function webWizard_ShowMessages(oPage)
{
	var aKinds = [["CriticalError", "CriticalErrors"], ["Warning", "Warnings"], ["Information", "Information"]];
	var bErrors = false;
	for (var i = 0; i < aKinds.length; i++)
	{
		var oList = webWizard_GetState(oPage, "Field:m_list" + aKinds[i][1]);
		var aMessages = oList == null ? [] : oList.getElementsByTagName("string");
		var bShow = webWizard_Text(webWizard_GetState(oPage, "Field:m_bShow" + aKinds[i][1]), "boolean") == "true" && aMessages.length > 0;
		var sHtml = "";
		for (var j = 0; j < aMessages.length; j++)
			sHtml += (j > 0 ? "<br>" : "") + aMessages[j].innerHTML;
		document.getElementById("div" + aKinds[i][0] + "List").innerHTML = sHtml;
		document.getElementById("div" + aKinds[i][0] + "Frame").style.display = bShow ? "" : "none";
		bErrors = bErrors || (bShow && i == 0);
	}
	return bErrors;
}

// Returns the Value element of the member sName ("Property:WizardNext", "Field:m_bCloseWindow")
// that the step page persisted for the client (Scope.ServerAndClient) under its own URL.
function webWizard_GetState(oPage, sName)
{
	var oContent = oPage.document.getElementById("xmlContent");
	var sPageURL = decodeURIComponent(oPage.location.href);
	var oObjects = oContent == null ? [] : oContent.getElementsByTagName("PersistedObject");
	for (var i = 0; i < oObjects.length; i++)
	{
		if (oObjects[i].getAttribute("name") != sPageURL)
			continue;
		var oItems = oObjects[i].getElementsByTagName("Item");
		for (var j = 0; j < oItems.length; j++)
		{
			if (webWizard_Text(oItems[j], "Name") == sName)
				return oItems[j].getElementsByTagName("Value")[0];
		}
	}
	return null;
}

// Own text of the first sTag element under oNode, or null. Parsed as the page's HTML, an empty
// element written as <Tag /> holds the elements after it, so only its own text nodes are read.
function webWizard_Text(oNode, sTag)
{
	var oFound = oNode == null ? [] : oNode.getElementsByTagName(sTag);
	if (oFound.length == 0)
		return null;
	var sText = "";
	for (var oChild = oFound[0].firstChild; oChild != null; oChild = oChild.nextSibling)
	{
		if (oChild.nodeType == 3)
			sText += oChild.nodeValue;
	}
	return sText.replace(/^\s+|\s+$/g, "");
}
