/*
 * Holds one grid column's settings (title, bound data column, cell and group-by templates, width
 * and visibility flags) and moves them to and from XML. ToXml writes both templates encrypted with
 * a symmetric key fetched under service impersonation. FromXml decrypts them with the same key and
 * passes the cell template through SanitizeXml with the tag and attribute whitelists below.
 * Templates written by ToXml therefore appear in XML only in encrypted form, and the cell template
 * is sanitized again each time it is read back.
 */
using System;
using System.Xml;

using Brareza.NS.Security.Cryptography;
using Brareza.DotNetLib.Collections;
using Brareza.TaskManagement.UI.Controls.Grid;

using Brareza.DotNetLib.Xml;
using Brareza.Diagnostics.Utility;
using Brareza.NS.Utilities;

namespace Brareza.TaskManagement.UI.Controls.Grid
{
	/// <summary>
	/// Defaults are width 100, visible, rendered client side and groupable. FromXml falls back to
	/// the same values when attributes are missing.
	/// </summary>
	[Serializable]
	public class BrarezaGridColumn
	{
        //<Tag name> entries must be all lower case to get proper comma separation, i.e. ",table,td,"
        private const string TagWhiteList = "x,table,tr,td,img,div,span,nobr";

        //<Attribute name> entries will be converted to lower case by CreateHashTable()
        //Hence, this will need to be <attribute name> comma separated and lower case.
        private const string AttributeWhiteList = "cellpadding,cellspacing,style,src,class,title";

        protected string m_name = string.Empty;
		public string Name
		{
			get { return m_name;  }
			set { m_name = value; }
		}

		protected string m_dataColumn = string.Empty;
		public string DataColumn
		{
			get { return m_dataColumn;  }
			set { m_dataColumn = value; }
		}

		protected string	 m_template = string.Empty;
		/// <summary>
		/// The grid handler replaces {DataColumnName} placeholders with ordinals before rendering
		/// and uses its default span template when this is empty.
		/// </summary>
		public string Template
		{
			get { return m_template;  }
			set { m_template = value; }
		}

		protected string	 m_groupByTemplate = string.Empty;
		/// <summary>
		/// Used for page-range header text. The handler HTML-encodes it before formatting.
		/// </summary>
		public string GroupByTemplate
		{
			get { return m_groupByTemplate;  }
			set { m_groupByTemplate = value; }
		}

		protected int		m_width = 100;
		public int Width
		{
			get { return m_width;  }
			set { m_width = value; }
		}

		protected bool		m_bVisible = true;
		public bool Visible
		{
			get { return m_bVisible;  }
			set { m_bVisible = value; }
		}

		protected bool		m_bRenderClientSide = true;
		public bool RenderClientSide
		{
			get { return m_bRenderClientSide;  }
			set { m_bRenderClientSide = value; }
		}

		protected bool		m_bAllowGroupBy = true;
		public bool AllowGroupBy
		{
			get { return m_bAllowGroupBy;  }
			set { m_bAllowGroupBy = value; }
		}


		public BrarezaGridColumn()
		{
		}

		/// <summary>
		/// This overload leaves GroupByTemplate empty, so the handler's default {DataColumn}
		/// template applies.
		/// </summary>
		public BrarezaGridColumn( string name, string dataColumn, string template, int width, bool visible, bool renderClientSide, bool allowGroupBy )
		{
			m_name = name;
			m_dataColumn = dataColumn;
			m_template = template;
			m_width = width;
			m_bVisible = visible;
			m_bRenderClientSide = renderClientSide;
			m_bAllowGroupBy = allowGroupBy;
		}

		public BrarezaGridColumn( string name, string dataColumn, string template, string groupByTemplate, int width, bool visible, bool renderClientSide, bool allowGroupBy )
		{
			m_name = name;
			m_dataColumn = dataColumn;
			m_template = template;
			m_width = width;
			m_bVisible = visible;
			m_bRenderClientSide = renderClientSide;
			m_bAllowGroupBy = allowGroupBy;
			m_groupByTemplate = groupByTemplate;
		}

		/// <summary>
		/// The key is fetched inside the impersonation context and disposed in finally, even if
		/// writing fails. Blank templates are written as empty attributes rather than encrypted,
		/// and FromXml treats those as no template. Boolean flags are written with bool.ToString.
		/// </summary>
		public void ToXml( XmlWriter wr )
		{
            string templateEnc;
            SymmetricKeyInfo ski;

            using (ImpersonationContext ctxt = Impersonate.ImpersonateAsSvc())
            {
                ski = SymmetricKeyManager.GetKey("NS.AgentSettings");
                try
                {
                    using (new ElementWriter(wr, "column"))
                    {
                        wr.WriteAttributeString("name", m_name);
                        wr.WriteAttributeString("dataColumn", m_dataColumn);
                        // Encrypt the template before writing. Obfuscation is preferred over disclosure in this case.
                        templateEnc = "";
                        if (!String.IsNullOrWhiteSpace(m_template))
                        {
                            templateEnc = BasicCrypto.EncryptToBase64String(m_template, ski);
                        }
                        wr.WriteAttributeString("template", templateEnc);
                        wr.WriteAttributeString("width", m_width.ToString());
                        wr.WriteAttributeString("visible", m_bVisible.ToString());
                        wr.WriteAttributeString("render", m_bRenderClientSide.ToString());
                        wr.WriteAttributeString("allowGroup", m_bAllowGroupBy.ToString());
                        // Need to encrypt the group by template too, if there is one.
                        templateEnc = "";
                        if (!String.IsNullOrWhiteSpace(m_groupByTemplate))
                        {
                            templateEnc = BasicCrypto.EncryptToBase64String(m_groupByTemplate, ski);
                        }
                        wr.WriteAttributeString("groupByTemplate", templateEnc);
                    }
                }
                finally
                {
                    if (ski != null)
                        ski.Dispose();
                }
            }
		}


        /// <summary>
        /// Returns null for null or empty input. On any decryption failure it also returns null
        /// unless throwOnFailure is set. The failure is logged at error severity when rethrown and
        /// at verbose severity otherwise.
        /// </summary>
        private static string DecodeTemplate(string t, bool throwOnFailure = false)
        {
            string rt = null;
            SymmetricKeyInfo ski;

            if (String.IsNullOrEmpty(t))
            {
                return rt;
            }

            try
            {
                // Decode the encrypted template.
                using (ImpersonationContext ctxt = Impersonate.ImpersonateAsSvc())
                {
                    ski = SymmetricKeyManager.GetKey("NS.AgentSettings");
                    try
                    {
                        rt = BasicCrypto.DecryptStringFromBase64String(t, ski);
                    }
                    finally
                    {
                        if (ski != null)
                            ski.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                NS.Logging.EventLog.ReportException(throwOnFailure ? NS.Logging.EventLog.SEVERITY_ERROR : NS.Logging.EventLog.SEVERITY_VERBOSE, "Failed to decode grid column template", ex);
                if (throwOnFailure)
                    throw;
            }
            return rt;
        }

        /// <summary>
        /// Reads only attributes of the reader's current element and leaves the reader where it is.
        /// </summary>
        public void FromXml( XmlReader r )
		{
			m_name = r.GetAttribute( "name" );
			m_dataColumn = r.GetAttribute( "dataColumn" );
            m_template = "";
            string encodedTemplate = r.GetAttribute("template");

            if (!String.IsNullOrWhiteSpace(encodedTemplate))
            {
                m_template = DecodeTemplate(encodedTemplate);

                if (!String.IsNullOrWhiteSpace(m_template))
                {
                    // Sanitizing runs after decryption, so the whitelists are applied to the
                    // actual markup.
                    m_template = XmlNodeHelper.SanitizeXml(m_template, AttributeWhiteList, TagWhiteList);
                }
            }

			// Missing values fall back to width 100 and true for each flag, matching the field
			// defaults.
			m_width = IntOps.Str2Int( r.GetAttribute( "width" ), 100 );
			m_bVisible = BoolOps.Str2Bool( r.GetAttribute( "visible" ), true );
			m_bRenderClientSide = BoolOps.Str2Bool( r.GetAttribute( "render" ), true );
			m_bAllowGroupBy = BoolOps.Str2Bool( r.GetAttribute( "allowGroup" ), true );
			m_groupByTemplate = "";
            encodedTemplate = r.GetAttribute("groupByTemplate");

            if (!String.IsNullOrWhiteSpace(encodedTemplate))
            {
                // The group-by template is plain text, so it is not sanitized as markup here but
                // encoded where it is used; a null from decoding becomes empty, so the default
                // template applies.
                m_groupByTemplate = DecodeTemplate(encodedTemplate) ?? string.Empty;
            }
        }

	}
}
