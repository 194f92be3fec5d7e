/*
 * Declares a row type holding an association type Guid and a name, tagged as result columns 0 and
 * 1, and an abstract data access class whose one method maps a parent Guid list, a child Guid list
 * and a culture to a list of those rows.
 */
using Brareza.AssetContractCommon.Utilities;
using Brareza.Database.DataAccessLayer;
using Brareza.Database.DataAccessLayer.Attributes;
using Brareza.NS;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.Security;
using System;
using System.Collections.Generic;

namespace Brareza.AssetContractCommon.DataAccessLayer
{
    public class AssocTypeRow
    {
        public AssocTypeRow() { }

        [ColumnNumber(0)]
        public Guid assocTypeGuid;

        [ColumnNumber(1)]
        public string Name;

    }

    public abstract class AssetGlobalReportSecurityDAL : DataAccessLayer<AssetGlobalReportSecurityDAL>
    {
        public abstract List<AssocTypeRow> sppGetResourceAssociations(string parentGuidList, string childGuidList, string culture);

    }
}
