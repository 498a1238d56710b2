namespace TIPSSystem.Hardware
{
    /// <summary>
    /// Defines the different controller states.
    /// </summary>
    public enum ControllerState
    {
        // There is no valid TipsController instance
        NotAvailable,

        // Not connected.
        NotConnected,

        // Controller is idle and ready for configuration
        Idle,

        // Controller is configuring itself based on a job, encoder feedback, etc
        Configuring,

        // Controller is ready to print, 
        ReadyToPrint,

        // Controller is Printing.
        Printing,

        // Controller is stopping the print process.
        Stopping,

        // An error has occured, try to clear the error state
        Error,

        /// <summary>
        /// No member has an explicit value, so UpdatingFW is 8 and reordering renumbers every
        /// state.
        /// </summary>
        UpdatingFW
    };
}
