#define CODE_ANALYSIS

using System;
using System.Collections.Generic;
using System.Web.UI;
using Brareza.DotNetLib;
using Brareza.NS.Exceptions;
using Brareza.NS.Logging;
using Brareza.NS.UI;
using Brareza.TaskManagement.UI.Exceptions;
using System.Text;
using System.Diagnostics.CodeAnalysis;

namespace Brareza.TaskManagement.UI
{
    /// <summary>
    /// Each browser window gets its own cache stored in session under a GUID carried in the
    /// PageInstance query parameter, so two windows on the same page do not share state.
    /// </summary>
    public class BrarezaPageInstanceCachePage : BrarezaPage, IPageInstanceCachePage
    {
        /// <summary>
        /// A fresh GUID is generated per request object; OnInit replaces it with the one from the
        /// query string when present.
        /// </summary>
        protected Guid m_pageInstanceGuid = Guid.NewGuid();

        /// <summary>
        /// On the first request this dictionary is the one stored in session; on later requests
        /// OnInit swaps it for the stored instance, so writes persist across postbacks.
        /// </summary>
        protected Dictionary<string, object> m_pageInstanceCache = new Dictionary<string, object>();
        /// <summary>
        /// Allows access to and from extenders of BrarezaPageInstanceCachePage
        /// to access the cached request post data on redirects
        /// NOTE: Only works if the redirect parameters are all encoded-on-the-URL rather than travelling in the form.
        /// </summary>
        public virtual string RequestFormPostData
        {
            get
            {
                // Returns null when nothing was cached, including pages that never went through
                // the first-visit redirect.
                if (this.m_pageInstanceCache.ContainsKey("PostData"))
                    return this.m_pageInstanceCache["PostData"] as string;
                else
                    return null;
            }
            set
            {
                this.m_pageInstanceCache["PostData"] = value;
            }
        }


        protected bool m_pageIsClosing = false;
        public bool PageIsClosing
        {
            get { return m_pageIsClosing; }
            set { m_pageIsClosing = value; }
        }

        public BrarezaPageInstanceCachePage()
        {
            // Hooked in the constructor so every derived page gets the error redirect without
            // calling base code.
            this.Error += new EventHandler(this.OnBrarezaPageInstanceCachePageError);
        }

        protected virtual void OnBrarezaPageInstanceCachePageError(object sender, EventArgs e)
        {
            Exception theError = this.Server.GetLastError();

            // InvalidJobException is still redirected below, it is only kept out of the event log.
            if ( !(theError is InvalidJobException))
            {
                EventLog.ReportException("Unhandled error", theError);
            }

            if ((theError is BrireRenUnauthorizedAccessException) || (theError is BrireRenSecurityException))
            {
                Response.Redirect("/Brareza/TaskManagement/UnauthorizedAccess.aspx");
            }
            else if (theError is IUIValidationException)
            {
                // The message is escaped before it goes on the URL because it comes from the
                // exception text and is shown on the error page.
                Response.Redirect(string.Format("/Brareza/TaskManagement/ExceptionPage.aspx?CustomMessage={0}", Brareza.Common.Escaping.Escape(theError.Message, Brareza.Common.EscapeFor.AttributeValueDoubleQuoted)));
             }
            else
            {
                Response.Redirect("/Brareza/TaskManagement/ExceptionPage.aspx");
            }
        }

        /// <summary>
        /// Determines whether the callback is from Component Art.
        /// </summary>
        /// <value>
        /// 	<c>True</c> if this a Component Art callback; otherwise, <c>false</c>.
        /// </value>
        public virtual bool IsComponentArtCallback {
            get {
                // Matches request keys that start with "Cart_" and contain "_Callback" after the
                // first character, e.g. "Cart_Grid1_Callback".
                bool bIsCartCallback = false;
                if (Context != null && Context.Request != null)
                    foreach (String s in Context.Request.Params.AllKeys)
                    {
                        if (s != null && s.StartsWith("Cart_") && s.IndexOf("_Callback") > 0)
                        {
                            bIsCartCallback = true;
                            break;
                        }
                    }
                // Any standard ASP.NET callback also counts, even without a matching key.
                if (Page.IsCallback)
                    bIsCartCallback = true;
                return bIsCartCallback;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to auto reload on session timeout.
        /// </summary>
        /// <value>
        /// 	<c>True</c> if if we should auto reload on session timeout; otherwise, <c>false</c>.
        /// </value>
        protected virtual bool AutoReloadOnSessionTimeout {
            get {
                bool returnVal = false;
                // Pages without a dirty control never auto reload; they always go to the timeout
                // page.
                if (this is IPageDirtyControlPage)
                {
                    // Reloading is only done when nothing is unsaved, so pending edits are not
                    // silently dropped.
                    if (!((IPageDirtyControlPage)this).PageDirtyControl.Dirty )
                        returnVal = true;
                }
                return returnVal;
            }
        }

        /// <summary>
        /// Sets the page to dirty or clean (and doesn't require casting to an IPageDirtyControlPage)
        /// </summary>
        public static void SetPageDirty(Page page, bool bDirty)
        {
            if (page is IPageDirtyControlPage)
                ((IPageDirtyControlPage)page).PageDirtyControl.Dirty = bDirty;
            else
                EventLog.ReportWarning("SetPageDirty: The page specified doesn't implement Brareza.TaskManagement.UI.IPageDirtyControlPage - cannot find the page dirty control");
        }

        /// <summary>
        /// Returns true if the page is dirty (and doesn't require casting to an IPageDirtyControlPage)
        /// </summary>
        public virtual bool IsPageDirty
        {
            get
            {
                // Pages without a dirty control report clean and log a warning on every read.
                bool dirty = false;
                if (this is IPageDirtyControlPage)
                    dirty = ((IPageDirtyControlPage)this).PageDirtyControl.Dirty;
                else
                    EventLog.ReportWarning("IsPageDirty: The page specified doesn't implement Brareza.TaskManagement.UI.IPageDirtyControlPage - cannot find the page dirty control");
                return dirty;
            }
        }

        /// <summary>
        /// A place for session timeouts to be handled
        /// </summary>
        public virtual void RedirectOnSessionTimeout()
        {
            // Caching is turned off first so the browser does not serve a stale copy instead of
            // following the redirect.
            this.NoCache();
            if ( this.AutoReloadOnSessionTimeout )         
                this.RedirectAutoReload();
            else
                this.RedirectToSessionTimeoutPage();
        }

        /// <summary>
        /// This is a URL with the PageInstance query string removed but the rest of the query string intact.  This allows for nested pages to reload themselves.
        /// </summary>
        [SuppressMessage("Microsoft.ACESec.CATNet.Core.Rules", "ACESEC06", Justification = "Consult etrack #2996177")]
        protected virtual string GetCurrentURLWithoutPageInstance()
        {
            // Example: "/x.aspx?a=1&PageInstance=G" becomes "/x.aspx?a=1";
            // "/x.aspx?PageInstance=G&a=1" becomes "/x.aspx&a=1".
            string url = this.Request.Url.PathAndQuery;
            string pageInstance = this.Request.QueryString["PageInstance"];

            if (pageInstance != null)
                url = url.Replace((-1 == url.IndexOf("&PageInstance", StringComparison.Ordinal)) ? $"?PageInstance={pageInstance}" : $"&PageInstance={pageInstance}", "");

            return url;
        }

        /// <summary>
        /// A place for session timeouts to be redirected
        /// </summary>
        protected virtual void RedirectToSessionTimeoutPage()
        {
            // The return URL is Base64 of its UTF-8 bytes so its own query string survives inside
            // this one.
            var targetUrl = $"SessionTimeout.aspx?sessionTimeoutUrl=" + Uri.EscapeDataString(Convert.ToBase64String(Encoding.UTF8.GetBytes(this.GetCurrentURLWithoutPageInstance())));
            this.Response.Redirect(targetUrl);
        }

        /// <summary>
        /// Reload the page as part of a session timeout - called by RedirectOnSessionTimeout
        /// </summary>
        protected virtual void RedirectAutoReload()
        {
            this.Response.Redirect(this.GetCurrentURLWithoutPageInstance());
        }

        [SuppressMessage("Microsoft.ACESec.CATNet.Core.Rules", "ACESEC06", Justification = "Consult etrack #2996177")]
        protected override void OnInit(EventArgs e)
        {
            // First visit: the PageInstance is appended and the browser is redirected, so every
            // later request carries the GUID.
            if (this.Request.QueryString["PageInstance"] == null)
            {
                string url = this.Request.Url.PathAndQuery;
                // Uses "?" when the URL has no query yet, otherwise "&".
                url = string.Format((-1 == url.IndexOf('?')) ? "{0}?PageInstance={1}" : "{0}&PageInstance={1}", url, m_pageInstanceGuid);
                //Redirect to self with PageInstance guid
                System.Web.HttpContext.Current.Session[m_pageInstanceGuid.ToString()] = m_pageInstanceCache;
                // Cache the form post data so we can retrieve it on the redirect
                this.RequestFormPostData = this.Request.Form["PostData"];
                this.NoCache();

                // Passing true ends the response here, so base.OnInit is not reached on this
                // request.
                this.Response.Redirect(url, true);
            }
            else
            {
                // A malformed PageInstance value makes the Guid constructor throw, which goes to
                // the page error handler.
                m_pageInstanceGuid = new Guid(this.Request.QueryString["PageInstance"]);

                // A missing session entry for a known GUID means the session was lost, so it is
                // treated as a timeout.
                if (System.Web.HttpContext.Current.Session[m_pageInstanceGuid.ToString()] == null)
                {
                    this.RedirectOnSessionTimeout();
                }
                else
                {
                    m_pageInstanceCache = (Dictionary<string,object>)System.Web.HttpContext.Current.Session[m_pageInstanceGuid.ToString()];
                }
            }
            base.OnInit(e);
        }

        protected override void Render(HtmlTextWriter writer)
        {
            if (m_pageIsClosing)
            {
                // The form is hidden rather than removed so the rest of the page still renders.
                this.Form.Style["display"] = "none";
            }
            base.Render(writer);
        }

        public Guid PageInstanceGuid
        {
            get
            {
                return this.m_pageInstanceGuid;
            }
        }

        public Dictionary<string, object> PageInstanceCache
        {
            get
            {
                // OnInit always leaves a dictionary here, so this check only fires if a subclass
                // sets the field to null.
                if (m_pageInstanceCache == null)
                    throw new Exception("You cannot access PageInstanceCache before OnInit");
                return m_pageInstanceCache; 
            }
        }

    }
}
