/*
 * Holds where a Guid was found in text (start offset and length) and looks up its tooltip text,
 * giving an empty string instead of null.
 */
using System;
using Brareza.LogViewer.Utility;

namespace Brareza.LogViewer.UI.Controls
{
    public class GuidLocation
    {
        public Guid Guid;
        public int Length;
        public int Offset;

        public static String GetGuidDescription(Guid guid, Boolean async)
        {
            return CItemViewThread.GetToolTip(guid, async) ?? String.Empty;
        }
    }
}
