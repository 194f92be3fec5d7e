/*
 * Design-time base for the library's controls. When a designer is initialized, it opens the web
 * application's configuration through the designer host's IWebApplication service. If that
 * configuration has no GET entry for awc.axd mapped to ResourceDealer, it adds one and saves the
 * file. ConfigContainsHandler guards the write, so repeated initializations add the entry only
 * once. The two placeholder overrides give derived designers standard boxes for empty and failed
 * output.
 */
using System;
using System.IO;
using System.Configuration;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Web.UI;
using System.Web.UI.Design;
using System.Web;

namespace Brareza.WebControls
{
	internal class BrarezaDesignerBase : System.Web.UI.Design.ControlDesigner
	{
        #region Protected
        protected override string GetEmptyDesignTimeHtml()
        {
            return CreatePlaceHolderDesignTimeHtml("The control is empty.");
        }

        /// <summary>
        /// ToString includes the exception type, message and stack trace, so the whole trace is
        /// shown in the placeholder box.
        /// </summary>
        protected override string GetErrorDesignTimeHtml(Exception e)
        {
            return CreatePlaceHolderDesignTimeHtml("The control could not be loaded:<br>" + e.ToString());
        }
        #endregion

        #region Public
        /// <summary>
        /// base.Initialize must run first so that GetService can reach the design host. Passing
        /// false to OpenWebConfiguration opens the configuration writable, which config.Save in
        /// AddHttpHandlerConfig needs.
        /// </summary>
        public override void Initialize(IComponent component)
        {
            base.Initialize(component);

            try
            {
                // Setup the application for the designer manually since it doens't seem to want to do it automatically.
                System.Configuration.Configuration wConfig = ((System.Web.UI.Design.IWebApplication)GetService(typeof(System.Web.UI.Design.IWebApplication))).OpenWebConfiguration(false);
                
                // Try to add the AWC HTTP Handlers to the web.config
                AddHttpHandlerConfig(wConfig);
            }
            catch(Exception)
            {
                throw;    
            }
        }
        #endregion

        #region Private
        /// <summary>
        /// Reads the httpHandlers section again after the check, adds the entry and saves only when
        /// ConfigContainsHandler finds no match.
        /// </summary>
        private void AddHttpHandlerConfig(Configuration config)
        {
            if (!ConfigContainsHandler(config))
            {
                System.Web.Configuration.HttpHandlersSection HttpHandlersSection = (System.Web.Configuration.HttpHandlersSection)config.GetSection("system.web/httpHandlers");

                // The final false turns off validation of the handler type when the entry is
                // created.
                HttpHandlersSection.Handlers.Add(new System.Web.Configuration.HttpHandlerAction("awc.axd", "Brareza.WebControls.ResourceDealer, Brareza.WebControls", "GET", false));
                config.Save();
            }
        }
        #endregion

        #region Internal
        /// <summary>
        /// An entry matches only if all three fields agree: the verb compared exactly, the path and
        /// type compared case-insensitively. An entry with verb "get" or "GET,POST" does not count,
        /// so a second GET entry would be added beside it.
        /// </summary>
        internal static bool ConfigContainsHandler(Configuration config)
        {
            System.Web.Configuration.HttpHandlersSection HttpHandlersSection = (System.Web.Configuration.HttpHandlersSection)config.GetSection("system.web/httpHandlers");

            foreach (System.Web.Configuration.HttpHandlerAction hha in HttpHandlersSection.Handlers)
            {
                if ((hha.Verb == "GET")
                    && (String.Compare(hha.Path, "awc.axd", true, System.Globalization.CultureInfo.InvariantCulture) == 0)
                    && (String.Compare(hha.Type, "Brareza.WebControls.ResourceDealer, Brareza.WebControls", true, System.Globalization.CultureInfo.InvariantCulture) == 0))
                {
                    return true;
                }
            }

            return false;
        }
        #endregion
    }
}
