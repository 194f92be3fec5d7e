using System.Xml;
using Brareza.LogViewer.Constructs;
using Brareza.LogViewer.Utility;
using Drw = System.Drawing;
using Brareza.Diagnostics.Utility;

namespace Brareza.LogViewer.UI.Controls
{
    /// <summary>
    /// One colorization rule: rows whose chosen column (0 any, 1 description, 2 source, 3 module,
    /// 4 process, 5 host) contains Text get the rule's colours.
    /// </summary>
    public class ColorizeEntry
    {
        public bool Checked;
        public int Column;
        public string Text = string.Empty;
        public bool DoFore;
        public Drw.Color Fore;
        public bool DoBack;
        public Drw.Color Back;

        public bool IsMatch(LogData data)
        {
            if (string.IsNullOrEmpty(Text))
                return false;
            switch (Column)
            {
                case 1: return Contains(data.Description);
                case 2: return Contains(data.Source);
                case 3: return Contains(data.Module);
                case 4: return Contains(data.ProcessName);
                case 5: return Contains(data.HostName);
                default:
                    return Contains(data.Description) || Contains(data.Source) || Contains(data.Module)
                        || Contains(data.ProcessName) || Contains(data.HostName);
            }
        }

        private bool Contains(string s)
        {
            return s != null && s.IndexOf(Text, System.StringComparison.OrdinalIgnoreCase) >= 0;
        }

        public bool Colorize(LogData data, ref Drw.Color fore, ref Drw.Color back)
        {
            if (!(DoFore || DoBack) || !IsMatch(data))
                return false;
            if (DoFore)
                fore = Fore;
            if (DoBack)
                back = Back;
            return true;
        }

        public void SaveSettings(XmlNode n)
        {
            XmlHelper.SetAttr(n, "active", Checked.ToString());
            XmlHelper.SetAttr(n, "col", Column.ToString());
            XmlHelper.SetAttr(n, "f", DoFore.ToString());
            XmlHelper.SetAttr(n, "fore", Fore);
            XmlHelper.SetAttr(n, "b", DoBack.ToString());
            XmlHelper.SetAttr(n, "back", Back);
            n.InnerText = Text;
        }

        public static ColorizeEntry LoadSettings(XmlNode n)
        {
            return new ColorizeEntry
            {
                Checked = XmlHelper.GetAttrBool(n, "active"),
                Column = XmlHelper.GetAttrInt(n, "col", 0),
                DoFore = XmlHelper.GetAttrBool(n, "f"),
                Fore = XmlHelper.GetAttr(n, "fore", Drw.Color.Black),
                DoBack = XmlHelper.GetAttrBool(n, "b"),
                Back = XmlHelper.GetAttr(n, "back", Drw.Color.White),
                Text = n.InnerText
            };
        }
    }
}
