namespace Brareza.DotNetLib.Information
{
    /// <summary>
    /// Represents the machine's current role in the network domain.
    /// </summary>
    public enum Win32DomainRole
    {
        /// <summary>
        /// The computer is not a member of a domain.
        /// </summary>
        Standalone = 0,

        /// <summary>
        /// The computer is a member of a domain.
        /// </summary>
        Member = 1,

        /// <summary>
        /// The computer is a standalone server.
        /// </summary>
        StandaloneServer = 2,

        /// <summary>
        /// The computer is a member server.
        /// </summary>
        MemberServer = 3,

        /// <summary>
        /// The computer is a backup controller (BDC).
        /// </summary>
        BackupController = 4,

        /// <summary>
        /// The computer is a primary controller (PDC).
        /// </summary>
        PrimaryController = 5,

    }
}
