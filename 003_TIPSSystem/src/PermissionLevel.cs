namespace TIPSSystem
{
    /// <summary>
    /// Defines the different permission levels within
    /// the system.
    /// </summary>
    public enum PermissionLevel
    {
        /// <summary>
        /// Operator level access
        /// </summary>
        Operator = 1,

        /// <summary>
        /// Technician level access
        /// </summary>
        Technician = 3,

        /// <summary>
        /// Developer level access
        /// </summary>
        Developer = 4
    };
}
