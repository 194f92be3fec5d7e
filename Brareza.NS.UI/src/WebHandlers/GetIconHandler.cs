/*
 * Serves an item's tree icon with a shortcut overlay drawn on top, as PNG bytes built once per
 * icon URL and kept in a shared cache. ProcessRequest reads the item GUID, and GetShortcutIcon
 * resolves the icon URL, then fetches or draws the composite. An empty GUID or any failure falls
 * back to transferring to a plain link icon. HEAD requests get no body.
 */
using System;
using System.IO;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Threading;
using System.Web;

using Brareza.Profiling;
using Brareza.Profiling.CodeProfiling;
using Brareza.NS.Logging;
using Brareza.Diagnostics.Utility;
using Brareza.NS.Utilities;
using Brareza.NS.ItemManagement;
using Brareza.NS.Caching;
using Brareza.Common.Caching;


namespace Brareza.NS.UI.WebHandlers
{
    [Guid("7179787D-8843-4b0e-8327-FF05C5A35E48")]
    public class GetIconHandler : IHttpHandler
    {
        /// <summary>
        /// Shared by all handler instances and requests, keyed by icon URL.
        /// </summary>
        private static NSCache<string, byte[]> _shortcutImageCache;

        /// <summary>
        /// Double-checked lazy creation: the unlocked read is quick once the cache is set, and the
        /// memory barrier keeps the reference from being published before construction completes.
        /// </summary>
        private static NSCache<string, byte[]> ShortcutImageCache
        {
            get
            {
                if (_shortcutImageCache != null)
                    return _shortcutImageCache;

                lock (typeof(BrarezaPage))
                {
                    if (_shortcutImageCache == null)
                    {
                        NSCache<string, byte[]> cache = new NSCache<string, byte[]>("ShortcutImageCache", 1000);
                        Thread.MemoryBarrier();
                        _shortcutImageCache = cache;
                    }
                    return _shortcutImageCache;
                }
            }
        }

        #region IHttpHandler Members

        /// <summary>
        /// Instances keep no per-request state, so one may serve many requests.
        /// </summary>
        public bool IsReusable
        {
            get { return true; }
        }

        public void ProcessRequest(HttpContext context)
        {
            HttpRequest req = context.Request;

            try
            {
                // don't want icons on HEAD requests
                if (req.RequestType == "HEAD")
                    return;

                ProcessRequest(req, context.Response, context.Server);
            }
            catch (ThreadAbortException)
            {
                // Rethrown rather than logged, since ASP.NET raises it when a request is ended or
                // transferred.
                throw;
            }
            catch (Exception x)
            {
                EventLog.ReportException("GetIcon web handler failed.", x);
            }
        }

        internal static void ProcessRequest(HttpRequest req, HttpResponse resp, HttpServerUtility server)
        {
            using (CodeProfiler profiler = CodeProfiler.StartProfiling("ItemServices", "GetIcon"))
            {
                try
                {
                    // Read from the query string only; GetShortcutIcon reads the GUID again from
                    // Params, which also covers form, cookie and server variables.
                    Guid guid = GuidOps.Str2Guid(req.QueryString["ItemGuid"]);

                    if (profiler != null)
                        profiler.AttachItemGuid(guid);

                    if ((guid != Guid.Empty) && GetShortcutIcon(req, resp, server))
                        return;
                }
                catch (ThreadAbortException)
                {
                    throw;
                }
                catch (Exception x)
                {
                    EventLog.ReportException("GetIcon web handler failed.", x);
                }

                // Reached on an empty GUID, a false result or a logged exception.
                server.Transfer("/Brareza/Console/images/icnLink.gif");
            }
        }

        internal static bool GetShortcutIcon(HttpRequest req, HttpResponse resp, HttpServerUtility server)
        {
            string url = null;
            return GetShortcutIcon(req, resp, server, ref url);
        }

        /// <summary>
        /// Returns true only when PNG bytes reach the response; iconUrl stays set even if drawing
        /// then fails.
        /// </summary>
        internal static bool GetShortcutIcon(HttpRequest req, HttpResponse resp, HttpServerUtility server, ref string iconUrl)
        {
            Guid guid = GuidOps.Str2Guid(req.Params["itemGuid"]);
            if (guid == Guid.Empty)
                return false;
            
            try
            {
                IItemPresentation ip;
                if (!Item.TryGetItem<IItemPresentation>(guid, ItemLoadFlags.Default, out ip))
                    return false;
                if (ip == null)
                    return false;

                string sTreeNodeImage = req.Params["TreeNodeImage"];
                // Case-insensitive parse, so "default" matches Default; an unknown name throws and
                // is logged, giving false.
                TreeNodeImage treeNodeImage = sTreeNodeImage != null
                    ? (TreeNodeImage)Enum.Parse(typeof(TreeNodeImage), sTreeNodeImage, true)
                    : TreeNodeImage.Default;

                iconUrl = ip.GetTreeNodeImage(treeNodeImage);

                byte[] buffer;
                // Items sharing an icon URL share one cached composite.
                if (!ShortcutImageCache.TryGetValue(iconUrl, out buffer))
                {
                    string iconPath = server.MapPath(iconUrl);
                    buffer = DrawShortcut(server, iconPath);
                    if (buffer != null)
                        ShortcutImageCache[iconUrl] = buffer;
                }

                if (buffer != null)
                {
                    resp.ContentType = "image/png";
                    resp.OutputStream.Write(buffer, 0, buffer.Length);
                    return true;
                }
            }
            catch (System.Threading.ThreadAbortException)
            {
                throw;
            }
            catch (OutOfMemoryException x)
            {
                EventLog.ReportException("Image is invalid format for item: " + guid, x);
            }
            catch (Exception x)
            {
                EventLog.ReportException("Error trying to generate shortcut icon for item: " + guid, x);
            }

            return false;
        }

        /// <summary>
        /// Draws the icon, then the overlay stretched to the icon's size, onto a 32-bit ARGB bitmap
        /// and encodes it as PNG.
        /// </summary>
        private static byte[] DrawShortcut(HttpServerUtility server, string iconPath)
        {
            using (Image iTarget = Image.FromFile(iconPath))
            {
                string shortcutOverlayPath = server.MapPath("/Brareza/images/icn20Shortcut.gif");
                using (Image iOverlap = Image.FromFile(shortcutOverlayPath))
                {
                    using (Bitmap b = new Bitmap(iTarget.Width, iTarget.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb))
                    {
                        // Fully transparent: pixels the images leave uncovered keep zero alpha,
                        // which PNG preserves.
                        Color c = Color.FromArgb(0, 255, 0, 255);

                        // make the background transparent
                        b.MakeTransparent(c);

                        // set the bitmap Background to the fixed transparency color for later removal when image saved
                        using (Graphics g = Graphics.FromImage(b))
                        {
                            g.Clear(c);
                            // VisibleClipBounds spans the whole bitmap, so both images are scaled
                            // to the target's size.
                            g.DrawImage(iTarget, g.VisibleClipBounds);
                            g.DrawImage(iOverlap, g.VisibleClipBounds);
                        }

                        using (MemoryStream ms = new MemoryStream(2048))
                        {
                            b.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                            ms.Flush();
                            return ms.ToArray();
                        }
                    }
                }
            }
        }

        #endregion
    }
}
