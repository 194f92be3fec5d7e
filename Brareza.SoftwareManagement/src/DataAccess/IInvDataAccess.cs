using System;
using System.Collections.Generic;

namespace Brareza.SoftwareManagement.DataAccess
{
    public interface IInvDataAccess
    {
        IDisposable GeAdminDatabaseTopContext();
        IEnumerable<SoftwareProductAssociation> GetSoftwareProductAssociations(IEnumerable<Guid> softwareComponentsList);
        IEnumerable<SoftwareProductAssociation> GetSoftwareProductAssociationsByProduct(IEnumerable<Guid> softwareProductsList);
        IEnumerable<SoftwareProductAssociation> GetAllSoftwareProductAssociations(string filter);
        IEnumerable<SoftwareProductAssociation> GetCurrentSoftwareProductAssociations(string filter);
        long CountOfSoftwareComponentsApplicableForAssociation();
        IEnumerable<SoftwareComponentState> GetSoftwareComponentsWithInconsistentState();
    }
}
