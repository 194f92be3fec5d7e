/*
 * Extension tests on an EClear value: each masks the value with one flag and reports whether all
 * of that flag's bits are set.
 */
using System;
using Brareza.LogViewer.Constructs;
using Brareza.LogViewer.Monitoring;

namespace Brareza.LogViewer.UI.Forms
{
    internal static class EClearExtensions
    {
        public static Boolean IsStore(this EClear me)
        {
            return (me & EClear.Store) == EClear.Store;
        }

        public static Boolean IsScan(this EClear me)
        {
            return (me & EClear.Scan) == EClear.Scan;
        }

        public static Boolean IsFiles(this EClear me)
        {
            return (me & EClear.Files) == EClear.Files;
        }
    }
}
