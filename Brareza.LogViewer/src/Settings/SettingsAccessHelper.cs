/*
 * Keeps application settings in an XML document, loaded lazily from a file or taken from an
 * existing node, and reads and writes values by slash-separated paths below a root element. Typed
 * getters parse the text from GetValue and fall back to defaults. Setters go through ValueNode,
 * which can create missing elements along the path. Window placement is stored together with the
 * virtual screen size, so it can be rescaled on a screen of another size. SaveSettings writes the
 * document back and rotates a .bak copy, and Dispose saves before dropping the document.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Windows.Forms;
using System.Xml;
using Brareza.LogViewer.UI.Forms;
using Brareza.LogViewer.Utility;
using static Brareza.LogViewer.Utility.DBSupport;
using Brareza.Profiling.Threading;
using Timer=System.Threading.Timer;
using Brareza.Diagnostics.Utility;

namespace Brareza.LogViewer.Settings {
  public class SettingsAccessHelper : IDisposable {
    internal static readonly CultureInfo InvariantCulture = CultureInfo.InvariantCulture;

    string _mSettingsFileName;

    /// <summary>
    /// volatile so the double-checked lazy load in Document publishes a fully built document to
    /// other threads.
    /// </summary>
    volatile XmlDocument _mSettingsDoc;
    public readonly object SyncRoot = new object();

    /// <summary>
    /// When set, Root returns this node instead of the document element.
    /// </summary>
    XmlNode _root;

    public SettingsAccessHelper(string sSettingsFileName) { _mSettingsFileName = sSettingsFileName; }
    /// <summary>
    /// Attaching to a node also adopts its owner document, so elements created by ValueNode belong
    /// to that document; with no file name set, SaveSettings returns without writing.
    /// </summary>
    public SettingsAccessHelper(XmlNode root) { Root = root; }


    public string SettingsSnapshot {
      get {
        if (Document == null)
          return string.Empty;
        return Document.OuterXml;
      }
      set {
        if (Document != null)
          Document.LoadXml(value);
      }
    }

    public XmlNode Root {
      get {
        if (_root != null)
          return _root;
        // The lock makes this read wait while another thread is loading the document.
        lock (SyncRoot)
          return Document != null ? Document.DocumentElement : null;
      }
      set {
        _root = value;
        if (value != null)
          Document = value.OwnerDocument;
      }
    }

    public XmlDocument Document {
      get {
        if (_mSettingsDoc == null) {
          lock (SyncRoot) {
            if (_mSettingsDoc == null) {
              using (Credentials.Impersonate()) {
                XmlDocument xmlDoc = null;
                try {
                  if (File.Exists(_mSettingsFileName)) {
                    xmlDoc = new XmlDocument();
                    // With a null resolver, external resources referenced by the file are not
                    // fetched during loading.
                    xmlDoc.XmlResolver = null;
                    xmlDoc.Load(_mSettingsFileName);
                  }
                } catch (Exception e)  {
                  DialogBase.ShowExternal(e);
                }
                // A missing file, a load exception or a document without a root element all fall
                // back to an empty "<root/>" document, so a load never leaves the document null.
                if (xmlDoc == null || xmlDoc.DocumentElement == null)
                  xmlDoc = EmptyXml();
                _mSettingsDoc = xmlDoc;
              }
            }
          }
        }
        return _mSettingsDoc;
      }
      // Assigning null makes the next read load the file again.
      set { _mSettingsDoc = value; }
    }

    public static XmlDocument EmptyXml() {
      var doc = new XmlDocument();
      doc.XmlResolver = null;
      doc.LoadXml("<root/>");
      return doc;
    }

    public string FileName {
      get { return _mSettingsFileName; }
      set {
        if (_mSettingsFileName == value)
          return;
        _mSettingsFileName = value;
        // Clearing both the document and the node forces the next Document or Root access to load
        // the new file; assigning the same name keeps the loaded document.
        _mSettingsDoc = null;
        _root = null;
      }
    }

    public void SaveSettings() {

      try {
        // An Unsaveable helper or an empty file name skips saving without any message.
        if (Unsaveable || string.IsNullOrEmpty(_mSettingsFileName))
          return;
        lock (SyncRoot)
          using (Credentials.Impersonate()) {
            if (File.Exists(_mSettingsFileName)) {
              // The existing file is moved to .bak only when it was last written more than 30
              // minutes ago, replacing the old backup; a save 10 minutes after the previous one
              // overwrites the file and leaves .bak alone. Failures in either step are ignored.
              if ((DateTime.Now - File.GetLastWriteTime(_mSettingsFileName)).TotalMinutes > 30) {
                try {
                  File.Delete(_mSettingsFileName + ".bak");
                } catch {}
                try {
                  File.Move(_mSettingsFileName, _mSettingsFileName + ".bak");
                } catch {}
              }
            }
            // Up to five attempts, sleeping i*100 ms after each failure (100, 200, 300, 400, 500
            // ms); each failure is also shown, and the loop stops at the first successful save.
            for (int i = 1; i <= 5; i++)
              try {
                Document.Save(_mSettingsFileName);
                break;
              } catch (Exception e1) {
                DialogBase.ShowExternal(e1);
                ProfilingPerformance.Sleep(i * 100, true);
              }
          }
      } catch (Exception e) {
        DialogBase.ShowExternal(e);
      }
    }

    public bool Unsaveable { get; set; }

    public string GetValue(string sXPath, string sDefault) {
      try {
        // Leading slashes are trimmed so the path is evaluated relative to Root, e.g. "/ui/theme"
        // becomes "ui/theme"; with no Root the default is returned.
        XmlNode xmlNode = Root != null ? Root.SelectSingleNode(sXPath.TrimStart(new[] {'/'})) : null;
        return xmlNode != null ? xmlNode.InnerText : sDefault;
      } catch (Exception ex) {
        DialogBase.ShowExternal(string.Format("HIT: {0}", ex.Message));
      }
      return sDefault;
    }

    public void SetSecure(string sXPath, object v) {
      string s = StringOps.ToString(v);
      try {
        // The text is encrypted for the current Windows user with no extra entropy and stored as
        // Base64; an exception from either step is swallowed, so nothing is written in that case.
        byte[] protect = ProtectedData.Protect(Encoding.Default.GetBytes(s), null, DataProtectionScope.CurrentUser);
        SetValue(sXPath, Convert.ToBase64String(protect));
      } catch {
        
      }

    }

    /// <summary>
    /// Decryption needs the same user scope and encoding as SetSecure; a missing or empty value,
    /// bad Base64 or data that cannot be decrypted all yield def.
    /// </summary>
    public string GetSecureValue(string sXPath, string def) {
      var secVal = GetValue(sXPath, null);
      if (!string.IsNullOrEmpty(secVal)) {
        try {
          byte[] unprotect = ProtectedData.Unprotect(Convert.FromBase64String(secVal), null, DataProtectionScope.CurrentUser);
          return Encoding.Default.GetString(unprotect);
        } catch {
        }
      }
      return def;
    }

    public string GetValue(string sXPath) { return GetValue(sXPath, string.Empty); }
    public Guid GetGuid(string sXPath, Guid d) { return GuidOps.Str2Guid(GetValue(sXPath), d); }
    public Guid GetGuid(string sXPath) { return GetGuid(sXPath, Guid.Empty); }
    public int GetInt(string sXPath, int nDefault) { return IntOps.Str2Int(GetValue(sXPath), nDefault); }

    public static double ToDouble(string value, double def) {
      if (string.IsNullOrEmpty(value)) return def;
      double result;
      // Invariant culture is tried first, matching how SetValue writes numbers; the current
      // culture is the fallback, so "1,5" can still parse under a culture that uses a decimal
      // comma.
      if (double.TryParse(value, NumberStyles.Float, InvariantCulture, out result))
        return result;
      else if (double.TryParse(value, out result))
        return result;
      return def;
    }

    public double GetDouble(string sXPath, double def) { return ToDouble(GetValue(sXPath), def); }

    public long GetLong(string sXPath, long def) { return LongOps.Str2Long(GetValue(sXPath), def); }

    public int GetInt(string sXPath) { return GetInt(sXPath, 0); }

    public bool GetBool(string sXPath, bool bDefault) { return BoolOps.Str2Bool(GetValue(sXPath), bDefault); }

    public bool GetBool(string sXPath) { return GetBool(sXPath, false); }

    /// <summary>
    /// Splits on commas: "120,45" gives (120,45), and "120" gives (120,defY) because the second
    /// part is missing.
    /// </summary>
    public static Point Str2Point(string text, int defX, int defY) {
      string[] strings = text.Split(',');
      return new Point(strings.Length > 0 ? IntOps.Str2Int(strings[0], defX) : defX, strings.Length > 1 ? IntOps.Str2Int(strings[1], defY) : defY);
    }
    public Point GetPoint(string sXPath, int x, int y) { return Str2Point(GetValue(sXPath), x, y); }

    public Point GetPoint(string sXPath) { return GetPoint(sXPath, 0, 0); }

    /// <summary>
    /// The control's current size is the default, and a stored "0,0" counts as empty and leaves the
    /// size unchanged.
    /// </summary>
    public void GetSize(string sXPath, Control c, Point oldScreen) {
      Point p = GetPoint(sXPath + "/size", c.Size.Width, c.Size.Height);
      if (!p.IsEmpty)
        c.Size = new Size(ScaleForCurrentScreen(p, oldScreen));
    }

    /// <summary>
    /// Scales by the ratio of current to saved virtual screen size with integer division; X=500
    /// saved at width 1000 becomes 1000 at width 2000. A saved size with a non-positive side
    /// disables scaling.
    /// </summary>
    public static Point ScaleForCurrentScreen(Point point, Point oldScreen) {
      if (oldScreen.X > 0 && oldScreen.Y > 0) {
        int ax = SystemInformation.VirtualScreen.Width;
        int ay = SystemInformation.VirtualScreen.Height;

        point.X = point.X * ax / oldScreen.X;
        point.Y = point.Y * ay / oldScreen.Y;
      }
      return point;
    }
    
    public void GetPosition(string sXPath, Form f) {
      var state = (FormWindowState)GetInt(sXPath + "/state", 0);
      // Without a stored /res the current screen size is used, so the ratio is 1 and nothing is
      // rescaled.
      Point oldScreen = GetPoint(sXPath + "/res", SystemInformation.VirtualScreen.Width, SystemInformation.VirtualScreen.Height);
      var isResizable = f.FormBorderStyle == FormBorderStyle.Sizable || f.FormBorderStyle == FormBorderStyle.SizableToolWindow;
      // Location is restored for resizable or modeless forms, and a (0,0) position counts as empty
      // and is skipped; window state is applied only to modeless forms.
      if (isResizable || !f.Modal) {
        Point p = ScaleForCurrentScreen(GetPoint(sXPath + "/pos"), oldScreen);
        if (!p.IsEmpty)
          f.Location = p;
      }
      if (isResizable)
        GetSize(sXPath, f, oldScreen);
      if (!f.Modal)
        f.WindowState = state;
    }

    public List<Guid> GetGuidList(string sXPath, string defaults) {
      // Entries are trimmed, and those that give Guid.Empty or repeat an earlier one are dropped,
      // keeping first-seen order.
      string[] ids = GetValue(sXPath, defaults).Split(',');
      var newIds = new List<Guid>(ids.Length + 1);
      foreach (string s in ids) {
        Guid guid = GuidOps.Str2Guid(s.Trim());
        if (guid != Guid.Empty && !newIds.Contains(guid))
          newIds.Add(guid);
      }
      return newIds;

    }

    public List<Guid> GetGuidList(string sXPath, IEnumerable<Guid> defaults) {
      return GetGuidList(sXPath, ArrayOps.Join(defaults, ","));
    }

    public List<Guid> GetGuidList(string sXPath) {
      return GetGuidList(sXPath, string.Empty);
    }

    public XmlNode ResetValueNode(string sXPath) {
      // Creates the path if needed, then clears its children and attributes.
      XmlNode v = ValueNode(sXPath, true);
      v.RemoveAll();
      return v;
    }

    /// <summary>
    /// Walks the path one segment at a time, skipping empty segments so leading, trailing or
    /// doubled slashes do nothing. Each segment is an XPath step from the current node; when
    /// creation is allowed, a missing one becomes a new element with that name. An empty path
    /// returns Root.
    /// </summary>
    public XmlNode ValueNode(string sXPath, bool bAllowCreate) {
      XmlNode x = Root;
      foreach (string t in sXPath.Split('/')) {
        if (!string.IsNullOrEmpty(t)) {
          XmlNode m = x.SelectSingleNode(t);
          if (m == null) {
            if (!bAllowCreate)
              return null;
            m = Document.CreateElement(t);
            x.AppendChild(m);
          }
          x = m;
        }
      }
      return x;
    }

    public void SetValue(string sXPath, object v) {
      // A null value means delete: the path is not created, and an existing final node is removed
      // with its children while its parents stay.
      XmlNode n = ValueNode(sXPath, v != null);
      if (n != null) {
        if (v == null) {
          if (n.ParentNode != null)
            n.ParentNode.RemoveChild(n);
        } else {
          n.InnerText = v is IFormattable ? string.Format(InvariantCulture, "{0}", v) : StringOps.ToString(v);
        }
      }
    }

    public void SetGuid(string sXPath, Guid guid) {
      // Guid.Empty deletes the entry instead of storing it.
      SetValue(sXPath, guid != Guid.Empty ? guid.ToString() : null);
    }

    /// <summary>
    /// Replaces all content of the node with one "value" child per item, in enumeration order.
    /// </summary>
    public void SetValues(XmlNode node, IEnumerable iEnum) {
      if (node != null) {
        node.RemoveAll();
        foreach (object o in iEnum) {
          XmlElement element = node.OwnerDocument.CreateElement("value");
          element.InnerText = StringOps.ToString(o);
          node.AppendChild(element);
        }
      }
    }

    public void SetValues(string sXPath, IEnumerable iEnum) {
      XmlNode n = ValueNode(sXPath, true);
      SetValues(n, iEnum);
    }

    public List<string> GetValues(XmlNode node) {
      var result = new List<string>();
      // Only direct "value" children are read.
      if (node != null)
        result.AddRange(from XmlNode n in node.SelectNodes("value") select n.InnerText);
      return result;
    }

    public List<string> GetValues(string sXPath) {
      // Reading never creates the path; a missing path gives an empty list.
      XmlNode node = ValueNode(sXPath, false);
      return GetValues(node);
    }

    public void SetPoint(string sXPath, int x, int y) { SetValue(sXPath, string.Format("{0},{1}", x, y)); }
    public void SetPoint(string sXPath, Point p) { SetPoint(sXPath, p.X, p.Y); }
    public void SetSize(string sXPath, Size s) { SetPoint(sXPath + "/size", s.Width, s.Height); }
    public void SetSize(string sXPath, Control c) { SetSize(sXPath, c.Size); }
    public void SetPosition(string sXPath, Form f) {
      // The resolution is stored first so GetPosition can rescale; position and size come only
      // from a DialogBase's LastNormalPosition, other forms store just resolution and state.
      SetPoint(sXPath + "/res", SystemInformation.VirtualScreen.Width, SystemInformation.VirtualScreen.Height);
      SetValue(sXPath + "/state", (int)f.WindowState);
      var d = f as DialogBase;
      if (d != null)
        if (!d.LastNormalPosition.IsEmpty) {
          SetPoint(sXPath + "/pos", d.LastNormalPosition.Location);
          SetSize(sXPath, d.LastNormalPosition.Size);
        }
    }
    public void SetGuidList(string sXPath, IEnumerable<Guid> col) {
      // A null or empty collection deletes the entry.
      string x = col != null ? ArrayOps.Join(col, ",") : null;
      SetValue(sXPath, string.IsNullOrEmpty(x) ? null : x);
    }

    #region Implementation of IDisposable
    public void Dispose() {
      // Saves, then drops the document so a later access loads the file again.
      SaveSettings();
      _mSettingsDoc = null;
      GC.SuppressFinalize(this);
    }
    #endregion
  }
}
