using System;

namespace TIPSSystem.Configuration
{
    /// <summary>
    /// Defines the different user interface features that permissions
    /// may be assigned to.
    /// </summary>
    public enum PermissionElement
    {
        /// <summary>
        /// DateTime is 0, the default; explicit values keep numbers stable if members move.
        /// </summary>
        DateTime = 0,

        PenAlignment = 1,

        LoadJob = 2,

        LoadAllJobs = 3,

        Counter = 4
    }
}
