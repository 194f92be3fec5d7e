/*
 * HTTP handler that streams resources embedded in its own assembly to the browser. ProcessRequest
 * reads comma-separated resource and directory lists from the query string and pairs them by
 * position. For each pair it builds a manifest name, then hands it to RenderResource.
 * RenderResource looks the name up in a sorted, application-cached name list and calls
 * WriteResource. WriteResource sets the content type and cache headers and writes the bytes or
 * text. GetResourceLink and GetResourceLinkMultiple build the awc.axd URLs this handler parses,
 * which BrarezaDesignerBase registers in the web configuration.
 */
using System;
using System.Reflection;
using System.Web;
using System.Collections;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Collections.Generic;

namespace Brareza.WebControls
{
    public class ResourceDealer : System.Web.IHttpHandler
    {
        #region Public

        public void ProcessRequest(HttpContext context)
        {
            try
            {
                bool blnGIF = false;
                bool blnJPG = false;
                bool blnPNG = false;
                bool blnJS = false;
                bool blnCSS = false;
                bool blnSWF = false;
                bool blnBMP = false;

                string strResource = "";
                string strDirectory = "";
                string strAssembly = "";
                string strExt = "";
                int count = 0;

                System.Diagnostics.Trace.WriteLine(string.Format("ResourceDealer called with url {0}", context.Request.Url.PathAndQuery));

                // The short key "r" is tried first; the long key "Resource" is used only when "r"
                // is missing or empty. "d" and "Directory" follow the same rule.
                strResource = context.Request.QueryString["r"];

                if (String.IsNullOrEmpty(strResource))
                {
                    strResource = context.Request.QueryString["Resource"];
                }

                // A leading slash is dropped, so r=/x.js and r=x.js name the same resource.
                if (!String.IsNullOrEmpty(strResource) && strResource[0] == '/')
                {
                    strResource = strResource.Substring(1);
                }
                
                strDirectory = context.Request.QueryString["d"];

                if (String.IsNullOrEmpty(strDirectory))
                {
                    strDirectory = context.Request.QueryString["Directory"];
                }

                // These checks come after the fallbacks, so they throw only when neither the short
                // nor the long key gave a value.
                if (strResource == null)
                {
                    throw new ArgumentException("You are missing the Resource parameter.");
                }

                if (strDirectory == null)
                {
                    throw new ArgumentException("You are missing the Directory parameter.");
                }

                // Only the simple Name part of this string is used below, as the prefix of every
                // manifest name; the resources themselves are always read from the handler's own
                // assembly.
                strAssembly = "Brareza.WebControls, Version=2.0.0.0, Culture=neutral, PublicKeyToken=A98F6369EDEF8F57";
     
                string[] aResources = null, aDirectories = null;
                // Entry i of the resource list pairs with entry i of the directory list; for
                // example r=a.js,b.css&d=X,Y serves X/a.js then Y/b.css.
                aResources = strResource.Split(',');
                aDirectories = strDirectory.Split(',');

                for (count = 0; count < aResources.Length; count++)
                {
                    strResource = aResources[count];
                    strDirectory = aDirectories[count];

                    // Figure out the file extension
                    strExt = System.IO.Path.GetExtension(strResource);
                    // Lower-casing makes the extension check case-insensitive, so X.JPG is
                    // accepted as a JPEG.
                    strExt = strExt.ToLower();

                    // Figure out what the file extensions is so we figure out what folder to look in.
                    if (strExt == ".gif")
                    {
                        blnGIF = true;
                    }
                    else if (strExt == ".jpg")
                    {
                        blnJPG = true;
                    }
                    else if (strExt == ".png")
                    {
                        blnPNG = true;
                    }
                    else if (strExt == ".js")
                    {
                        blnJS = true;
                    }
                    else if (strExt == ".css")
                    {
                        blnCSS = true;
                    }
                    else if (strExt == ".swf")
                    {
                        blnSWF = true;
                    }
                    else if (strExt == ".bmp")
                    {
                        blnBMP = true;
                    }
                    else
                    {
                        // Any extension other than these seven stops the request here, before a
                        // manifest name is built.
                        throw new ArgumentException(string.Format("The Resource: '{0}' is not a BMP, JPG, PNG, GIF, CSS, or JS file", strResource), strResource);
                    }

                    AssemblyName objAssemblyName = new AssemblyName(strAssembly);
                    string strResFile = string.Empty;

                    if (blnGIF || blnJPG || blnPNG)
                    {
                        // Images live under an Images subfolder, giving
                        // Name.Directory.Images.file; for example d=QueryBuilderControl and
                        // r=x.jpg give "Brareza.WebControls.QueryBuilderControl.Images.x.jpg".
                        strResFile = string.Format("{0}.{1}.{2}.{3}", objAssemblyName.Name, strDirectory, "Images", strResource);
                    }
                    else if (blnSWF)
                    {
                        // Flash files and every non-image type use Name.Directory.file with no
                        // Images segment; for example d=X and r=a.js give
                        // "Brareza.WebControls.X.a.js".
                        strResFile = string.Format("{0}.{1}.{2}", objAssemblyName.Name, strDirectory, strResource);
                    }
                    else {
                        strResFile = string.Format("{0}.{1}.{2}", objAssemblyName.Name, strDirectory, strResource);
                    }

                    System.Diagnostics.Trace.WriteLine(string.Format("ResourceDealer loading assembly {0} for resources", strAssembly));

                    // The controls now ship inside the one Brareza assembly; their resources keep the old name prefix.
                    Assembly objResourceAssem = typeof(ResourceDealer).Assembly;

                    // Render the resource
                    RenderResource(objResourceAssem, strResFile, blnGIF, blnJPG, blnPNG, blnJS, blnCSS, blnSWF, blnBMP);
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Returning true lets ASP.NET reuse one instance for many requests. That works because the
        /// class has no instance fields and all per-request state stays in locals.
        /// </summary>
        public bool IsReusable
        {
            get { return true; }
        }
        #endregion

        #region Private
        /// <summary>
        /// Results are written to HttpContext.Current.Response, so this must run on a request
        /// thread.
        /// </summary>
        public static void RenderResource(Assembly resourceAssem, string strFile, bool bGIF, bool bJPG, bool bPNG, bool bJS, bool bCSS, bool bSWF, bool bBMP)
        {
            try
            {
                System.Diagnostics.Trace.WriteLine(string.Format("Assembly {0} File {1}", resourceAssem.FullName, strFile));

                // The sorted name list is stored in application state under the assembly's full
                // name. Only the first request pays for GetManifestResourceNames and the sort.
                string[] resourceNames = HttpContext.Current.Application[resourceAssem.FullName] as String[];
                if (resourceNames == null)
                {
                    // not cached in application
                    resourceNames = resourceAssem.GetManifestResourceNames();

                    // The sort must use the same case-insensitive comparer as the BinarySearch
                    // calls below; with any other order the search could miss names that exist.
                    Array.Sort(resourceNames, System.Collections.CaseInsensitiveComparer.Default);

                    HttpContext.Current.Application[resourceAssem.FullName] = resourceNames;
                }

                // An assembly with no embedded resources skips the search entirely and goes to the
                // else branch.
                if (resourceNames.Length > 0)
                {
                    int index;
                    // check for minified resource
                    if (bJS)
                    {
                        // Minification is on when the configuration section is absent or its
                        // EnableMinification is true, and the assembly's full name lacks the
                        // marker in the test. Then only the "M_" name is searched, with no retry
                        // of the plain name. The prefix goes after the last dot before the
                        // extension: "Brareza.WebControls.X.a.js" becomes
                        // "Brareza.WebControls.X.M_a.js".
                        JavascriptMinificationHandler handler = (JavascriptMinificationHandler)System.Configuration.ConfigurationManager.GetSection("WebControls/JavascriptMinification");
                        // ignore resources from the build version
                        if (((resourceAssem.FullName.IndexOf("7.1.9999.0") == -1) && (handler == null || handler.EnableMinification)))
                        {
                            //Look for an M_ minified version first
                            index = Array.BinarySearch(resourceNames, strFile.Insert(strFile.LastIndexOf(".", strFile.Length - 4) + 1, "M_"), System.Collections.CaseInsensitiveComparer.Default);
                        }
                        else
                        {
                            index = Array.BinarySearch(resourceNames, strFile, System.Collections.CaseInsensitiveComparer.Default);
                        }
                    }
                    else
                    {
                        index = Array.BinarySearch(resourceNames, strFile, System.Collections.CaseInsensitiveComparer.Default);
                    }
                    // BinarySearch returns a negative number when the name is absent, so any index
                    // of 0 or more is a hit. resourceNames[index] then gives the name in its
                    // stored casing.
                    if (index > -1)
                    {
                        WriteResource(resourceAssem, resourceNames[index], true, bGIF, bJPG, bPNG, bJS, bCSS, bSWF, bBMP);
                    }
                    else
                    {
                        throw new ArgumentException(string.Format("The '{0}' assembly does not contain a resource called '{1}'", resourceAssem.FullName, strFile), strFile);
                    }
                }
                else
                {
                    throw new ArgumentException(string.Format("The assembly '{0}' contains no resources", resourceAssem.FullName), resourceAssem.FullName);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Dispatches on the type flags in a fixed order: images, including BMP, first, then Flash,
        /// then text. Every call from RenderResource passes cache as true.
        /// </summary>
        static void WriteResource(Assembly resourceAssem, string strFile, bool cache, bool bGIF, bool bJPG, bool bPNG, bool bJS, bool bCSS, bool bSWF, bool bBMP)
        {
            // Load and cache the resouce images (this will reload on a dll change)
            if ((bGIF || bJPG || bPNG) || (bBMP))
            {
                // Images are decoded with System.Drawing and encoded again in the requested
                // format, rather than copied byte for byte.
                using (Stream objImageStream = resourceAssem.GetManifestResourceStream(strFile))
                {
                    using (Image objImage = Image.FromStream(objImageStream))
                    {
                        HttpResponse objResponse = System.Web.HttpContext.Current.Response;
                        if (cache)
                        {
                            if(AssemblyVersion == "2050008888")
                            {
                                objResponse.Cache.SetExpires(System.DateTime.Now.AddSeconds(5));
                            }
                            else
                            {
                                objResponse.Cache.SetExpires(DateTime.Now.AddDays(365));
                            }
                            objResponse.Cache.SetCacheability(System.Web.HttpCacheability.Public);
                        }
                        if (bGIF)
                        {
                            // GIF and JPEG are encoded straight into the response stream.
                            objResponse.ContentType = "image/gif";
                            // Write the output out to the browser
                            objImage.Save(objResponse.OutputStream, ImageFormat.Gif);
                        }
                        else if (bJPG)
                        {
                            objResponse.ContentType = "image/Jpeg";
                            // Write the output out to the browser
                            objImage.Save(objResponse.OutputStream, ImageFormat.Jpeg);
                        }
                        else if (bBMP)
                        {
                            objResponse.ContentType = "image/bmp";
                            MemoryStream s = new MemoryStream();
                            objImage.Save(s, ImageFormat.Bmp);
                            s.WriteTo(objResponse.OutputStream);
                        }
                        else if (bPNG)
                        {
                            objResponse.ContentType = "image/png";                            
                            // PNG and BMP are encoded into a MemoryStream first and then copied
                            // out. This gives the encoder a seekable stream, which the PNG encoder
                            // needs and the response output stream does not offer.
                            MemoryStream s = new MemoryStream();
                            objImage.Save(s, ImageFormat.Png);
                            s.WriteTo(objResponse.OutputStream);
                        }
                    }
                }
            }
            else if (bSWF)
            {
                using (Stream rscStream = resourceAssem.GetManifestResourceStream(strFile))
                {
                    HttpResponse objResponse = System.Web.HttpContext.Current.Response;
                    if ( cache )
                    {
                        if (AssemblyVersion == "2050008888")
                        {
                            objResponse.Cache.SetExpires(System.DateTime.Now.AddSeconds(5));
                        }
                        else
                        {
                            objResponse.Cache.SetExpires(DateTime.Now.AddDays(365));
                        }
                        objResponse.Cache.SetCacheability(System.Web.HttpCacheability.Public);
                    }

                    // Flash content is not decoded: the buffer is sized to the stream's full
                    // length and written out as binary.
                    int len = (int)rscStream.Length;
                    byte[] rscBuffer = new byte[len];
                    rscStream.Read(rscBuffer, 0, len);
                    objResponse.ContentType = "application/x-shockwave-flash";
                    objResponse.BinaryWrite(rscBuffer);
                }
            }
            else
            {
                // Only JavaScript and CSS reach this branch, since ProcessRequest rejects every
                // other extension. The text is read through a StreamReader and written as a
                // string.
                using (StreamReader sr = new StreamReader(resourceAssem.GetManifestResourceStream(strFile)))
                {
                    HttpResponse objResponse = System.Web.HttpContext.Current.Response;
                    if (cache) {
                        if(AssemblyVersion == "2050008888")
                        {
                            objResponse.Cache.SetExpires(System.DateTime.Now.AddSeconds(5));
                        }
                        else
                        {
                            objResponse.Cache.SetExpires(DateTime.Now.AddDays(365));
                        }
                        objResponse.Cache.SetCacheability(System.Web.HttpCacheability.Public);
                    }

                    // Write the resource text out to the browser
                    if (bJS)
                    {
                        objResponse.ContentType = "text/javascript";
                        objResponse.Write(sr.ReadToEnd());
                    }
                    else if (bCSS)
                    {
                        objResponse.ContentType = "text/css";
                        objResponse.Write(sr.ReadToEnd());
                    }
                }
            }
        }

        /// <summary>
        /// The version is taken from the executing assembly, that is, this library, so links and
        /// the expiry check in WriteResource change together whenever it is rebuilt with a new
        /// version.
        /// </summary>
        static internal string AssemblyVersion
        {
            get
            {
                return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString().Replace(".","");
            }
        }
        #endregion

        #region Internal
        /// <summary>
        /// Builds a relative URL, e.g. ("x.jpg", "QueryBuilderControl") gives
        /// "awc.axd?r=x.jpg&amp;d=QueryBuilderControl&amp;v=" followed by the version digits.
        /// Values are not URL-encoded, so names must not contain commas, ampersands or other
        /// characters that would change how the query string splits. ProcessRequest never reads v;
        /// it only makes the URL differ between versions.
        /// </summary>
        internal static string GetResourceLink(string resource, string directory)
        {
            return "awc.axd?r=" + resource + "&d=" + directory + "&v=" + AssemblyVersion;
        }
        /// <summary>
        /// Joins both lists with commas in the same order, so ProcessRequest can pair them by
        /// position. For example (["a.js","b.css"], ["X","Y"]) gives
        /// "awc.axd?r=a.js,b.css&amp;d=X,Y&amp;v=" plus the version digits.
        /// </summary>
        internal static string GetResourceLinkMultiple(IList<string> aResources, IList<string> aDirectories)
        {
            string Strlink = "";
            string StrDirectory = "";
            int iCounter = 0;

            // Lists of unequal length throw instead of producing a URL. Two empty lists give
            // "awc.axd?r=&d=&v=" plus the version digits.
            if (aResources.Count == aDirectories.Count)
            {
                Strlink = "awc.axd?r=";
                StrDirectory = "&d=";
                iCounter = 0;
                while (iCounter < aResources.Count)
                {
                    Strlink = Strlink + aResources[iCounter].ToString();
                    StrDirectory = StrDirectory + aDirectories[iCounter].ToString();

                    // A comma is added only between items, never after the last one, so the split
                    // in ProcessRequest yields no empty entry.
                    if (iCounter + 1 < aResources.Count)
                    {
                        Strlink = Strlink + ",";
                        StrDirectory = StrDirectory + ",";
                    }
                    iCounter += 1;
                }

                Strlink = Strlink + StrDirectory + "&v=" + AssemblyVersion;
            }
            else
            {
                throw new Exception("GetResourceLinkMultiple: The number of items in aResources and aDirectories do not match.");
            }

            return Strlink;
        }
        #endregion
    }
}
