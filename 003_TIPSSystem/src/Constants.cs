using V4Communications;

namespace TIPSSystem
{
    /// <summary>
    /// Fixed values of the print engines.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Image rows covered by one pen at 300 DPI (a half-inch swath).
        /// </summary>
        private const int PenSwathPixels = 150;

        /// <summary>
        /// First image pixel of each of the four pen positions of an engine, at 300 DPI: the pens
        /// are stacked, each starting where the one before it ends. An unknown engine has no
        /// stacking, so every pen starts at 0. Returns a new array on each call, since callers
        /// reverse it in place.
        /// </summary>
        public static int[] FirstImagePixels(JetEngineHardwareType hardwareType)
        {
            int[] pixels = new int[4];
            if (hardwareType != JetEngineHardwareType.Unknown)
            {
                for (int i = 0; i < pixels.Length; i++)
                {
                    pixels[i] = i * PenSwathPixels;
                }
            }
            return pixels;
        }
    }
}
