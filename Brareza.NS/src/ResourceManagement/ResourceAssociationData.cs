using System;
using System.Collections.Generic;

namespace Brareza.NS.ResourceManagement
{
    /// <summary>
    /// Stores information about the resource associations present in a change message
    /// </summary>
    public class ResourceAssociationData
    {
        #region Constructors

        /// <summary>
        /// Initializes a new empty object
        /// </summary>
        public ResourceAssociationData() { }

        /// <summary>
        /// Initializes a new object
        /// </summary>
        public ResourceAssociationData( Guid resourceAssociationTypeGuid, Guid parentResourceGuid, ResourceAssociationOperationType operationType )
        {
            this.ResourceAssociationTypeGuid = resourceAssociationTypeGuid;
            this.ParentResourceGuid = parentResourceGuid;
            this.OperationType = operationType;
        }

        #endregion


        // Properties


        /// <summary>
        /// Gets or sets the resource association type
        /// </summary>
        public Guid ResourceAssociationTypeGuid { get; set; }

        /// <summary>
        /// Gets or sets the parent resource guid
        /// </summary>
        public Guid ParentResourceGuid { get; set; }

        /// <summary>
        /// The list is created once and can only be changed in place, so ChildResourceGuids is
        /// never null.
        /// </summary>
        private readonly List<Guid> _childResourceGuids = new List<Guid>();

        /// <summary>
        /// Gets the changed child resource guids
        /// </summary>
        public List<Guid> ChildResourceGuids { get { return _childResourceGuids; } }

        /// <summary>
        /// Gets or sets the operation type
        /// </summary>
        public ResourceAssociationOperationType OperationType { get; set; }


        /// <summary>
        /// to-string override
        /// </summary>
        public override string ToString()
        {
            // Shows the child guid when there is exactly one, otherwise the count, for example
            // "#3" for three children or "#0" for none.
            return ParentResourceGuid + " => " + ( ChildResourceGuids.Count == 1 ? ChildResourceGuids[ 0 ].ToString() : "#" + ChildResourceGuids.Count ) + " (" + OperationType + ")";
        }



    }
}
