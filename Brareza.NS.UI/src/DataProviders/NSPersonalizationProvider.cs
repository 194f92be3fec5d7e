/*
 * Stores and loads per-user personalization settings through UserSettings, scoping every key to
 * one item by appending "_" and the item's GUID. The client script that batches saves adds the
 * same suffix, so keys written from the browser match those read on the server.
 * SetControlProperties loads a control's stored settings and passes them to the control's
 * LoadUserSettings.
 */
using System;
using System.Runtime.InteropServices;
using Brareza.WebControls;
using Brareza.NS;
using Brareza.NS.ContextManagement;
using System.Data.SqlClient;
using Brareza.NS.Configuration;
using Brareza.NS.StandardItems;
using Brareza.Common;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.Security;
using Brareza.NS.StandardItems.Query;
using Brareza.NS.UI.Controls;

namespace Brareza.NS.UI.DataProviders
{
    [Guid("c5cb6249-ccb9-452f-b080-30953635f473")]
    public class NSPersonalizationProvider : IPersonalizationProvider
    {
        /// <summary>
        /// The item GUID in "N" format (32 hex digits, no hyphens), or empty with the parameterless
        /// constructor, in which case keys end in a bare "_"; for example id "grid" becomes "grid_"
        /// followed by those 32 digits.
        /// </summary>
        private string UniqueId = string.Empty;

        public NSPersonalizationProvider()
        {
        }
        public NSPersonalizationProvider(Guid itemGuid)
        {
            UniqueId = itemGuid.ToString("N");
        }

        #region IPersonalizationProvider  Members
        /// <summary>
        /// Builds a script block that inserts the text of Escaping.ClientSideEncodeForWebService as
        /// {0} and then defines SaveSettingsBatch; doubled braces are string.Format escapes for
        /// literal braces. SaveSettingsBatch changes the caller's arrays in place: it suffixes each
        /// ID with UniqueId, XML-escapes IDs and values, encodes values for the web service, and
        /// passes the arrays to BeginSaveUserSettingsBatchWithDataEncoding.
        /// </summary>
        public virtual string ClientStorageScript
        {
            get
            {
                string retVal = string.Empty;
                retVal = string.Format(
                    @"
				<script language='javascript'>
                    {0}
					function SaveSettingsBatch(personalizationRegisteredIDArray, personalizationPropertiesXMLArray, location)
					{{
                        for (var j=0; j < personalizationRegisteredIDArray.length; j++)
                        {{  
                            personalizationRegisteredIDArray[j] = personalizationRegisteredIDArray[j] + '_' + '{1}'; 
                            personalizationRegisteredIDArray[j] = _EscapeForXml(personalizationRegisteredIDArray[j]);
                        }}
                        for (var j=0; j < personalizationPropertiesXMLArray.length; j++)
                        {{
                            personalizationPropertiesXMLArray[j] = _EscapeForXml(personalizationPropertiesXMLArray[j]);
                            personalizationPropertiesXMLArray[j] = EncodeForWebService(personalizationPropertiesXMLArray[j]);
                        }}
						result = BeginSaveUserSettingsBatchWithDataEncoding(personalizationRegisteredIDArray, personalizationPropertiesXMLArray, location);
						return result;
					}}
	    		</script>
				", Brareza.Common.Escaping.ClientSideEncodeForWebService, UniqueId );

                return retVal;
            }

        }

        /// <summary>
        /// Returns true once the save call returns and false when it throws; the exception is not
        /// passed on to the caller.
        /// </summary>
        public virtual bool SavePersonalizedItems(string id, string personalizedItems)
        {
            id = id + "_" + UniqueId;

            try
            {
                Brareza.NS.UI.Controls.UserSettings.SaveSettings(id, personalizedItems);

                return true;
            }
            catch (Exception ex)
            {
                ex.ToString();

                return false;
            }
        }

        /// <summary>
        /// Works like the two-argument overload but saves under the given user.
        /// </summary>
        public virtual bool SavePersonalizedItems(string user, string id, string personalizedItems)
        {
            id = id + "_" + UniqueId;

            try
            {
                Brareza.NS.UI.Controls.UserSettings.SaveSettings(user, id, personalizedItems);

                return true;
            }
            catch (Exception ex)
            {
                ex.ToString();

                return false;
            }
        }


        /// <summary>
        /// The loaded value is cast to string, so a stored value of another type throws
        /// InvalidCastException.
        /// </summary>
        public virtual string GetPersonalizedItems(string id)
        {
            id = id + "_" + UniqueId;
            return (string)Brareza.NS.UI.Controls.UserSettings.LoadSettings(id);
        }

        public virtual string GetPersonalizedItems(string user, string id)
        {
            id = id + "_" + UniqueId;
            return (string)Brareza.NS.UI.Controls.UserSettings.LoadSettings(user, id);
        }

        /// <summary>
        /// The key comes from the control's personalization ID, not from a caller-supplied one,
        /// with the same item suffix.
        /// </summary>
        public virtual string GetPersonalizedItems(System.Web.UI.Control ctrl)
        {
           
            string id = WebControlUtilities.GetControlPersonalizationUniqueId(ctrl);
            id = id + "_" + UniqueId;
            return (string)Brareza.NS.UI.Controls.UserSettings.LoadSettings(id);
        }
        /// <summary>
        /// Returns false and leaves the control unchanged when no settings are stored (null or
        /// empty); otherwise it passes them to the control and returns true. The control must
        /// implement IPersonalization, or the cast throws InvalidCastException.
        /// </summary>
        public bool SetControlProperties(System.Web.UI.Control ctrl)
        {
            string personalizedItems = string.Empty;
            string strOwnerControl = WebControlUtilities.GetControlPersonalizationUniqueId(ctrl);
            strOwnerControl = strOwnerControl + "_" + UniqueId;

            personalizedItems = (string)Brareza.NS.UI.Controls.UserSettings.LoadSettings(strOwnerControl);

            if (personalizedItems != string.Empty && personalizedItems != null)
            {
                ((IPersonalization)ctrl).LoadUserSettings(personalizedItems);
            }
            else
            {
                return false;
            }

            return true;
        }
        #endregion
    }
}
