using System;
using System.Text;
using System.Web.UI;
using System.Web.UI.HtmlControls;

namespace Brareza.NS.UI.Controls
{
    /// <summary>
    /// Writes the scripts for you so that you don't have to worry about
    /// what this script part might look like. You just provide the type
    /// of the object that wants the CSS file and the file name.
    /// </summary>
    internal static class WebControlsScriptWriter
    {
        /// <summary>
        /// Creates inline script to embed a link to a CSS file in the page
        /// </summary>
        /// <param name="type">The type</param>
        /// <param name="writer">The writer</param>
        public static void WriteCSS(Type type, HtmlTextWriter writer, Page page)
        {
            // For a type Foo this gives file "Foo.css" in directory "Foo".
            string filename = type.Name + ".css";
            WriteCSS(type, writer, filename, page);
        }

        /// <summary>
        /// Creates inline script to embed a link to a CSS file in the page
        /// </summary>
        /// <param name="type">The type</param>
        /// <param name="writer">The writer</param>
        /// <param name="filename">The file name</param>
        public static void WriteCSS(Type type, HtmlTextWriter writer, string filename, Page page)
        {
            string directoryName = type.Name;
            WriteCSS(type, writer, directoryName, filename, page);
        }

        /// <summary>
        /// Creates inline script to embed a link to a CSS file in the page
        /// </summary>
        /// <param name="type">The type</param>
        /// <param name="writer">The writer</param>
        /// <param name="filename">The file name</param>
        public static void WriteCSS(Type type, HtmlTextWriter writer, string directoryName, string filename, Page page)
        {
            // Registering an empty block only marks the file as written for this page. The header
            // overloads use the key filename + "_head", so a file sent through both paths is
            // linked twice.
            if (page.ClientScript.IsClientScriptBlockRegistered(type, filename) == false)
            {
                writer.WriteLine("<script type=\"text/javascript\">");
                writer.WriteLine("var newLink = document.createElement('link');");
                writer.WriteLine("newLink.rel = 'stylesheet';");
                writer.WriteLine("newLink.type = 'text/css';");
                writer.WriteLine("newLink.media = 'screen';");
                // The link is inserted into a single-quoted script string as is, so it must not
                // contain an apostrophe or a line break.
                writer.WriteLine("newLink.href = '" + WebControlsResourceDealer.GetResourceLink(filename, directoryName) + "';");
                writer.WriteLine("document.getElementsByTagName('head')[0].appendChild(newLink);");
                writer.WriteLine("</script>");
                page.ClientScript.RegisterClientScriptBlock(type, filename, "");
            }
        }

        /// <summary>
        /// Adds a link to a CSS file to the page header
        /// </summary>
        /// <param name="type">The type</param>
        public static void WriteCSS(Type type, Page page)
        {
            string filename = type.Name + ".css";
            WriteCSS(type, filename, page);
        }

        /// <summary>
        /// Adds a link to a CSS file to the page header
        /// </summary>
        /// <param name="type">The type</param>
        /// <param name="filename">The file name</param>
        public static void WriteCSS(Type type, string filename, Page page)
        {
            string directoryName = type.Name;
            WriteCSS(type, directoryName, filename, page);
        }

        /// <summary>
        /// Adds a link to a CSS file to the page header
        /// </summary>
        /// <param name="type">The type</param>
        /// <param name="filename">The file name</param>
        public static void WriteCSS(Type type, string directoryName, string filename, Page page)
        {
            if (page.ClientScript.IsClientScriptBlockRegistered(type, filename + "_head") == false)
            {
                HtmlLink htmlLink = new HtmlLink();
                htmlLink.Attributes["rel"] = "StyleSheet";
                htmlLink.Href = WebControlsResourceDealer.GetResourceLink(filename, directoryName);
                htmlLink.Attributes["type"] = "text/css";
                htmlLink.Attributes["media"] = "screen";
                // Without a server-side head nothing is added and no key is registered, so a later
                // call tries again.
                if (page.Header != null)
                {
                    try
                    {
                        // The key is registered only after the add succeeds. An add that throws
                        // leaves the file unmarked, and the failure is swallowed.
                        page.Header.Controls.Add(htmlLink);
                        page.ClientScript.RegisterClientScriptBlock(type, filename + "_head", "");
                    }
                    catch (Exception)
                    {
                        //show nothing
                    }

                }
            }
        }

        /// <summary>
        /// Creates inline script to embed a JavaScript file in the page
        /// </summary>
        /// <param name="type">The type</param>
        /// <param name="writer">The writer</param>
        public static void WriteJS(Type type, HtmlTextWriter writer, Page page)
        {
            String filename = type.Name + ".js";
            WriteJS(type, writer, filename, page);
        }

        /// <summary>
        /// Creates inline script to embed a JavaScript file in the page
        /// </summary>
        /// <param name="type">The type</param>
        /// <param name="writer">The writer</param>
        /// <param name="filename">The file name</param>
        public static void WriteJS(Type type, HtmlTextWriter writer, String filename, Page page)
        {
            String directoryName = type.Name;
            WriteJS(type, writer, directoryName, filename, page);
        }

        /// <summary>
        /// Creates inline script to embed a JavaScript file in the page
        /// </summary>
        /// <param name="type">The type</param>
        /// <param name="writer">The writer</param>
        /// <param name="filename">The file name</param>
        public static void WriteJS(Type type, HtmlTextWriter writer, String directoryName, String filename, Page page)
        {
            // The loader function is keyed on typeof(String), so a single copy is shared by every
            // type. It must be written before the call at 385, which uses it.
            if ((page.ClientScript.IsClientScriptBlockRegistered(typeof(String), "aliScriptLink") == false))
            {
                try
                {
                    writer.WriteLine("<script type=\"text/javascript\">");
                    writer.WriteLine("     function aliScriptLink(src){");
                    writer.WriteLine("          var script = document.createElement('script');");
                    writer.WriteLine("          script.src = src;");
                    writer.WriteLine("          document.getElementsByTagName('head')[0].appendChild(script);");
                    writer.WriteLine("       }</script>");
                    page.ClientScript.RegisterClientScriptBlock(typeof(String), "aliScriptLink", "");
                }
                catch (Exception e)
                {
                    throw new Exception("Could not read resource \"" + filename + "\": Is the file marked as embedded resource?\nDid you specify the whole path to the file?\n" + e);
                }

            }

            if ((page.ClientScript.IsClientScriptBlockRegistered(type, filename) == false))
            {
                try
                {
                    // A script element appended this way loads asynchronously. Inline code that
                    // follows cannot assume the file has already run.
                    writer.WriteLine("\r\n<script type=\"text/javascript\">aliScriptLink('" + WebControlsResourceDealer.GetResourceLink(filename, directoryName) + "');</script>\r\n");
                    page.ClientScript.RegisterClientScriptBlock(type, filename, "");
                }
                catch (Exception e)
                {
                    throw new Exception("Could not read resource \"" + filename + "\": Is the file marked as embedded resource?\nDid you specify the whole path to the file?\n" + e);
                }
            }
        }

        /// <summary>
        /// Adds a JavaScript file reference to the page header
        /// </summary>
        /// <param name="type">The type</param>
        public static void WriteJS(Type type, Page page)
        {
            String filename = type.Name + ".js";
            WriteJS(type, filename, page);
        }

        /// <summary>
        /// Adds a JavaScript file reference to the page header
        /// </summary>
        /// <param name="type">The type</param>
        /// <param name="filename">The file name</param>
        public static void WriteJS(Type type, String filename, Page page)
        {
            String directoryName = type.Name;
            WriteJS(type, directoryName, filename, page);
        }

        /// <summary>
        /// Adds a JavaScript file reference to the page header
        /// </summary>
        /// <param name="type">The type</param>
        /// <param name="filename">The file name</param>
        public static void WriteJS(Type type, String directoryName, String filename, Page page)
        {

            if ((page.ClientScript.IsClientScriptBlockRegistered(type, filename + "_head") == false))
            {
                try
                {
                    StringBuilder link = new StringBuilder();
                    link.AppendLine("");
                    // The header path writes a plain script tag rather than calling the loader
                    // function.
                    link.AppendLine("<script type=\"text/javascript\" src='" + WebControlsResourceDealer.GetResourceLink(filename, directoryName) + "'></script>");
                    if (page.Header != null)
                    {
                        try
                        {
                            page.Header.Controls.Add(new LiteralControl(link.ToString()));
                            page.ClientScript.RegisterClientScriptBlock(type, filename + "_head", "");
                        }
                        catch (Exception)
                        {
                            //show nothing
                        }

                    }
                }
                catch (Exception e)
                {
                    throw new Exception("Could not read resource \"" + filename + "\": Is the file marked as embedded resource?\nDid you specify the whole path to the file?\n" + e);
                }
            }
        }

        public static void WriteJSAndCSS(Type type, HtmlTextWriter writer, Page page)
        {
            WriteJS(type, writer, page);

            // Alatir composite controls handle the CSS through the embedded
            // CSS syntax in the JavaScript file.
            if (type.Name != "BrarezaCompositeControl")
            {
                WriteCSS(type, writer, page);
            }
        }

        public static void WriteJSAndCSS(Type type, Page page)
        {
            // The JS file, the CSS file and the directory all derive from the type name. For type
            // Foo these are Foo.js, Foo.css and Foo.
            string jsFilename = type.Name + ".js";
            string cssFilename = type.Name + ".css";
            String directoryName = type.Name;

            WriteJS(type, directoryName, jsFilename, page);

            // Alatir composite controls handle the CSS through the embedded
            // CSS syntax in the JavaScript file.
            if (type.Name != "BrarezaCompositeControl")
            {
                WriteCSS(type, directoryName, cssFilename, page);
            }
        }
    }
}
