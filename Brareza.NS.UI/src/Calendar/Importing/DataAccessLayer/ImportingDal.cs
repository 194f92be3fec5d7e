/*
 * Declares an abstract data-access class with one stored-procedure method that takes a Guid and
 * returns a typed recordset of single-Guid rows.
 */
using System;

using Brareza.NS.DataAccessLayer;
using Brareza.Database.DataAccessLayer;
using Brareza.Database.DataAccessLayer.Attributes;

namespace Brareza.NS.UI.Calendar.Importing.DataAccessLayer
{
    /// <summary>
    /// DAL for Importing.
    /// </summary>
    public abstract class ImportingDal : DataAccessLayer<ImportingDal>
    {
        public abstract TypedRecordset<GuidDataSetRow> spCalendarSelectClassesImplementingInterface(Guid InterfaceGuid);
    }

    public class GuidDataSetRow
    {
        /// <summary>
        /// Binds this field to the first result column, index zero.
        /// </summary>
        [ColumnNumber(0)]
        public Guid Guid;
    }
}
