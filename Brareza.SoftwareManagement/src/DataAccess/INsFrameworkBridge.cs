using System;
using System.Collections.Generic;
using Brareza.NS.ResourceManagement;

namespace Brareza.SoftwareManagement.DataAccess
{
    public interface INsFrameworkBridge
    {
        void UpdateResourceAssociations(IEnumerable<ResourceAssociationData> resourceAssociations);
        void ImportSoftwareComponentStates(IEnumerable<SoftwareComponentState> scStates);
        void ImportSoftwareExecutionInfo(IEnumerable<KeyExecutable> seStates);
        void RemoveDataClassRecords(IEnumerable<Guid> resourceGuids, Guid dataclassGuid);
    }
}
