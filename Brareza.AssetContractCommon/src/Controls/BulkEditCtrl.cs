/*
 * Turns the resource details edit form into a bulk-edit form. Each data class and association edit
 * control gets a check box beside it in a two-column HTML table, and only ticked, writable
 * sections are harvested. The base class builds the controls; CreateControlsFromEditFilter and
 * CreateAnAssociationControl then switch them to bulk mode and insert the check boxes with the ID
 * section guid plus "CustomCtrl". The Generate and IsSelected methods later find the boxes by that
 * same ID, so they need those controls to exist. The audit information data class counts as
 * selected regardless of its box and is hidden in SaveViewState.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data;

using Brareza.Common;
using Brareza.AssetContractCommon.BulkEditRules;
using Brareza.AssetContractCommon.Controls.EditControls;
using Brareza.AssetContractCommon.Controls.EditControls.AssociationControls;
using Brareza.NS;
using Brareza.NS.ItemManagement;
using Brareza.NS.ResourceManagement;
using Brareza.NS.StandardItems;
using Brareza.NS.UI;
using Brareza.Resource;


using Brareza.AssetContractCommon;

namespace Brareza.AssetContractCommon.Controls
{
  [Guid("531CEA07-D8AD-4826-AB6D-1BEF69B5D2D2")]
  public class BulkEditCtrl : ResourceDetailsEditCtrl
  {
    /// <summary>
    /// Null until ResManager is first read.
    /// </summary>
    private BulkEditCtrlStrings m_resMgr;

    /// <summary>
    /// Resource manager whose strings are looked up against the BulkEditCtrl type.
    /// </summary>
    protected class BulkEditCtrlStrings : Brareza.NS.Utilities.BrarezaResourceManager
    {
      public BulkEditCtrlStrings() : base(typeof(BulkEditCtrl))
      {
      }
    }

    /// <summary>
    /// Creates the resource manager on first read and returns the same instance afterwards.
    /// </summary>
    protected BulkEditCtrlStrings ResManager
    {
      get {
        if ( null == m_resMgr )
        {
          m_resMgr = new BulkEditCtrlStrings();
        }
        return m_resMgr;
      }
    }

    #region " Public "

    public BulkEditCtrl()
    {
    }

    #endregion " Public "

    #region " Utilities "


    /// <summary>
    /// Collects the data class guid of each key defined on this control's resource type. The
    /// resource type item is loaded by ResourceTypeGuid, its ResourceKeys dictionary maps key names
    /// to key item guids, and each key item is loaded with security ignored. One entry is added per
    /// key, in the dictionary's order.
    /// </summary>
    public GuidCollection ResourceTypeKeysWithinDataClasses()
    {
      GuidCollection returnValue = new GuidCollection();

      ResourceTypeItem rt = Item.GetItem(ResourceTypeGuid) as ResourceTypeItem;
      ResourceTypeKey rtKey;
      // Iterate over all the keys, load each key item and
      // add its dataclass guid to the return value
      System.Collections.Specialized.ListDictionary ld = rt.ResourceKeys;
      foreach(string keyName in ld.Keys)
      {
        rtKey = Item.GetItem((System.Guid)ld[keyName], ItemLoadFlags.IgnoreSecurity) as ResourceTypeKey;
        returnValue.Add(rtKey.DataClassGuid);
      }
      return returnValue;
    }

    /// <summary>
    /// Harvests edited values for one resource from each data class control whose box is ticked
    /// (the audit information class counts as ticked) and whose control is not read-only. The
    /// control is handed the item and writes its values into the item's table for that class, then
    /// the table's last row is copied out. The result maps the data class guid string to that row
    /// as object[] in column order.
    /// </summary>
    public Hashtable GenerateDataClassInfo(Guid ResourceItemGuid)
    {
      Hashtable dataClassValues = new Hashtable();

      foreach (Guid dataClassGuid in m_dataClassCtrls.Keys)
      {
        BulkEditCheckBoxDisplayCtrl checkCtrl = (BulkEditCheckBoxDisplayCtrl)attributeControls.FindControl(dataClassGuid.ToString() + "CustomCtrl");
        Brareza.AssetContractCommon.Controls.EditControls.IDataClassEditControl ctrl = m_dataClassCtrls[dataClassGuid];

        if (dataClassGuid == GeneralConstants.constIDAuditInvClassGuid || checkCtrl.CBoxChecked == true)
        {
          if (ctrl.ReadOnly == false)
          {
            // The item is loaded and assigned to the control before saveAttribValues, which writes
            // into the table named by the data class's DataTableName.
            ResourceItem item = Item.GetItem(ResourceItemGuid) as ResourceItem;
            ctrl.ResourceItem = item;

            DataClass dataClass = Item.GetItem(dataClassGuid) as DataClass;

            ResourceDataTable dataTable = item.Data.Tables[dataClass.DataTableName];
            ctrl.saveAttribValues(dataTable);

            // GetDataClassValues reads the last row, so the values returned are those in the row
            // saveAttribValues left at the end of the table.
            object[] values = GetDataClassValues(dataTable);
            dataClassValues.Add(dataClassGuid.ToString(), values);
          }
        }
      }
      return dataClassValues;
    }

    /// <summary>
    /// Same selection test as GenerateDataClassInfo but without the read-only check: true for the
    /// audit class, otherwise the state of the box with ID guid+"CustomCtrl".
    /// </summary>
    public bool IsDataClassSelected(Guid dataClassGuid)
    {
      BulkEditCheckBoxDisplayCtrl checkCtrl = (BulkEditCheckBoxDisplayCtrl)attributeControls.FindControl(dataClassGuid.ToString() + "CustomCtrl");

      return (dataClassGuid == GeneralConstants.constIDAuditInvClassGuid || checkCtrl.CBoxChecked == true);
    }

    /// <summary>
    /// Harvests the selected association targets for one resource. Parent true uses the forward
    /// association controls, false the reverse ones. Each entry maps the association type guid
    /// string to a GuidCollection of the control's target guids with Guid.Empty removed.
    /// </summary>
    public Hashtable GenerateResourceAssociationInfo(Guid ResourceItemGuid, bool Parent)
    {
      AssociationTypeEditControlCollection ctrlCollection;
      if (Parent)
        ctrlCollection = m_associationTypeCtrls;
      else
        ctrlCollection = m_revassociationTypeCtrls;

      Hashtable associationValues = new Hashtable();
      foreach (Guid assocTypeGuid in ctrlCollection.Keys)
      {
        //This is the tick box next to the control
        BulkEditCheckBoxDisplayCtrl checkCtrl = (BulkEditCheckBoxDisplayCtrl)attributeControls.FindControl(assocTypeGuid.ToString() + "CustomCtrl");

        IAssociationTypeEditControl ctrl = ctrlCollection[assocTypeGuid];

        WebControl parentCtrl = ctrlCollection[assocTypeGuid] as WebControl;
        WebControl ctrlwc = attributeControls.FindControl(parentCtrl.ID) as WebControl;

        // The tax, book and custom depreciation and fixed asset state associations follow the
        // accounting details data class box when that box exists. If it is ticked they are
        // included even when their own box is unticked or the control is read-only. Without that
        // box they fall back to the normal rule.
        if ( (assocTypeGuid == AssetConstants.constTaxDepreciationAssocTypeGuid)    ||
             (assocTypeGuid == AssetConstants.constBookDepreciationAssocTypeGuid)   ||
             (assocTypeGuid == AssetConstants.constCustomDepreciationAssocTypeGuid) ||
             (assocTypeGuid == AssetConstants.constFixedAssetStateAssocTypeGuid) )
        {
          // 29324. Fixed Asset State Association does not get updated during the Bulk Edit.  
          BulkEditCheckBoxDisplayCtrl checkCtrl1 = (BulkEditCheckBoxDisplayCtrl)attributeControls.FindControl(AssetConstants.constAccountingDetailsInvGuid.ToString() + "CustomCtrl");
          if (checkCtrl1 != null)
          {
            if (checkCtrl1.CBoxChecked == false) {continue;}
          }
          else
            if (checkCtrl.CBoxChecked == false ||
                 ctrl.ReadOnly == true) {continue;}
        }
        else
        {
          // Normal rule: skip unless the association's own box is ticked and its control is
          // writable.
          if (checkCtrl.CBoxChecked == false ||
             ctrl.ReadOnly == true) {continue;}
        }

        ResourceItem item = Item.GetItem(ResourceItemGuid) as ResourceItem;
        ctrl.ResourceItem = item;


        ResourceAssociationType dataClass = Item.GetItem(assocTypeGuid) as ResourceAssociationType;

        ResourceAssociations newAssociations = new ResourceAssociations();

        GuidCollection newGuidCol = new GuidCollection();
        // Example: a list of {A, Guid.Empty, B} yields {A, B}. A null list yields an empty
        // collection, which is still returned for every type except fixed asset state.
        if (ctrl.AssociationsList != null)
        {
          foreach (Guid assetGuid in ctrl.AssociationsList)
          {
            if (assetGuid != Guid.Empty)
            {
              newGuidCol.Add(assetGuid);
            }
          }
        }

        //29324. Fixed Asset State Association does not get updated during the Bulk Edit.
        if (assocTypeGuid == AssetConstants.constFixedAssetStateAssocTypeGuid)
        {
          // An empty fixed asset state selection leaves that type out of the result entirely
          // instead of passing an empty list.
          if (newGuidCol.Count == 0)
          { continue; }
        }

        associationValues.Add(assocTypeGuid.ToString(), newGuidCol );
      }
      return associationValues;
    }

    /// <summary>
    /// Checks against the forward (parent) association controls.
    /// </summary>
    public bool IsAssociationSelected(Guid associationTypeGuid)
    {
      return this.IsAssociationSelected(associationTypeGuid, true);
    }

    /// <summary>
    /// Applies the same inclusion rules as GenerateResourceAssociationInfo to one association type,
    /// returning false where that method would skip it. It never reads the control's list, so the
    /// empty fixed asset state case still returns true.
    /// </summary>
    public bool IsAssociationSelected(Guid assocTypeGuid, bool Parent)
    {
      bool returnValue = true;
      AssociationTypeEditControlCollection ctrlCollection;
      if (Parent)
        ctrlCollection = m_associationTypeCtrls;
      else
        ctrlCollection = m_revassociationTypeCtrls;

      //This is the tick box next to the control
      BulkEditCheckBoxDisplayCtrl checkCtrl = (BulkEditCheckBoxDisplayCtrl)attributeControls.FindControl(assocTypeGuid.ToString() + "CustomCtrl");

      IAssociationTypeEditControl ctrl = ctrlCollection[assocTypeGuid];

      WebControl parentCtrl = ctrlCollection[assocTypeGuid] as WebControl;
      WebControl ctrlwc = attributeControls.FindControl(parentCtrl.ID) as WebControl;


      if ( (assocTypeGuid == AssetConstants.constTaxDepreciationAssocTypeGuid)    ||
           (assocTypeGuid == AssetConstants.constBookDepreciationAssocTypeGuid)   ||
           (assocTypeGuid == AssetConstants.constCustomDepreciationAssocTypeGuid) ||
           (assocTypeGuid == AssetConstants.constFixedAssetStateAssocTypeGuid) )
      {
        // 29324. Fixed Asset State Association does not get updated during the Bulk Edit.        
        
        BulkEditCheckBoxDisplayCtrl checkCtrl1 =  (object) attributeControls.FindControl(AssetConstants.constAccountingDetailsInvGuid.ToString() + "CustomCtrl") as BulkEditCheckBoxDisplayCtrl;
    	  if (checkCtrl1 != null)
		  {
          if (checkCtrl1.CBoxChecked == false)
          {
            returnValue = false;
          }
		  }
		else
		 {
          if (checkCtrl.CBoxChecked == false ||
             ctrl.ReadOnly == true) 
            { returnValue = false; }
		 }
      }
      else
      {
        if (checkCtrl.CBoxChecked == false ||
           ctrl.ReadOnly == true) { returnValue = false; }
      }

      return returnValue;
    }

    /// <summary>
    /// Copies the table's last row into an array with one element per column, in column order.
    /// Example: 3 columns and 2 rows gives the three values of row 1. The table needs at least one
    /// row, since an empty table makes the row index -1.
    /// </summary>
    private object[] GetDataClassValues(DataTable DataClassTable)
    {
      object[] ocol = new object[DataClassTable.Columns.Count];

      DataRow dataRow = DataClassTable.Rows[DataClassTable.Rows.Count-1];

      for (int i = 0; i < DataClassTable.Columns.Count; i++)
      {
        ocol[i] = dataRow[i];
      }
      return ocol;
    }

    /// <summary>
    /// Runs the base layout, then wraps the attribute panel in a table. The opening tag goes at
    /// index 0. Each data class control gets bulk mode switched on when it implements IBulkEdit,
    /// plus a check box in a row of its own. The closing tag is appended last.
    /// </summary>
    protected override void CreateControlsFromEditFilter()
    {
      base.CreateControlsFromEditFilter();
      ICollection dcKeys = m_dataClassCtrls.Keys;

      LiteralWebControl literalTable = new LiteralWebControl();
      literalTable.Text = "<table width='100%'>";
      attributeControls.Controls.AddAt(0, literalTable);

      foreach (Guid dataClassGuid in dcKeys)
      {
        Control ctrl = m_dataClassCtrls[dataClassGuid] as Control;
        IBulkEdit IBulk = m_dataClassCtrls[dataClassGuid] as IBulkEdit;

        if (IBulk != null)
        {
          IBulk.BulkEditMode = true;
        }
        // The index is read fresh on each pass because every earlier insertion shifts the controls
        // after it.
        int locationValue = attributeControls.Controls.IndexOf(ctrl);

        BulkEditCheckBoxDisplayCtrl dcCheckCtrl = new BulkEditCheckBoxDisplayCtrl();
        dcCheckCtrl.InitialiseCBox = false;
        // The box records the client ID of the control it governs.
        dcCheckCtrl.ctrlIdResponsibleFor = ctrl.ClientID;
        dcCheckCtrl.ID = dataClassGuid.ToString() + "CustomCtrl";
        dcCheckCtrl.CheckBoxName = Item.GetName(dataClassGuid);

        attributeControls.Controls.AddAt(locationValue, dcCheckCtrl);

        WrapTableCells(locationValue, attributeControls);
      }

      LiteralWebControl literalTableClose = new LiteralWebControl();
      literalTableClose.Text = "</table>";
      attributeControls.Controls.Add(literalTableClose);
    }

    /// <summary>
    /// Lets the base build the association control; a null result is returned unchanged. Otherwise
    /// it switches on bulk mode and places a check box before the control in its own table row, the
    /// same way data class controls get theirs.
    /// </summary>
    protected override Brareza.AssetContractCommon.Controls.EditControls.AssociationControls.IAssociationTypeEditControl CreateAnAssociationControl(ResourceAssociationType assocType,
      bool isReverse,
      ResourceAssociationsCollection associationsCollections)
    {

      Brareza.AssetContractCommon.Controls.EditControls.AssociationControls.IAssociationTypeEditControl ctrl =
        base.CreateAnAssociationControl(assocType, isReverse, associationsCollections);

      if (ctrl != null)
      {
        IBulkEdit IBulk = ctrl as IBulkEdit;

        if (IBulk != null)
        {
          IBulk.BulkEditMode = true;
        }

        Control object1 = ctrl as Control;
        int locationValue = attributeControls.Controls.IndexOf(object1);

        BulkEditCheckBoxDisplayCtrl asCheckCtrl = new BulkEditCheckBoxDisplayCtrl();
        asCheckCtrl.InitialiseCBox = false;
        asCheckCtrl.ctrlIdResponsibleFor = object1.ClientID;
        // Uses the same ID pattern as the data class boxes, so lookups by association
        // guid+"CustomCtrl" find this box.
        asCheckCtrl.ID = assocType.Guid.ToString() + "CustomCtrl";
        asCheckCtrl.CheckBoxName = assocType.Name;
        attributeControls.Controls.AddAt(locationValue, asCheckCtrl);

        WrapTableCells(locationValue, attributeControls);
      }


      return ctrl;
    }


    /// <summary>
    /// Trace: the box sits at L and its control at L+1. Inserting the row opening at L pushes them
    /// to L+1 and L+2. The cell break inserted at L+2 lands between them and moves the control to
    /// L+3, and the row close at L+4 follows the control. The result is
    /// &lt;tr&gt;&lt;td&gt;box&lt;/td&gt;&lt;td&gt;control&lt;/td&gt;&lt;/tr&gt;, which relies on
    /// the box sitting directly before its control.
    /// </summary>
    private void WrapTableCells(int controlIndex, Panel panel)
    {
      LiteralWebControl tableCol1 = new LiteralWebControl();
      tableCol1.Text = "<tr><td valign='top' width='40%'>";
      panel.Controls.AddAt(controlIndex, tableCol1);

      LiteralWebControl tableCol2 = new LiteralWebControl();
      tableCol2.Text = "</td><td align='left' width='60%'>";
      panel.Controls.AddAt(controlIndex + 2, tableCol2);

      LiteralWebControl tableClose = new LiteralWebControl();
      tableClose.Text = "</td></tr>";
      panel.Controls.AddAt(controlIndex + 4, tableClose);
    }


    /// <summary>
    /// Before view state is saved, the audit information data class control is hidden with
    /// display:none, and its check box is forced ticked and made invisible. The audit class then
    /// goes through bulk edit without the user choosing it. Each step runs only when the control
    /// and its box are both found.
    /// </summary>
    protected override object SaveViewState()
    {
      // hide the Audit Information Data Class
      Control hidden = m_dataClassCtrls[GeneralConstants.constIDAuditInvClassGuid] as Control;

      if (hidden != null)
      {
        WebControl hiddenWeb = attributeControls.FindControl(hidden.ID) as WebControl;

        if (hiddenWeb != null)
        {
          BulkEditCheckBoxDisplayCtrl auditCtrl = attributeControls.FindControl(GeneralConstants.constIDAuditInvClassGuid.ToString() + "CustomCtrl") as BulkEditCheckBoxDisplayCtrl;

          if (auditCtrl != null)
          {
            hiddenWeb.Style["display"] = "none";
            auditCtrl.CBoxChecked = true;
            auditCtrl.Visible = false;
          }
        }
      }
      // End hiding audit class

      return base.SaveViewState();
    }

    #endregion

  }
}

/// <summary>
/// Renders what the base WebControl renders for itself, then writes Text as-is with no HTML
/// encoding; the bulk edit layout uses this to emit raw table tags.
/// </summary>
public class LiteralWebControl : WebControl
{
  /// <summary>
  /// Null until Text is set; writing a null string outputs nothing.
  /// </summary>
  private string m_text;

  #region " Public Functions and Procedures "

  protected override void Render(HtmlTextWriter writer)
  {
    base.Render(writer);
    writer.Write(m_text);
  }

  public virtual string Text
  {
    get { return m_text; }
    set { m_text = value; } 
  }

  #endregion


}
