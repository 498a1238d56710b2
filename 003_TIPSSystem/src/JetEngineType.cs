namespace TIPSSystem
{
    /// <summary>
    /// Defines the different types of print engines available
    /// with a TIPS system.
    /// </summary>
    public enum JetEngineType
    {
        /// <summary>
        /// Alphanumeric Imager
        /// </summary>
        ACImager = 0,

        /// <summary>
        /// Multicolor Imager
        /// </summary>
        MCImager = 1,

        /// <summary>
        /// PrintController
        /// </summary>
        PrintController = 2,

        /// <summary>
        /// External Satellite Controller
        /// </summary>
        Satellite = 3
    }
}
