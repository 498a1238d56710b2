/*
 * Tells the engine what to save: configuration data, raster buffers, and whether to run
 * automatically. The three flags travel as booleans in that fixed order.
 */
using Tsg.IO;

namespace V4Communications.V4Messages
{
    /// <summary>
    /// SAVE_CONFIGURATION (64) body.
    /// </summary>
    public class SaveConfiguration : IBinaryReadWrite
    {
        public bool saveConfigData;
        public bool saveRasterBuffers;
        /// <summary>
        /// Third flag on the wire; Read and Write must keep it after the other two.
        /// </summary>
        public bool autoRun;

        #region IBinaryReadWrite Members
        public void Read(TsgBinaryReader reader)
        {
            saveConfigData = reader.ReadBoolean();
            saveRasterBuffers = reader.ReadBoolean();
            autoRun = reader.ReadBoolean();
        }

        public void Write(TsgBinaryWriter writer)
        {
            writer.Write(saveConfigData);
            writer.Write(saveRasterBuffers);
            writer.Write(autoRun);
        }
        #endregion
    }
}
