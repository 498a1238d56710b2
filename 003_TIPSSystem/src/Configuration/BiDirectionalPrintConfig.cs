using System;

using Tsg.Utilities;

namespace TIPSSystem.Configuration
{
    /// <summary>
    /// The three keys are read and written in whatever section the caller currently has open,
    /// because this class opens none of its own.
    /// </summary>
    public class BiDirectionalPrintConfig : ISerializer
    {
        #region Properties
        /// <summary>
        /// Enables or disables the bi-directional print feature.
        /// </summary>
        public bool Enabled { get; set; }

        /// <summary>
        /// Sets the input to use for the bi-directional print.
        /// </summary>
        public BiDirectionalPrintInput Input { get; set; }

        /// <summary>
        /// Sets the reverse state of the input for use with bi-directional ptinting.
        /// </summary>
        public BiDirectionalPrintReverseState ReverseState { get; set; }
        #endregion

        #region Constructors

        /// <summary>
        /// These defaults are the same fallback values that Load uses when a key is absent.
        /// </summary>
        public BiDirectionalPrintConfig()
        {
            Enabled = false;
            Input = BiDirectionalPrintInput.Input3;
            ReverseState = BiDirectionalPrintReverseState.ActiveHigh;
        }

        #endregion
        #region ISerializer Members

        public void Load(Serializer serializer)
        {
            Enabled = serializer.Read("enableBiDirectionalPrint", false);

            // The parse ignores case. A stored name that is not a member of the enum throws, and
            // nothing here catches it.
            Input = (BiDirectionalPrintInput)Enum.Parse(typeof(BiDirectionalPrintInput), serializer.Read("biDirectionalPrintInput", BiDirectionalPrintInput.Input3.ToString()), true);
            ReverseState = (BiDirectionalPrintReverseState)Enum.Parse(typeof(BiDirectionalPrintReverseState), serializer.Read("biDirectionalPrintReverseState", BiDirectionalPrintReverseState.ActiveHigh.ToString()), true);
        }

        public void Save(Serializer serializer)
        {
            serializer.Write("enableBiDirectionalPrint", Enabled);
            serializer.Write("biDirectionalPrintInput", Input.ToString());
            serializer.Write("biDirectionalPrintReverseState", ReverseState.ToString());
        }

        #endregion
    }
}
