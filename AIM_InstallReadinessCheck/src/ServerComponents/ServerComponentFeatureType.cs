namespace AIM_InstallReadinessCheck.ServerComponents
{
    /// <summary>
    /// The kind of Windows metadata entity that is being represented.
    /// 
    /// roles are essentially a group of features
    /// 
    /// role services are subsets of complex roles that can be installed
    /// 
    /// features are associated with a specific role and have thier own dependancies
    /// (features cannot be uninstalled if the role is 'dependent' on that feature)
    /// </summary>
    internal enum ServerComponentFeatureType : byte
    {
        /// <summary>
        /// A group of features, such as a server role.
        /// </summary>
        Role,
        /// <summary>
        /// An installable subset of a complex role.
        /// </summary>
        RoleService,
        /// <summary>
        /// Tied to a specific role; cannot be uninstalled while its role depends on it.
        /// </summary>
        Feature,
    }
}
