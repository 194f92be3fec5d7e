using System;

namespace Brareza.NS.Serialization
{
    /// <summary>
    /// Specifies how serialization is being performed.  This helps control what entities types can be serialized in what circumstances.
    /// Install and Upgrade are intended to be serialized data applied to the database.
    /// Serializing to xml for the purpose of re-applying it later is a different situation and is implemented with a custom behavior.
    /// </summary>
    [Serializable]
    public enum SerializationMode
    {

        /// <summary>
        /// Normal is 0 and so is the default when no mode is given.
        /// </summary>
        Normal,
        Install,
        Upgrade,
        Uninstall,
        Export, Hash, Server, Source, StateData, Strict, MODE_SRC_DATABASE, MODE_SRC_WORKSTATION
    }
    /// <summary>
    /// This is used by items to tell if they are being serialized for storage, replication or the database.
    /// </summary>
    [Serializable]
    public enum SerializationScope
    {
        /// <summary>
        /// Database is 0 and so is the default scope; the order sets the values, so do not insert
        /// or reorder members.
        /// </summary>
        Database,       // Serializing as xml for storage in the database.         
        Storage,        // Serializing in another storage format for storage in a file system or database.
        Replication,    // serializing to send to another server.
        /// <summary>
        /// Hierarchy is 3.
        /// </summary>
        Hierarchy,
        Unknown, Full, Configuration, Import, Export, ImportExport, InstallOrUpgrade, UpgradeErrorFixup, Primary, Extended, LocalMachine,
        ServerBackup, ServerReplication, Backup, Copy, Clone, Create, SameState, Interprocess, Neighborhood, ExportClient, ExportClientCreate,
        ExportComplete, ContentSharing, ConfigurationSharing, ConflictCopy, WithAssociatedInResolutionForClassGuid, WithAssociatedImplicit,
        WithAssociatedForResolutionOnMove, StateCheck, Scoped, ReplicateVersions, Pickling, Notification, NonCoreDataOnly, InventoryForwarding, Domain
    }
}
