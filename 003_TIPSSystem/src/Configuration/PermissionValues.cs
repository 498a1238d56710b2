namespace TIPSSystem.Configuration
{
    /// <summary>
    /// Defines the supported permission values that can be applied
    /// to each element within the system.
    /// </summary>
    public enum PermissionValues
    {
        /// <summary>
        /// All is 0, so an unset permission value means All.
        /// </summary>
        All = 0,

        Technician = 1
    }
}
