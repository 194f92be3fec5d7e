using System;
using System.Text;
using System.Web.UI;
using Brareza.WebControls;

namespace Brareza.WebControls
{
    /// <summary>
    /// ScriptWriter allows writting embedded CSS and JS files to the client's page
    /// </summary>
    internal class ScriptWriter
    {

        public static void WriteCSS(Type type, HtmlTextWriter writer, Page page)
        {
            //changed to call new overload with type.Name to figure out the reources directory name (required by ASP.NET 2)
            string filename = type.Name + ".css";

            WriteCSS(type, writer, filename, page);

        }


        public static void WriteCSS(Type type, HtmlTextWriter writer, string filename, Page page)
        {
            //changed to call new overload with type.Name to figure out the reources directory name (required by ASP.NET 2)
            string directoryName = type.Name;
            WriteCSS(type, writer,directoryName, filename, page);

         

        }

        /// <summary>
        /// Injects the stylesheet link with inline script. This works when the page head can no
        /// longer be changed, such as during rendering.
        /// </summary>
        public static void WriteCSS(Type type, HtmlTextWriter writer, string directoryName, string filename, Page page)
        {
            // An empty script block registered under the type and file name marks the file as
            // written. Each stylesheet is then added only once per page and type.
            if (!page.ClientScript.IsClientScriptBlockRegistered(type, filename))
            {
                writer.WriteLine("<script type=\"text/javascript\">");
                writer.WriteLine("var newLink = document.createElement('link');");
                writer.WriteLine("newLink.rel = 'stylesheet';");
                writer.WriteLine("newLink.type = 'text/css';");
                writer.WriteLine("newLink.media = 'screen';");
                writer.WriteLine("newLink.href = '" + ResourceDealer.GetResourceLink(filename, directoryName) + "';");
                writer.WriteLine("document.getElementsByTagName('head')[0].appendChild(newLink);");
                writer.WriteLine("</script>");

                page.ClientScript.RegisterClientScriptBlock(type,
                     filename, "");
            }
        }

        public static bool WriteCSS(Type type, Page page)
        {
            bool _return = true;

            //changed to call new overload with type.Name to figure out the reources directory name (required by ASP.NET 2)
            string filename = type.Name + ".css";
            


            _return = WriteCSS(type, filename, page);

            return _return;

        }


        public static bool WriteCSS(Type type, string filename, Page page)
        {
            bool _return = true;
            
            //changed to call new overload with type.Name to figure out the reources directory name (required by ASP.NET 2)
            string directoryName = type.Name;
            

            _return = WriteCSS(type, directoryName, filename, page);

            return _return;

        }

        public static bool WriteCSS(Type type, string directoryName, string filename, Page page)
        {
            bool _return = true;

            // The "_head" key is kept apart from the key used by the script-writing overload, so
            // each path deduplicates on its own.
            if (!page.ClientScript.IsClientScriptBlockRegistered(type, filename + "_head"))
            {
                System.Web.UI.HtmlControls.HtmlLink cssLink = new System.Web.UI.HtmlControls.HtmlLink();
                cssLink.Attributes["rel"] = "StyleSheet";
                cssLink.Href = ResourceDealer.GetResourceLink(filename, directoryName);

                cssLink.Attributes["type"] = "text/css";
                cssLink.Attributes["media"] = "screen";

                // Without a server-side head, nothing is added and false is returned.
                _return = page.Header != null;
                if (page.Header != null)
                {
                    try
                    {
                        page.Header.Controls.Add(cssLink);

                        page.ClientScript.RegisterClientScriptBlock(type,
                             filename + "_head", "");
                    }
                    catch (Exception)
                    {
                        // Adding to the head can fail late in the page lifecycle. Returning false
                        // lets the caller fall back to the writer overload.
                        _return = false;
                    }
                }
            }


            return _return;

        }

        public static void WriteJS(Type type, HtmlTextWriter writer, Page page)
        {
            //changed to call new overload with type.Name to figure out the reources directory name (required by ASP.NET 2)
            string filename = type.Name + ".js";

            WriteJS(type, writer, filename, page);

        }

        public static void WriteJS(Type type, HtmlTextWriter writer, string filename, Page page)
        {
            //changed to call new overload with type.Name to figure out the reources directory name (required by ASP.NET 2)
            string directoryName = type.Name;

            WriteJS(type, writer, directoryName, filename, page);

        }


        public static void WriteJS(Type type, HtmlTextWriter writer, string directoryName, string filename, Page page)
        {
            // The loader helper is written once per page, under a key not tied to any control
            // type. All types then share one aliScriptLink function.
            if (!page.ClientScript.IsClientScriptBlockRegistered(typeof(string), "aliScriptLink"))
            {
                try
                {
                    writer.WriteLine("<script type=\"text/javascript\">");
                    writer.WriteLine("     function aliScriptLink(src){");
                    writer.WriteLine("          var script = document.createElement('script');");
                    writer.WriteLine("          script.src = src;");
                    writer.WriteLine("          document.getElementsByTagName('head')[0].appendChild(script);");
                    writer.WriteLine("       }</script>");


                    page.ClientScript.RegisterClientScriptBlock(typeof(string),
                                 "aliScriptLink", "");

                    



                }
                catch (Exception e )
                {
                    throw new Exception("Could not read resource \"" + filename + "\": Is the file marked as embedded resource?\nDid you specify the whole path to the file?\n" + e);
                }
            }

            if (!page.ClientScript.IsClientScriptBlockRegistered(type, filename))
            {
                try
                {
                    // Loads the script through the helper, which appends a script element to the
                    // head instead of writing a src tag inline.
                    writer.WriteLine("\r\n<script type=\"text/javascript\">" +
                                     "aliScriptLink('" + ResourceDealer.GetResourceLink(filename, directoryName) + "');</script>\r\n");

                    page.ClientScript.RegisterClientScriptBlock(type,
                        filename, "");

                }


                catch (Exception e)
                {
                    throw new Exception("Could not read resource \"" + filename + "\": Is the file marked as embedded resource?\nDid you specify the whole path to the file?\n" + e);
                }
            }



        }


        public static bool WriteJS(Type type, Page page)
        {
            bool _return = true;

            //changed to call new overload with type.Name to figure out the reources directory name (required by ASP.NET 2)
            string filename = type.Name + ".js";

            

            _return = WriteJS(type, filename, page);

            return _return;

        }

        public static bool WriteJS(Type type, string filename, Page page)
        {
            bool _return = true;

            //changed to call new overload with type.Name to figure out the reources directory name (required by ASP.NET 2)
            string directoryName = type.Name;

            _return = WriteJS(type, directoryName, filename, page);

            return _return;

        }

        public static bool WriteJS(Type type, string directoryName, string filename, Page page)
        {
            bool _return = true;

            // Uses a key separate from the writer overload, so a file added to the head may be
            // written again by the other path.
            if (!page.ClientScript.IsClientScriptBlockRegistered(type, filename + "_head"))
            {
                try
                {
                    StringBuilder outerScript = new StringBuilder();

                    outerScript.AppendLine("");
                    outerScript.AppendLine("<script type=\"text/javascript\" src='" + ResourceDealer.GetResourceLink(filename, directoryName) + "'></script>");
                   
                    _return = page.Header != null;
                    if (page.Header != null)
                    {

                        // A failure to add to the head returns false instead of throwing, so the
                        // caller can fall back.
                        try //allow at least to work even when it can't add the header controls
                        {
                            page.Header.Controls.Add(new LiteralControl(outerScript.ToString()));

                            page.ClientScript.RegisterClientScriptBlock(type,
                                 filename + "_head", "");
                        }
                        catch (Exception) 
                        {
                            _return = false;
                        }


                    }
                }
                catch (Exception e)
                {
                    throw new Exception("Could not read resource \"" + filename + "\": Is the file marked as embedded resource?\nDid you specify the whole path to the file?\n" + e);
                }
            }

            return _return;
        }

        public static void WriteJSAndCSS(Type type, HtmlTextWriter writer, Page page)
        {
            
            WriteJS(type, writer, page);
            // BrarezaCompositeControl gets script only, with no stylesheet.
            if(type.Name != "BrarezaCompositeControl")
                WriteCSS(type, writer, page);

            
        }

        public static bool WriteJSAndCSS(Type type, Page page)
        {
            bool _return = true;

            bool _temp = true;

            //changed to call new overload with type.Name to figure out the reources directory name (required by ASP.NET 2)
            string filenameJS = type.Name + ".js";
            string filenameCSS = type.Name + ".css";

            string directoryName = type.Name;



            // Both files are attempted even when the first fails. The result is false if either
            // one could not be added.
            _temp = WriteJS(type, directoryName, filenameJS, page);
            if (_temp == false)
            {
                _return = false;
            }
            
            if (type.Name != "BrarezaCompositeControl")
            {
                _temp = WriteCSS(type, directoryName, filenameCSS, page);
                if (_temp == false)
                {
                    _return = false;
                }
            }


            return _return;
            
        }
    }
}
