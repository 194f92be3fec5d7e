/*
 * Bit flags that select which parts of the program's state a load or save covers, with one
 * extension test per bit except LayoutOnly and All. Combined values can be passed in, and each
 * test checks only its own bit.
 */
using System;
using Brareza.LogViewer.Settings;
using Brareza.LogViewer.UI.Forms;

namespace Brareza.LogViewer.Settings
{
    [Flags]
    public enum ELoadSaveMode
    {
        Layout          = 1 << 0,
        Settings        = 1 << 1,
        Export          = 1 << 2,
        Templates       = 1 << 3,
        TemplateRun     = 1 << 4,
        Initialization  = 1 << 5,
        LayoutOnly      = Layout,
        /// <summary>
        /// All sets five of the six bits and leaves out Export, so All.IsExport() returns false
        /// while every other test returns true.
        /// </summary>
        All             = Layout | Settings | Templates | TemplateRun | Initialization,
    }

    public static class ELoadSaveModeExtension
    {
        public static bool IsLayout(this ELoadSaveMode e)               { return ((e& ELoadSaveMode.Layout) != 0); }
        public static bool IsSettings(this ELoadSaveMode e)             { return ((e& ELoadSaveMode.Settings) != 0); }
        public static bool IsExport(this ELoadSaveMode e)               { return ((e& ELoadSaveMode.Export) != 0); }
        public static bool IsTemplates(this ELoadSaveMode e)            { return ((e& ELoadSaveMode.Templates) != 0); }
        public static bool IsTemplateRun(this ELoadSaveMode e)          { return ((e& ELoadSaveMode.TemplateRun) != 0); }

        public static bool IsInitialization(this ELoadSaveMode e)       { return ((e& ELoadSaveMode.Initialization) != 0); }
    }
}
