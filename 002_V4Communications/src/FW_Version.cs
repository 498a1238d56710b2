/*
 * Decodes a firmware number packed as decimal digits into a System.Version, splitting it by powers
 * of ten and recording whether it fell in the accepted range.
 */
using System;

namespace V4Communications
{
    public class FW_Version
    {
        private Version _ver;

        public String StringValue { get; private set; }
        public UInt32 IntValue { get; private set; }

        public Int32 Major { get { return _ver.Major; } }
        public Int32 Minor { get { return _ver.Minor; } }
        public Int32 Build { get { return _ver.Build; } }
        public Int32 Revision { get { return _ver.Revision; } }

        public Boolean Valid { get; private set; }

        public FW_Version(UInt32 version)
        {
            // Out-of-range input returns with _ver unset, so the part properties are only
            // meaningful when Valid is true.
            if (version < 2000000 || version > 9000000)
            {
                Valid = false;
                return;
            }

            //Assume a4v4.v4.v4.v4 format (ex: 2060526: 2.06.05.26)
            int major = (int)(version / 1000000);
            // Each part subtracts the higher parts and divides by its place value; 3101299 gives
            // 3.10.12.99.
            int minor = (int)((version - (major * 1000000)) / 10000);
            int build = (int)((version - (major * 1000000) - (minor * 10000)) / 100);
            int revison = (int)(version - (major * 1000000) - (minor * 10000) - (build * 100));
            _ver = new Version(major, minor, build, revison);
            Valid = true;

        }

    }

}
