using System;
using System.Collections.Generic;

namespace TIPSSystem.Configuration
{
    /// <summary>
    /// MaxLength has no setter, so each implementation decides the limit; Index and Code are
    /// writable.
    /// </summary>
    public interface IAlphaCode
    {
        /// <summary>
        /// Gets and sets the index associated with the alphacode.
        /// </summary>
        int Index { get; set; }

        /// <summary>
        /// Gets and sets the represetation of the alpha code.
        /// </summary>
        string Code { get; set; }

        /// <summary>
        /// Gets the maximum allowable length of the underlying alphacode value.
        /// </summary>
        int MaxLength { get; }

        /// <summary>
        /// An instance method, so an instance is needed even just to fetch the default list.
        /// </summary>
        List<IAlphaCode> GetDefaultCodes();
    }
}
