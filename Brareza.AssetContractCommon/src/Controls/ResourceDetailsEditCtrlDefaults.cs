/*
 * Edits and stores default values for a resource type instead of a resource's own data, reusing
 * the controls built by the base resource editor. SaveChanges copies association lists from the
 * forward and reverse association controls, and first-row attribute values from single-row data
 * class controls, into the defaults item for ResourceTypeGuid. It then saves that item once at the
 * end. Multi-row data classes get no control here and are skipped on save. A failure for one
 * association type or data class is logged, and the loop moves on to the next one.
 */
using System;
using System.Data;
using System.Collections.Specialized;
using System.Web;
using System.Web.Security;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Runtime.InteropServices;
using Brareza.NS;
using Brareza.NS.ItemManagement;
using Brareza.Common;
using Brareza.Resource;
using Brareza.NS.Logging;
using Brareza.NS.ResourceManagement;
using Brareza.AssetContractCommon.Controls.EditControls;
using Brareza.AssetContractCommon.Controls.EditControls.AssociationControls;

using Brareza.Parameters;
using Brareza.NS.Utilities;
using Brareza.NS.UI.Controls.SelectorWrappers;
using Brareza.AssetContractCommon;

namespace Brareza.AssetContractCommon.Controls
{
    public class ResourceDetailsEditCtrlDefaults : ResourceDetailsEditCtrl
    {
        public ResourceDetailsEditCtrlDefaults() { }

        private ResourceTypesDefaultsItem m_ResourceTypesDefaultsItem;

        /// <summary>
        /// Fetched lazily and cached for this instance; if the fetched item is not a
        /// ResourceTypesDefaultsItem, the field stays null and the lookup is repeated on the next
        /// access.
        /// </summary>
        private ResourceTypesDefaultsItem ResourceTypesDefaultsItem
        {
            get
            {
                if (m_ResourceTypesDefaultsItem == null)
                {
                    m_ResourceTypesDefaultsItem =
                        GeneralUtilities.GetItemWithMaxAccess(AssetContractCommonConstants.ResourceTypesDefaultsItemTaskGuid) as ResourceTypesDefaultsItem;
                }
                return m_ResourceTypesDefaultsItem;
            }
        }

        /// <summary>
        /// Only the first row is read, giving a map of column name to value text; an empty table
        /// yields null. Columns holding DBNull are left out, so a row with A = "x" and B = DBNull
        /// gives just {A: "x"}.
        /// </summary>
        private StringDictionary DataTableToStringDictionary(DataTable dt)
        {
            if (dt.Rows.Count == 0) return null;
            StringDictionary stringDictionary = new StringDictionary();

            foreach (DataColumn column in dt.Columns)
            {
                if (dt.Rows[0][column] != DBNull.Value)
                {
                    stringDictionary.Add(column.ColumnName, dt.Rows[0][column].ToString());
                }
            }

            return stringDictionary;
        }

        /// <summary>
        /// Builds an empty scratch table with one column per data class attribute, named by the
        /// attribute's column name, for the edit control to write its values into.
        /// </summary>
        private DataTable createTableForDataClass(Guid dataClassGuid)
        {
            DataTable retVal = new DataTable();

            ResourceDataClass dci = Item.GetItem(dataClassGuid) as ResourceDataClass;

            foreach (DataClassAttribute dca in dci.Attributes)
            {
                retVal.Columns.Add(dca.columnName);
            }

            return retVal;
        }

        /// <summary>
        /// Looks up the stored defaults for one association type under the current resource type,
        /// or returns null when none exist.
        /// </summary>
        private AssociationTypeDefaults getAssociationTypeDefaults(Guid associationTypeGuid)
        {
            
            AssociationTypeDefaultsCollection association = ResourceTypesDefaultsItem.getAssociationTypeDefaults(ResourceTypeGuid);

            if (association.Contains(associationTypeGuid))
            {
                return association[associationTypeGuid];
            }

            return null;
        }

        /// <summary>
        /// Looks up the stored defaults for one data class under the current resource type, or
        /// returns null when none exist.
        /// </summary>
        private DataClassDefaults getDataClassDefaults(Guid dataClassGuid)
        {
            DataClassDefaultsCollection dataClass = ResourceTypesDefaultsItem.getDataClassDefaults(ResourceTypeGuid);

            if (dataClass.Contains(dataClassGuid))
            {
                return dataClass[dataClassGuid];
            }

            return null;
        }

        /// <summary>
        /// Returns null for multi-row data classes, so only single-row data classes get an edit
        /// control from the base class.
        /// </summary>
        protected override IDataClassEditControl CreateControlForDataClass(ResourceDataClass dcItem, bool bDataClassPresentationSupported)
        {
            IDataClassEditControl retVal = null;
            // NOTE: This class extension is supporting single-row DataClasses, only. To add this capability, it should be a trivial
            //       task to override "CreateMultiRowControl" and do something similar in that class.
            if (dcItem.MultiRow == false)
            {
                retVal = base.CreateControlForDataClass(dcItem, bDataClassPresentationSupported);
            }
            return retVal;
        }

        /// <summary>
        /// Save the default values of the resource type.
        /// </summary>
        public override void SaveChanges()
        {
            // BEGIN: Save AssociationType Defaults
            AssociationTypeDefaultsCollection association = ResourceTypesDefaultsItem.getAssociationTypeDefaults(ResourceTypeGuid);
            // Shared by both association loops for newly created entries.
            AssociationTypeDefaults atd;

            // Skipped when there are no association controls or the defaults item has no
            // collection for this resource type.
            if(m_associationTypeCtrls != null && association != null)
            {
                foreach (Guid atGuid in m_associationTypeCtrls.Keys)
                {
                    try
                    {
                        // An entry is created first when missing, so the indexer on the next step
                        // finds it.
                        if (association.Contains(atGuid) == false)
                        {
                            atd = new AssociationTypeDefaults();
                            atd.AssociationTypeGuid = atGuid;
                            association.Add(atd);
                        }

                        IAssociationTypeEditControl ctrl = m_associationTypeCtrls[atGuid];
                        // The stored defaults are replaced outright by the control's current
                        // association list, not merged with it.
                        association[atGuid].Defaults = ctrl.AssociationsList;

                    }
                    catch (Exception e)
                    {
                        // Logging and continuing lets the remaining association types still be
                        // saved.
                        EventLog.ReportException("Exception occurred while saving default value (ForwardAssociation) - ignoring.",e);;
                    }
                }
            }
            // END: Save AssociationType Defaults

            // BEGIN: top-level Reverse AssociationTypes
            if(m_revassociationTypeCtrls != null && association != null)
            {
                // Reverse associations are written to the same collection, keyed by association
                // type; if a guid also has a forward control, the reverse list set here overwrites
                // the forward one.
                foreach (Guid atGuid in m_revassociationTypeCtrls.Keys)
                {
                    try
                    {
                        if (association.Contains(atGuid) == false)
                        {
                            atd = new AssociationTypeDefaults();
                            atd.AssociationTypeGuid = atGuid;
                            association.Add(atd);
                        }

                        IAssociationTypeEditControl ctrl = m_revassociationTypeCtrls[atGuid];
                        association[atGuid].Defaults = ctrl.AssociationsList;

                    }
                    catch (Exception e)
                    {
                        EventLog.ReportException("Exception occurred while saving default value (Reverse Association) - ignoring.", e);
                    }
                }
            }
            // END: Save AssociationType Defaults

            // BEGIN: data class saving
            if(m_dataClassCtrls != null)
            {
                foreach (Guid dcGuid in m_dataClassCtrls.Keys)
                {
                    try
                    {
                        // The collection is fetched again for each data class, inside the try
                        // block, so a failed lookup only affects that one data class.
                        DataClassDefaultsCollection dataClass = ResourceTypesDefaultsItem.getDataClassDefaults(ResourceTypeGuid);

                        // NOTE: Aint sure why we have a null value comming back from "getDataClassDefaults"
                        if (dataClass != null && dataClass.Contains(dcGuid) == false)
                        {
                            DataClassDefaults dcd = new DataClassDefaults();
                            dcd.DataClassGuid = dcGuid;
                            dataClass.Add(dcd);
                        }

                        // A fresh, empty table is built for each data class, so no values carry
                        // over between data classes.
                        DataTable dtample = createTableForDataClass(dcGuid);

                        IDataClassEditControl ctrl = m_dataClassCtrls[dcGuid];

                        // Multi-row controls are only logged and skipped, because their rows
                        // cannot map onto a single set of defaults.
                        if (ctrl is MultiRowDataClassControl)
                        {
                            EventLog.ReportInfo("skipping MultiRowDataClass control in saving defaultValues. Resource DataClass:" + ((MultiRowDataClassControl)ctrl).ID);
                            continue;
                        }
                        /* BEGIN - Exception ignring, due to non-editable attributes, for SingleRowDataClassControl - indv attribute ctrls have been disabled */
                        SingleRowDataClassControl sctrl = ctrl as SingleRowDataClassControl;
                        if (sctrl != null)
                        {
                            // Row key checks are turned off so that attributes which cannot be
                            // edited do not make the save throw.
                            sctrl.ValidateRowKeysOnSaveAttribValues = false; // So that there are not attribs displayed there (due to no distinct). see comments
                        }
                        /* END - Exception ignring, due to non-editable attributes, for SingleRowDataClassControl - indv attribute ctrls have been disabled */

                        ctrl.saveAttribValues(dtample);

                        // If the control wrote no rows, the result is null and the existing
                        // defaults for this data class are left unchanged.
                        StringDictionary strDict = DataTableToStringDictionary(dtample);

                        if(strDict != null)
                        {
                            // Replaces the whole stored default set for the data class with the
                            // values that were not null.
                            dataClass[dcGuid].Defaults = strDict;
                        }
                    }
                    catch (Exception e)
                    {
                        // The error is logged, and saving continues with the next data class.
                        EventLog.ReportException("Exception occurred while saving default value - ignoring.",e);
                    }
                }
            }
            // END: data class saving

            ResourceTypesDefaultsItem.Save();
        }
    }
}
