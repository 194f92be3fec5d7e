/*
 * Provides a server-side popup menu tied to another element through its client ID. Items live in a
 * SortedList kept in ViewState. During pre-render a script template from the resource manager is
 * filled with this control's IDs, the attached element's ID and a display condition, then
 * registered once per menu. A client postback carries the chosen index, which RaisePostBackEvent
 * stores in SelectedIndex before raising Selection.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.IO;              //necessary for Stream class
using System.Reflection;
using System.Resources;       //necessary for ResourceManager class
using System.Text;            //string builder
using System.Threading;       //thread and monitor class
using System.Web.UI;
using System.Web.UI.WebControls;
using Brareza.NS.Utilities;

namespace Brareza.NS.UI.Controls
{
  [ToolboxData("<{0}:PopUpCtrl runat=server></{0}:PopUpCtrl>"),DefaultProperty("Text")]
  [Obsolete("Please use Brareza.WebControls instead.")]
  [System.Runtime.InteropServices.Guid("ff26108a-6c1d-476e-afd4-41e17a2bac0d")]
  public class PopUpCtrl : WebControl, IPostBackEventHandler
  {
    event EventHandler mySelection;
    [NonSerialized]
    private BrarezaResourceManager m_resMgr;

    // ctor
    public PopUpCtrl()
    {
    }

    public bool ShowResourceTools
    {
      get
      {
        return true;
      }
    }

    public Object SelectedItemText
    {
      get
      {
        // Returns null while nothing is selected (-1). Otherwise it returns the key at that
        // position in Items, which SortedList rejects with ArgumentOutOfRangeException if the
        // index is not below Count.
        return this.SelectedIndex < 0 ? null : this.Items.GetKey(this.SelectedIndex);
      }
    }
   
    [Category("Data")]
    [Bindable(true)]
    [DefaultValue("-1")]
    public int SelectedIndex
    {
      get
      {
        object selectedIndex = ViewState["SelectedIndex"];
        // Falls back to -1 when ViewState has no entry, matching the DefaultValue attribute.
        return (selectedIndex == null) ? -1 : (int)selectedIndex;
      }
      
      set
      {
        ViewState["SelectedIndex"] =  value; 
      }
    }

    public Object SelectedItemValue
    {
      get
      {
        return this.SelectedIndex < 0 ? null : this.Items.GetByIndex(this.SelectedIndex);
      }
    }
    [DefaultValue(""),Bindable(true)]
    [Category("Data")]
    public string AttachedClientID
    {
      get
      {
        return (string)ViewState["AttachedClientID"];
      }
      set
      {
        ViewState["AttachedClientID"] = value;
      }
    }
    [Category("Data")]
    [Bindable(true)]
    [DefaultValue("true")]
    public string PopUpCondition
    {
      get
      {
        // May return null. RenderScriptBlock substitutes "true" for null or empty.
        return (string)ViewState["PopUpCondition"]; 
      }
      set
      {
        ViewState["PopUpCondition"] = value;          
      }
    }
    public SortedList Items
    {
      get
      {
        // Created on first read and stored in ViewState, so items added before rendering persist
        // across postbacks. The list is ordered by key, so indexes follow key order: keys "b" then
        // "a" put "a" at index 0.
        if(ViewState["Items"] == null)
        {
          ViewState["Items"] = new SortedList();
        }
        return (SortedList)ViewState["Items"];
      }
    }

    // raised when a menu item is selected
    public event EventHandler Selection
    {
      add { mySelection += value; }
      remove { mySelection -= value; }
    }

    // attach a popup menu to a web control
    public void Attach(string clientID)
    {
      AttachedClientID = clientID;
    }

    // attach a popup menu to a web control
    public void Attach(WebControl webControl)
    {
      AttachedClientID = webControl.ClientID;
    }

    // Pre-Render:
    protected override void OnPreRender(EventArgs e)
    {
      // The returned string is discarded. The call matters because it makes the page emit the
      // client postback function that the menu script relies on.
      Page.ClientScript.GetPostBackEventReference(this, "dummy");
      // ReflectedType of the current method is PopUpCtrl, so the script name is the same for
      // subclasses.
      Type type = MethodInfo.GetCurrentMethod().ReflectedType;
      RenderScriptBlock(ResMgr, type.FullName);
      base.OnPreRender(e);
    }
    
    protected void RenderScriptBlock(ResourceManager rm, string typeName)
    {
      StringBuilder script = new StringBuilder();
      string uniqueId = UniqueID;
      string menuId = ClientID + "_menu";
      string popUpCondition = ((PopUpCondition != null) && (PopUpCondition != String.Empty))? PopUpCondition : "true";

      // The template receives, in order, UniqueID, the "_menu" ID, AttachedClientID and the
      // condition, as placeholders {0} to {3}.
      script.AppendFormat(rm.GetString( "GeneralPopUpScriptBlock_nonlocalized" ), uniqueId, menuId, AttachedClientID, popUpCondition);
      
      string scriptName = typeName + "_Script";
      // The key includes the menu ID, so each popup on a page registers its own block, while a
      // second call for the same menu is skipped.
      if (!Page.ClientScript.IsClientScriptBlockRegistered(typeof(PopUpCtrl), menuId + scriptName))
      {
        Page.ClientScript.RegisterClientScriptBlock(typeof(PopUpCtrl), menuId + scriptName, script.ToString());
      }
    }

    public string GetMouseUpScript()
    {
      // Builds the handler name from the same ClientID + "_menu" prefix that is passed to the
      // template as the menu ID.
      return ("javascript:" + ClientID + "_menu_ProcessMouseUpEvent(); return false;");
    }

    protected void OnSelection(EventArgs e)
    {
      if (mySelection != null)
      {
        mySelection(this, e);
      }
    }

    #region IPostBackEventHandler Members
    void IPostBackEventHandler.RaisePostBackEvent(string eventArgument)
    {
      // Convert.ToInt32 turns a null argument into 0 and throws FormatException on non-numeric
      // text. The index is stored before handlers run, so they see the new selection.
      this.SelectedIndex = Convert.ToInt32(eventArgument);
      OnSelection(EventArgs.Empty);
    }

    #endregion

    private BrarezaResourceManager ResMgr
    {
      get
      {
        // Locks the instance so concurrent first reads create only one resource manager.
        lock (this)
        {
          if (m_resMgr == null)
            m_resMgr = BrarezaResourceManager.GetResourceManager();          
        }

        return m_resMgr;
      }
    }


  }
}
